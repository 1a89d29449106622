using System.Globalization;
using System.Text;

namespace DmsDiagnostic
{
	/// <summary>
	/// Select instrument gain range
	/// </summary>
    public class AkSetGainRange : CAkCommand
    {
        /// <summary> Low, Medium, High or Custom </summary>
        private int m_GainRange;
        public void setGainRange(int gain_range)
        {
            m_GainRange = gain_range;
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
            sb.Append(eAkCommand.SEMB);
            sb.Append(" K0 M");
            sb.Append(m_GainRange);
            sb.Append(eTX);
            return sb.ToString();
        }

    }

	/// <summary>
	/// Sets primary dilution factor
	/// </summary>
    public class AkSetPrimaryDilution : CAkCommand
    {
		private const float MIN_FLOW = 0.0F;
		private const float MAX_FLOW = 30.0F;
		private const int MIN_FACTOR = 1;
		private const int MAX_FACTOR = 65535;
		private int m_DilutionFactor = 1;
		private float m_DilutionFlow;
		private int m_AutoSetting;

		public void SetDilution(float dilution_flow, int dilution_factor, int auto_setting)
		{
			m_DilutionFactor = dilution_factor;
			m_DilutionFlow = dilution_flow;

			// Auto Setting: 0 is toggle internal dilution settings, 1 is select flow / dilution setting
			m_AutoSetting = auto_setting;


			// Min / Max checks
			if (m_AutoSetting < 0)
			{
				m_AutoSetting = 0;
			}

			if (m_AutoSetting > 1)
			{
				m_AutoSetting = 1;
			}

			// Factor range 1 to 65535. Special value 1 to turn off dilution.
			if (m_DilutionFactor < 1)
			{
				m_DilutionFactor = 1;
			}

			if (m_DilutionFactor > MAX_FACTOR)
			{
				m_DilutionFactor = MAX_FACTOR;
			}

			// Flow range is 0 to 30 ml/min
			if (m_DilutionFlow < 0.0F)
			{
				m_DilutionFlow = 0.0F;
			}

			if (m_DilutionFlow > MAX_FLOW)
			{
				m_DilutionFlow = MAX_FLOW;
			}
		}

        /// <summary>
        /// Generate the command string for this command
        /// </summary>
        /// <returns></returns>
        /// [EDLL;K0#;f.f;#;#];
        public 
        override string getCommandString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sTX);
            sb.Append(" ");
            sb.Append(eAkCommand.EDLL);
            sb.Append(" K0 ");
            sb.Append(m_DilutionFlow.ToString(CultureInfo.InvariantCulture));
            sb.Append(" ");
            sb.Append(m_DilutionFactor);
            sb.Append(" ");
            sb.Append(m_AutoSetting);
            sb.Append(eTX);

            return sb.ToString();
        }

    }

	/// <summary>
	/// Sets secondary dilution factor
	/// </summary>
    public class AkSetSecondaryDilution : CAkCommand
    {
        private const int MIN_FACTOR = 60;
        private const int MAX_FACTOR = 2500;
        private int m_DilutionFactor = MIN_FACTOR;

        public void SetDilution(int dilution_factor)
        {
            m_DilutionFactor = dilution_factor;

            // Integer values from 1 to 2500. One = no dilution. No units.
            if (m_DilutionFactor != 1)
            {	
                if (m_DilutionFactor < MIN_FACTOR)
                {
                    m_DilutionFactor = MIN_FACTOR;
                }

                if (m_DilutionFactor > MAX_FACTOR)
                {
                    m_DilutionFactor = MAX_FACTOR;
                }
            }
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
            sb.Append(eAkCommand.EDLH);
            sb.Append(" K0 ");
            sb.Append(m_DilutionFactor);
            sb.Append(eTX);
            return sb.ToString();
        }
    }

	/// <summary>
	/// Set the average over N samples in manual mode
	/// </summary>
    public class AkSetAverageOverNSamples : CAkCommand
    {
        private int m_AverageOverNSamples = 1; // Default
        private const int MIN_SAMPLES = 1;
        private const int MAX_SAMPLES = 600;

        public void SetSamples(int nsamples)
        {
            m_AverageOverNSamples = nsamples;
            if (m_AverageOverNSamples < 1)
            {	
                m_AverageOverNSamples = 1;
            }
            if (m_AverageOverNSamples > MAX_SAMPLES)
            {
                m_AverageOverNSamples = MAX_SAMPLES;
            }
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
            sb.Append(eAkCommand.EANS);
            sb.Append(" K0 ");
            sb.Append(m_AverageOverNSamples);
            sb.Append(eTX);
            return sb.ToString();
        }
    }
}
