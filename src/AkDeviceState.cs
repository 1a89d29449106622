/*
 * Decodes the instrument's status reply into mode, gas setting, gain range, logging flag, warmup
 * time and error count. interpretDatums must run after interpretAcknowledgement has filled the
 * datum list and error status. The first four datums are each decoded from their second character,
 * and any decoding exception falls back to a default instead of propagating. getCommandString
 * produces the ASTZ query that returns this reply.
 */
using System;
using System.Text;

namespace DmsDiagnostic
{
    /// <summary>
    /// Instument device state
    /// </summary>
    public class AkDeviceState : CAkCommand
    {
		// Possible instument modes
		public enum eMode 
		{	
			/// <summary>
			/// interpretDatums maps the digits 2 and 5, like any unlisted character, to Unknown.
			/// </summary>
			Unknown, StandbyPause, On, Autozero, AutozeroAll , Dry, Autoclean
		}
		public eMode mode = eMode.Unknown;

		// Possible gas settings
		public enum eGasSetting
		{
			None, Zero, Sample
		}
		public eGasSetting gasSetting = eGasSetting.None;

		// Low, medium, high or custom
		public enum eGainRange
		{
			Low, Medium, High, Custom
		}
		public eGainRange gainRange = eGainRange.Low;

        /// <summary>Logging/!Logging</summary>
		public bool logging = false;

		/// <summary>Total number of active errors</summary>
		public int numErrors = 0;

		/// <summary>Warmup time remaining</summary>
		public int warmupTimeRemaining = 0;


		/// <summary>
		/// Process the instrument state flags
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override void interpretDatums()
		{
			// Shared by all five reads. getStringData leaves it unchanged when an index is out of
			// range, and a value shorter than two characters makes code[1] throw, so the catch
			// sets the default.
			string code = "";

			// Number of active errors
            numErrors = errorStatus;

			// Mode
			try
			{
				getStringData(0, ref code);
				// Example: a datum "K3" gives '3', which selects Autozero.
				char kBit = code[1];
				switch (kBit)
				{
					case '0':   mode = eMode.StandbyPause; break;
					case '1':   mode = eMode.On; break;
					case '2':   mode = eMode.Unknown; break;
					case '3':   mode = eMode.Autozero; break;
					case '4':   mode = eMode.AutozeroAll; break;
					case '5':   mode = eMode.Unknown; break;
					case '6':   mode = eMode.Dry; break;
					case '7':   mode = eMode.Autoclean; break;
					default:    mode = eMode.Unknown; break;
				}
			}
			catch
			{
				mode = eMode.Unknown;
			}

			// Gas setting
			try
			{
				getStringData(1, ref code);
				char kBit = code[1];
				switch (kBit)
				{
					case '0':   gasSetting = eGasSetting.None; break ;
					case '1':   gasSetting = eGasSetting.Zero; break;
					case '2':   gasSetting = eGasSetting.Sample; break;
					default:    gasSetting = eGasSetting.None; break;
				}
			}
			catch
			{
				gasSetting = eGasSetting.None;
			}

			// Gain range
			try
			{
				getStringData(2, ref code);
				char kBit = code[1];
				switch (kBit)
				{
					case '0':   gainRange = eGainRange.Low; break ;
					case '1':   gainRange = eGainRange.Medium; break;
					case '2':   gainRange = eGainRange.High; break;
					case '3':   gainRange = eGainRange.Custom; break;
					default:    gainRange = eGainRange.Low; break;
				}
			}
			catch
			{
				gainRange = eGainRange.Low;
			}

			// Logging 
			try
			{
				getStringData(3, ref code);
				char kBit = code[1];
				switch (kBit)
				{
					case '0':   logging = false; break;
					case '1':   logging = true; break;
					default:    logging = false; break;
				}
			}
			catch
			{
				logging = false;
			}

			// Warmup remaining
			try
			{
				getStringData(4, ref code);
				// Example: "W120" becomes 120. If parsing fails, the previous warmup value is
				// kept, because this catch assigns nothing.
				warmupTimeRemaining = int.Parse(code.TrimStart('W'));
			}
			catch
			{
			}

		}

		/// <summary>
		/// Generate the command string for this command
		/// </summary>
		/// <returns></returns>
		public override string getCommandString()
		{
			StringBuilder sb = new StringBuilder();
			// Produces STX, a space, the name ASTZ and ETX, the same framing as the base
			// getCommandString.
			sb.Append(sTX);
			sb.Append(" ");
			sb.Append(eAkCommand.ASTZ);
			sb.Append(eTX);
			return sb.ToString();
		}


    }
}
