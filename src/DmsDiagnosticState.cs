using System;

namespace DmsDiagnostic
{
	public class DmsDiagnosticState
	{
		public string ipAddress = "127.0.0.1";
		public int ipPort = 7000;
		public int Verbose = 1;
        /// <summary>
        /// Print ALL communications out.
        /// This is set from the "Logging" checkbox
        /// or can be set from the Settings.xml file
        /// </summary>
        public bool debugComms = false;

        public bool showStatusPanel = false;

        public System.DateTime lastCheckedSoftwareUpdate;

        /// <summary>
        /// Do not report 1-N dme rows that seem to be incorrect.
        /// If this is true, we just remove them from the noise analysis
        /// Otherwise, we throw an error.
        /// </summary>
        public bool ignoreDmeRowErrors = false;

        /// <summary>
        /// should we be able to limit the time range for noise analysis?
        /// </summary>
        public bool enableNoiseAnalysisTimeRange = false;

    }
}
