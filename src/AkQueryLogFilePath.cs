using System.Text;

namespace DmsDiagnostic
{
    /// <summary>
    /// ALFP Returns the logfile path
    /// </summary>
    public class AkQueryLogFilePath : CAkCommand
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
			sb.Append(eAkCommand.ALFP);
			sb.Append(eTX);
			return sb.ToString();
		}
    }
}
