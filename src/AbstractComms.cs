/*
 * Serves as the base for instrument comms drivers. Subclasses implement connecting, sending,
 * receiving, timeouts and newline handling, while this class holds the state they share: the last
 * sent and received text, the send and receive counters, the last error message and the connected
 * flag. This class never assigns the text, error or connected fields, so each subclass must keep
 * them current. When DebugComms is on, either DebugCommsWriter overload appends traffic or
 * exception text to a per-instance log file.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace DmsDiagnostic
{
	/// <summary>	
	/// The comms abstract class defines the basic operations that a comms driver
    /// needs to support. E.g. Connect, Send, Recv.
	/// </summary>
	public abstract class AbstractComms
	{
		// Constants
		protected const int DEFAULT_TIMEOUT_MS = 1000;

		// Variables
		protected string m_SendData;
		protected string m_RecvData;
		protected int m_NumAttemptedSends;
		protected int m_NumSuccessfulSends;
		protected int m_NumFailedSends;
		protected int m_NumAttemptedRecvs;
		protected int m_NumSuccessfulRecvs;
		protected int m_NumFailedRecvs;
		protected string m_LastErrorMessage;
		/// <summary>
		/// Built when the instance is constructed, from the executable's folder and the creation
		/// time to the millisecond, so each driver writes its own timestamped file. m_DirectoryPath
		/// is static, so it is already set when this instance initialiser runs.
		/// </summary>
		private string m_DebugCommsFile = m_DirectoryPath + @"\DMSCommsDebug " + 
            DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".txt";
		protected bool m_Connected;
		protected bool m_DebugComms;

        private static string m_DirectoryPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);

		/// <summary>
		/// Protected constructor
		/// </summary>
		protected AbstractComms()
		{
			
		}

		/// <summary>
		/// Public properties
		/// </summary>
		public string LastErrorMessage
		{
			get { return m_LastErrorMessage; }
		}

		public int NumAttemptedSends
		{
			get { return m_NumAttemptedSends; }
			set { m_NumAttemptedSends = value; }
		}

		public int NumSuccessfulSends
		{
			get { return m_NumSuccessfulSends; }
			set { m_NumSuccessfulSends = value; }
		}

		public int NumFailedSends
		{
			get { return m_NumFailedSends; }
			set { m_NumFailedSends = value; }
		}

		public int NumAttemptedRecvs
		{
			get { return m_NumAttemptedRecvs; }
			set { m_NumAttemptedRecvs = value; }
		}

		public int NumSuccessfulRecvs
		{
			get { return m_NumSuccessfulRecvs; }
			set { m_NumSuccessfulRecvs = value; }
		}

		public int NumFailedRecvs
		{
			get { return m_NumFailedRecvs; }
			set { m_NumFailedRecvs = value; }
		}

		public string SendData
		{
			get { return m_SendData; }
		}

		public string RecvData
		{
			get { return m_RecvData; }
		}

		public string DebugCommsFile
		{
			get { return m_DebugCommsFile; }
		}

		public bool IsConnected
		{
			get { return m_Connected; }
		}

		public bool DebugComms
		{
			get { return m_DebugComms; }
			set { m_DebugComms = value; }
		}




		/// <summary>
		/// The following methods must be overidden by the inheriting class
		/// </summary>
		public abstract void SetRecvTimeoutMs(int ms);

		public abstract void SetNewLine(string newline);

		public abstract bool DataIsAvailable{ get; }

		public abstract bool Connect();

		public abstract void Disconnect();

		public abstract bool Send(string send_string);

		public abstract bool Recv();

		/// <summary>
		/// Does nothing unless DebugComms is true. Otherwise it appends one line, the direction, a
		/// tab, then the message with STX and ETX stripped from its ends. For example, "TX" with
		/// STX, " ASTZ", ETX writes "TX", a tab and " ASTZ". The file is opened and closed on each
		/// call under a lock on this instance, and any exception is swallowed, so logging never
		/// throws to the caller.
		/// </summary>
		public void DebugCommsWriter(string direction, string msg)
		{
			if (m_DebugComms)
			{
				try
				{
					lock (this)
					{
						StreamWriter dataWriter = new StreamWriter(m_DebugCommsFile, true);
						System.Text.StringBuilder builder = new System.Text.StringBuilder();
						builder.Append(direction);
						builder.Append('\t');
						builder.Append( CAkCommand.Trim(msg) );

						dataWriter.WriteLine(builder.ToString());
						dataWriter.Close();
					}
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Writes the direction on one line and the text from Globals.GetFullExceptionMessage on
		/// the next, with the same lock and swallowing as the string overload.
		/// </summary>
		public void DebugCommsWriter(string direction, Exception ex)
		{
			if (m_DebugComms)
			{
				try
				{
					lock (this)
					{
						StreamWriter dataWriter = new StreamWriter(m_DebugCommsFile, true);
						string exceptionMsg = Globals.GetFullExceptionMessage(ex);
						dataWriter.WriteLine(direction);
						dataWriter.WriteLine( exceptionMsg );
						dataWriter.Close();
					}
				}
				catch
				{}
			}
		}


	}
}
