/*
 * Implements the AbstractComms link to the DMS over a TCP socket. Connect opens a TcpClient to the
 * stored address and port and applies the default timeouts. Send and Recv then exchange ASCII text
 * over the client's stream, and each updates the shared attempt, success and failure counters and
 * the last error message. Send and Recv lock this instance, so one instance never runs both at
 * once, and each rereads the client's Connected state before using the stream.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;

namespace DmsDiagnostic {
   public class NetComms : AbstractComms {
      public NetComms( string ip_address, int port ) {
         // Clears the debug log file at construction, so each instance starts a fresh log.
         File.Delete( DebugCommsFile );

         m_IpAddress = ip_address;
         m_IpPort = port;
      }
      
      /// <summary>
      /// Zero or a negative value sets a timeout of 0, which TcpClient treats as no timeout. Only
      /// the client is changed; the stream's ReadTimeout set in Connect stays.
      /// </summary>
      public override void SetRecvTimeoutMs( int ms ) {
         if ( ms > 0 ) {
            m_tcpClient.ReceiveTimeout = ms;
         } else {
            m_tcpClient.ReceiveTimeout = 0;
         }
      }

      /// <summary>
      /// Left empty; Send writes the given string as-is with no line ending added.
      /// </summary>
      public override void SetNewLine( string newline ) {
      }

      /// <summary>
      /// True when the socket has unread bytes, so a following Recv should not block for long.
      /// </summary>
      public override bool DataIsAvailable {
         get {
            if ( m_tcpClient.Available > 0 ) {
               return true;
            } else {
               return false;
            }
         }
      }
      /// <summary>
      /// Always closes any previous client first. A failure leaves m_tcpClient null and is counted
      /// in m_NumFailedSends.
      /// </summary>
      public override bool Connect() {
         Disconnect();
         try {
            m_tcpClient = new TcpClient( m_IpAddress, m_IpPort );
            m_tcpClient.SendTimeout = DEFAULT_TIMEOUT_MS;
            m_tcpClient.ReceiveTimeout = DEFAULT_TIMEOUT_MS;
            m_Stream = m_tcpClient.GetStream();
            m_Stream.WriteTimeout = DEFAULT_TIMEOUT_MS;
            m_Stream.ReadTimeout= DEFAULT_TIMEOUT_MS;

            m_LastErrorMessage = "No error";
            DebugCommsWriter("PC->DMS","TCP client connection successful");
         }
         catch(Exception ex) {
            m_tcpClient = null;
            m_LastErrorMessage = ex.Message;
            DebugCommsWriter("PC->DMS TCP connection failed",ex);
            m_NumFailedSends++;
         }
         
         if ( m_tcpClient != null ) {
            m_Connected = m_tcpClient.Connected;
         } else {
            m_Connected = false;
         }
         return m_Connected;
      }

      /// <summary>
      /// Refreshes m_Connected before closing, then again after closing; a failed close is logged
      /// and counted as a failed send.
      /// </summary>
      public override void Disconnect() {
         if ( m_tcpClient != null ) {
            m_Connected = m_tcpClient.Connected;
         }
         if ( m_tcpClient != null ) {
            try {
               m_Stream.Close();
               m_tcpClient.Close();

               m_LastErrorMessage = "No error";
               DebugCommsWriter("PC->DMS","TCP client disconnection successful");
               m_Connected = m_tcpClient.Connected;
            }
            catch(Exception ex) {
               m_LastErrorMessage = ex.Message;
               DebugCommsWriter("PC->DMS TCP disconnection failed",ex);
               m_NumFailedSends++;
            }
         }
      }


      /// <summary>
      /// Reads once, up to 1024 bytes, so one call may return part of a reply or several replies
      /// run together.
      /// </summary>
      public override bool Recv() {
         m_NumAttemptedRecvs++;
         m_RecvData = "";
         bool ok = false;

         if ( m_tcpClient != null ) {
				m_Connected = m_tcpClient.Connected;
         }
         if ( m_Connected ) {
            lock ( this ) {
               try {
                  byte[] data = new byte[1024];
                  // String to store the response ASCII representation.
                  int bytes = m_Stream.Read(data, 0, 1024);
                  // A read of zero bytes means the peer closed the connection; it is thrown so the
                  // catch counts it as a failed receive.
                  if ( bytes == 0 ) {
                     throw new IOException( "Connection closed by the DMS" );
                  }
                  m_RecvData = System.Text.Encoding.ASCII.GetString( data, 0, bytes);

                  DebugCommsWriter("DMS->PC ", m_RecvData);
                  m_NumSuccessfulRecvs++;
                  ok = true;
                  m_LastErrorMessage = "No error";
               }
               catch(Exception ex) {
                  DebugCommsWriter("DMS->PC Recv failed",ex);
                  m_LastErrorMessage = ex.Message;               
                  ok = false;               
                  m_NumFailedRecvs++;
               }
            }
         }

         return ok;
      }

      /// <summary>
      /// The string is logged before the connection check, so failed attempts still appear in the
      /// debug log.
      /// </summary>
      public override bool Send( string send_string ) {
         m_NumAttemptedSends++;
         m_SendData = send_string;
         bool ok = false;
            
         DebugCommsWriter("PC->DMS", send_string);

         if ( m_tcpClient != null ) {
            m_Connected = m_tcpClient.Connected;
         }
         if ( m_Connected ) {
            lock ( this ) {
               try {
                  // ASCII encoding turns any non-ASCII character into '?'.
                  Byte[] data = System.Text.Encoding.ASCII.GetBytes(send_string);
                  m_Stream.Write(data, 0, data.Length);

                  m_NumSuccessfulSends++;
                  ok = true;
                  m_LastErrorMessage = "No error";
               }
               catch(Exception ex) {
                  DebugCommsWriter("PC->DMS Send failed",ex);
                  m_LastErrorMessage = ex.Message;               
                  ok = false;               
                  m_NumFailedSends++;
               }
            }
         } else {
            DebugCommsWriter("PC->DMS", "Send failed due to disconnected client!");
         }

         return ok;
      }
      private TcpClient m_tcpClient;
      private NetworkStream m_Stream;

      private string m_IpAddress;
      private int m_IpPort;
   }
}
