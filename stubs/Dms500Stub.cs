/*
 * Stand-in for the DMS500 instrument (a device, not rebuilt here). A TCP server, one client at a
 * time, that answers the AK commands the way CAkCommand, its subclasses and DMS500 in src/ send
 * and read them, and writes the log files the tests read: a header line, then one tab-separated
 * row every 100 ms while logging (rings in columns 5 to 26, sample flow 47, classifier pressure
 * 48, 1st dilution flow 50, serial number 65). The 1st dilution flow follows the EDLL set point
 * at once; the sample flow equals it, plus the leak in zero-gas mode.
 *
 * Options: --port (7000), --log-folder (dms500-logs in the temp folder), --no-engineers-mode
 * (files end in .dms), --leak lpm (0), --warmup seconds (3).
 */
namespace DmsDiagnostic.Stubs
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;

	public class Dms500Stub
	{
		public const string SerialNumber = "DMS500-STUB";
		private const char STX = '\u0002';
		private const char ETX = '\u0003';
		private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		private readonly TcpListener m_Listener;
		private readonly string m_LogFolder;
		private readonly bool m_EngineersMode;
		private readonly float m_Leak;
		private readonly int m_WarmupSecs;
		private readonly object m_Lock = new object();
		private readonly Random m_Random = new Random();
		private volatile bool m_Stopping;
		private TcpClient m_Client;

		private int m_Mode;          // 0 standby/pause, 1 on, 3 autozero, 6 dry
		private int m_Gas;           // 0 none, 1 zero, 2 sample
		private int m_Gain;
		private Stopwatch m_Warmup;  // started by the first SSON
		private float m_DilFlow;
		private int m_DilFactor = 1;
		private int m_DilMode;
		private string m_SecondaryDilution = "1";
		private string m_AverageOverNSamples = "1";
		private StreamWriter m_Log;
		private string m_LogPath;
		private Stopwatch m_LogClock;
		private int m_LogRows;
		private int m_LogCount;

		public Dms500Stub(int port, string log_folder, bool engineers_mode, float leak, int warmup_secs)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_LogFolder = Path.GetFullPath(log_folder);
			m_EngineersMode = engineers_mode;
			m_Leak = leak;
			m_WarmupSecs = warmup_secs;
		}

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			int port = 7000;
			string log_folder = Path.Combine(Path.GetTempPath(), "dms500-logs");
			bool engineers_mode = true;
			float leak = 0;
			int warmup_secs = 3;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[++i]); break;
					case "--log-folder": log_folder = args[++i]; break;
					case "--no-engineers-mode": engineers_mode = false; break;
					case "--leak": leak = float.Parse(args[++i], Invariant); break;
					case "--warmup": warmup_secs = int.Parse(args[++i]); break;
					default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			Dms500Stub stub = new Dms500Stub(port, log_folder, engineers_mode, leak, warmup_secs);
			stub.Start();
			Console.WriteLine("DMS500 stand-in on port " + stub.Port + ", logging to " + stub.m_LogFolder);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			Directory.CreateDirectory(m_LogFolder);
			m_Listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			new Thread(WriteLogRows) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_Stopping = true;
			m_Listener.Stop();
			lock (m_Lock)
			{
				if (m_Client != null) m_Client.Close();
				StopLogging();
			}
		}

		private void Serve()
		{
			while (!m_Stopping)
			{
				try
				{
					using (TcpClient client = m_Listener.AcceptTcpClient())
					{
						lock (m_Lock) m_Client = client;
						NetworkStream stream = client.GetStream();
						StringBuilder request = new StringBuilder();
						byte[] buffer = new byte[1024];
						int count;
						while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
						{
							foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
							{
								if (c == STX) request.Length = 0;
								else if (c != ETX) request.Append(c);
								else
								{
									byte[] reply = Encoding.ASCII.GetBytes(Answer(request.ToString()));
									stream.Write(reply, 0, reply.Length);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (!m_Stopping) Console.WriteLine("Client dropped: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// One reply to one request: code, error status 0, the data fields; "????" for a code
		/// this stand-in does not know.
		/// </summary>
		private string Answer(string request)
		{
			string[] fields = request.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string code = fields.Length > 0 ? fields[0] : "";
			string[] data;
			lock (m_Lock)
			{
				data = Execute(code, fields);
			}
			if (data == null)
			{
				return STX + " ???? 0" + ETX;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(STX).Append(' ').Append(code).Append(" 0");
			foreach (string datum in data) sb.Append(' ').Append(datum);
			return sb.Append(ETX).ToString();
		}

		private string[] Execute(string code, string[] fields)
		{
			switch (code)
			{
				case "ASTZ":
					return new string[] { "S" + m_Mode, "G" + m_Gas, "M" + m_Gain, "L" + (m_Log != null ? 1 : 0), "W" + WarmupSecsLeft() };
				case "ASTF": return new string[0];
				case "ADLL": return new string[] { m_DilFlow.ToString("F2", Invariant), m_DilFactor.ToString(), m_DilMode.ToString() };
				case "ADLH": return new string[] { m_SecondaryDilution };
				case "AANS": return new string[] { m_AverageOverNSamples };
				case "SREM":
				case "SMAN":
				case "SPUL":
					return new string[0];
				case "SSON":
					m_Mode = 1;
					if (m_Warmup == null) m_Warmup = Stopwatch.StartNew();
					return new string[0];
				case "STBY":
				case "SPAU":
					m_Mode = 0;
					return new string[0];
				case "SATK": m_Mode = 3; return new string[0];
				case "SDRY": m_Mode = 6; return new string[0];
				case "SMGA": m_Gas = 2; return new string[0];
				case "SNGA": m_Gas = 1; return new string[0];
				case "SOGA": m_Gas = 0; return new string[0];
				case "SEMB":
					m_Gain = fields[2][1] - '0';  // K0 M<gain>
					return new string[0];
				case "EDLL":                     // K0 flow factor mode
					m_DilFlow = float.Parse(fields[2], Invariant);
					m_DilFactor = int.Parse(fields[3]);
					m_DilMode = int.Parse(fields[4]);
					return new string[0];
				case "EDLH": m_SecondaryDilution = fields[2]; return new string[0];
				case "EANS": m_AverageOverNSamples = fields[2]; return new string[0];
				case "SSTL":
					if (m_Log == null) StartLogging();
					return new string[0];
				case "SSPL":
					StopLogging();
					return new string[0];
				case "SSQL":
					StopLogging();
					return new string[] { m_LogPath ?? "" };
				default:
					return null;
			}
		}

		private int WarmupSecsLeft()
		{
			if (m_Warmup == null) return m_WarmupSecs;
			return Math.Max(0, (int)Math.Ceiling(m_WarmupSecs - m_Warmup.Elapsed.TotalSeconds));
		}

		private void StartLogging()
		{
			string name = "DMS500_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_") + (++m_LogCount) + (m_EngineersMode ? ".dme" : ".dms");
			m_LogPath = Path.Combine(m_LogFolder, name);
			m_Log = new StreamWriter(new FileStream(m_LogPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Encoding.ASCII);
			m_Log.Write("DMS500 log\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Invariant) + "\t" + SerialNumber + "\r\n");
			m_Log.Flush();
			m_LogClock = Stopwatch.StartNew();
			m_LogRows = 0;
		}

		private void StopLogging()
		{
			if (m_Log != null)
			{
				m_Log.Close();
				m_Log = null;
			}
		}

		/// <summary>
		/// Writes every row that is due, one whole line a write, so a reader never sees part of
		/// a row; rows are timed from the start of the file, 10 a second.
		/// </summary>
		private void WriteLogRows()
		{
			while (!m_Stopping)
			{
				lock (m_Lock)
				{
					while (m_Log != null && m_LogRows * 100 <= m_LogClock.ElapsedMilliseconds)
					{
						m_Log.Write(LogRow(m_LogRows++));
						m_Log.Flush();
					}
				}
				Thread.Sleep(10);
			}
		}

		private string LogRow(int row)
		{
			string[] fields = new string[70];
			for (int i = 0; i < fields.Length; i++) fields[i] = "0";
			fields[0] = (row / 10.0).ToString("F1", Invariant);
			for (int ring = 5; ring <= 26; ring++)
			{
				fields[ring] = ((m_Random.NextDouble() - 0.5) * 0.4).ToString("F3", Invariant);
			}
			float dil_flow = m_DilFlow + (float)(m_Random.NextDouble() - 0.5) * 0.02f;
			fields[47] = (dil_flow + (m_Gas == 1 ? m_Leak : 0)).ToString("F3", Invariant);
			fields[48] = "250.0";
			fields[50] = dil_flow.ToString("F3", Invariant);
			fields[65] = SerialNumber;
			return string.Join("\t", fields) + "\r\n";
		}
	}
}
