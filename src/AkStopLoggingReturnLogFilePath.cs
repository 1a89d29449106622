using System.Text;

namespace DmsDiagnostic
{
    /// <summary>
    /// Stops logging and returns the path to the log file.
	/// Send with SSQL, response is SSQL K0 error K0 path (K0 is because uses BIN)
    /// </summary>
    public class AkStopLoggingReturnLogFilePath : CAkCommand
    {
		// The log file path from the response
		public string logfilePath;

		/// <summary>
		/// Process the response
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override void interpretDatums()
		{
            logfilePath = getDatumString();
		}

		/// <summary>
		/// Generate the command string for this command
		/// </summary>
		/// <returns></returns>
		public override string getCommandString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(sTX);
			sb.Append(" ");
			sb.Append(eAkCommand.SSQL);
			sb.Append(eTX);
			return sb.ToString();
		}
    }
}
