/*
 * Models one instrument command and its acknowledgement. A command is framed as STX, a space, the
 * four-letter function code and any arguments, then ETX; subclasses override getCommandString to
 * add arguments and interpretDatums to turn the reply into fields. A reply is processed in two
 * steps. First, interpretAcknowledgement splits it, records the error status and error reason, and
 * fills the datum list. Then interpretDatums reads that list through getStringData, getIntData or
 * getFloatData. The static dictionary and getDefinition map function codes to readable
 * descriptions.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace DmsDiagnostic
{
    /// <summary>
    /// Instruments ACK, etc
    /// </summary>
    public class CAkCommand
    {
        // Instrument error reasons
        public enum eErrorReason
        {
            /// <summary>
            /// interpretAcknowledgement matches these names with Enum.Parse against the token after
            /// "K0", so each must be spelled exactly as the instrument sends it.
            /// interpretAcknowledgement also assigns UNKNOWN_ERROR and UNRECOGNISED_FUNCTION_CODE
            /// directly.
            /// </summary>
            NONE, OF, BS, SE, DF, NA, UNKNOWN_ERROR, UNRECOGNISED_FUNCTION_CODE
        };

        // Function codes
		public enum eAkCommand { SASB, SATK, SBSZ, SCHE, SCHS, SDRY, SDST, SEMB, SEGA, SEX1, SEX2, 
			/// <summary>
			/// Members are written out by name when a command string is built and parsed back by
			/// name in getDefinition, so each must be the exact four-letter function code.
			/// </summary>
			SFPF, SINA, SINT, SKOR, SLEC, SMAN, SMES, SMGA, SMKA, SMRE, SNGA, SOGA, SPAU, SPSA, SPSE, 
			SPUL, SRDY, SREM, SRUC, SRES, SSON, SSPL, SSQL, SSTL, STBY, SVOP, EANS, ECPA, EDLH, EDLL, 
			EGPA, EMMP, EMZY, ENOR, EPLP, ESYS, EVCH, AADC, AANS, ABSZ, ACHS, ACPA, ADLH, ADLL, ADST, 
			ADYR, AEVL, AFSN, AGPA, AIDA, AIKG, AIKO, AIZU, AKEN, AKFG, AKON, ALFP, AMSG, AMSX, AMMP, 
			AMWE, AMZY, ANAG, ANOR, AOPT, APAP, APLP, APOL, ASER, ASTA, ASTF, ASTZ, ASYS, AVCH, AVKF };

        // A dictionary: functin codes vs definition strings
		private static Dictionary<CAkCommand.eAkCommand, string>			m_AkDictionary = null;
		/// <summary>
		/// Built on first read and reused afterwards. Dictionary.Add throws ArgumentException on a
		/// repeated key, so adding a code twice makes the first access to this property fail. A
		/// code with no entry here yields the "Definition not found" text from getDefinition.
		/// </summary>
		public static Dictionary<CAkCommand.eAkCommand, string>	AkDictionary { get {
			if (m_AkDictionary == null)
			{
                m_AkDictionary = new Dictionary<CAkCommand.eAkCommand, string>();
                m_AkDictionary.Add(CAkCommand.eAkCommand.SASB, "Switches to mode ready for synchronised sampling measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SATK, "Starts and auto zero");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SBSZ, "Resets the operating hour counter");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SCHE, "Stops a system check");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SCHS, "Starts a system check");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SDRY, "Sets instrument to 'dry' mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SDST, "Sets dilution factor");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SEMB, "Select instrument gain range");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SEGA, "Sets instrument state to span (ambient) gas measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SEX1, "Activates sampling point 1");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SEX2, "Activates sampling point 2");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SFPF, "Starts a filter paper feed");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SINA, "Stops instrument integrating");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SINT, "Sets instrument state to integrate");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SKOR, "Sets volume correction factor");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SLEC, "Start the leak check");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SMAN, "Switches to manual mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SMES, "Starts or continues with the measurement set with EMZY");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SMGA, "Sets instrument to sample gas measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SMKA, "Starts reflectometer head calibration");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SMRE, "Starts reflectance measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SNGA, "Sets instrument to zero gas measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SOGA, "Sets instrument to stop sampling");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SPAU, "Sets instrument to energy saving mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SPSA, "Deactivates paper economy mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SPSE, "Activates paper economy mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SPUL, "Starts purge for max 60s per sampling line");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SRDY, "Switches to ready mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SREM, "Switches to remote mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SRUC, "Sets instrument to backflush");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SRES, "Reset");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SSON, "Sets instrument to 'on'");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SSPL, "Stop logging");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SSQL, "Stop logging and return log file path");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SSTL, "Start logging");
                m_AkDictionary.Add(CAkCommand.eAkCommand.STBY, "Sets instrument to standby");
                m_AkDictionary.Add(CAkCommand.eAkCommand.SVOP, "Starts volume testing mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EANS, "Set average over N samples");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ECPA, "Set calibration parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EDLH, "Set secondary dilution settings");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EDLL, "Set primary dilution settings");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EGPA, "Set global parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EMMP, "Set measurement parameters for manual mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EMZY, "Set definition of the measurement cycle for remote mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ENOR, "Set basic values for measurement value normation");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EPLP, "Set pollution level parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ESYS, "Set system parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.EVCH, "Set external sample path valve");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AADC, "Query ADC data");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AANS, "Query average over N samples");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ABSZ, "Query operating hour counter");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ACHS, "Query system check results");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ACPA, "Query calibration parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ADLH, "Query secondary dilution settings");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ADLL, "Query primary dilution settings");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ADST, "Query dilution factor");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ADYR, "Query dynamic range");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AEVL, "Query last effective volume and length measured");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AFSN, "Query last filter smoke number measured");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AGPA, "Query global parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AIDA, "Query internal data");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AIKG, "Query integral result value of measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AIKO, "Query actual integral result value of measurement");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AIZU, "Query internal status data");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AKEN, "Query device identification");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AKFG, "Query device configuration");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AKON, "Query last soot concentration measured");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ALFP, "Query log file path");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AMSG, "Query device information, warnings or errors");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AMSX, "Query device sub-errors, following main errors");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AMMP, "Query measurement parameters for manual mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AMWE, "Query last measurement results");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AMZY, "Query definition of the measurement cycle for remote mode");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ANAG, "Query analog outputs");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ANOR, "Query basic values for measurement value normation");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AOPT, "Query last values measured by the optical system");
                m_AkDictionary.Add(CAkCommand.eAkCommand.APAP, "Query how much paper remains");
                m_AkDictionary.Add(CAkCommand.eAkCommand.APLP, "Query pollution level parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.APOL, "Query last pollution level % measured");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ASER, "Query service data");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ASTA, "Query the state of the device");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ASTF, "Query current error code");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ASTZ, "Query current status");
                m_AkDictionary.Add(CAkCommand.eAkCommand.ASYS, "Query system parameters");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AVCH, "Query status of external sample path valve");
                m_AkDictionary.Add(CAkCommand.eAkCommand.AVKF, "Query volume correction factor");
            }
			return m_AkDictionary;
		} }

        // Command strings start and end with this special char
        public static char sTX = '\u0002';
        public static char eTX = '\u0003';
        /// <summary>
        /// interpretAcknowledgement splits on all three characters and removes empty entries, so
        /// framing characters and runs of spaces never become datums, and no datum ever contains a
        /// space.
        /// </summary>
        public static char[] deLimiters = new char[] { sTX, eTX, ' ' };

        public static char StartOfLine { get { return sTX; } }
        public static char EndOfLine { get { return eTX; } }

        // Default command (a command is not always sent through)
        private CAkCommand.eAkCommand m_AkCommand = CAkCommand.eAkCommand.ASTF;
        
        // The command acknowledgement data as a list
        protected List<string> datumList = new List<string>();
        /// <summary>
        /// Returns the live list, not a copy, so caller changes are seen by getStringData and
        /// getDatumString. The list is cleared and refilled by each interpretAcknowledgement.
        /// </summary>
        public List<string> Datums { get { return datumList; } }

        // Last error reason
        protected eErrorReason errorReason;
        public eErrorReason ErrorReason { get { return errorReason; } }
        /// <summary>
        /// True only when the last acknowledgement carried "K0" followed by "OF".
        /// </summary>
        public bool IsOffline { get { return errorReason == eErrorReason.OF; } }

        // If a command repeatedly fails we count the failures here. 
        // If this gets too high we can assume the comms link is down
        protected int m_RepeatCount = 0;
        /// <summary>
        /// Nothing in this class changes the count; callers keep it through the setter.
        /// </summary>
        public int RepeatCount { get { return m_RepeatCount; } set { m_RepeatCount = value; } }

        // The status of the instrument, discovered from reading the acknowledgement
        protected const int NO_ERROR = 0;
        /// <summary>
        /// Set from the second token of an acknowledgement. It keeps its previous value when a
        /// reply has fewer than two tokens or that token is not an integer.
        /// </summary>
        protected int errorStatus = 0;
        public int ErrorStatus { get { return errorStatus; } }
        /// <summary>
        /// Looks only at the numeric status, so a reply with status 0 but a K0 error reason still
        /// counts as no error.
        /// </summary>
        public bool NoError { get { return errorStatus == NO_ERROR; } }

		/// <summary>
		/// Default initialysation
		/// </summary>
		public CAkCommand()
		{
            m_AkCommand = CAkCommand.eAkCommand.ASTF;
		}

        /// <summary>
        /// Initialisation with a command code
        /// </summary>
        /// <param name="ak_command"></param>
        public CAkCommand(CAkCommand.eAkCommand ak_command)
        {
            m_AkCommand = ak_command;
        }

        /// <summary>
        /// The command code of this command
        /// </summary>
        /// <returns></returns>
        public CAkCommand.eAkCommand getCommandCode()
        {
            return m_AkCommand;
        }

		/// <summary>
		/// Utility functions
		/// </summary>
		public static string Trim(string ak_command)
		{
			// Strips only STX and ETX from both ends; spaces stay, so STX, " ASTZ", ETX becomes "
			// ASTZ". A null argument throws NullReferenceException.
			return ak_command.Trim(CAkCommand.sTX, CAkCommand.eTX);
		}

		/// <summary>
		/// Find the string definition of an ak command
		/// Only the first 4 characters of the trimmed string are used
		/// </summary>
		/// <param name="ak_command_string"></param>
		/// <returns></returns>
		public static string getDefinition(string ak_command_string)
		{
			// Takes the first four characters after whitespace trimming, or fewer for a shorter
			// string. string.Trim does not treat STX or ETX as whitespace, so a framed command
			// needs those removed first, for example with Trim above. Example: "SSQL K0 5" gives
			// "SSQL" and its dictionary entry.
			string rtn_val = "";
			string command_str = "";
			int len = 4;

			if (ak_command_string.Trim().Length < 4)
				len = ak_command_string.Trim().Length;

            // An empty or all-blank input leaves command_str empty. Enum.Parse then throws, and
            // the catch returns "Definition not found for " with nothing after it.
            if (len > 0)
			    command_str = ak_command_string.Trim().Substring(0 , len);

			try
			{
				// Enum.Parse is case-sensitive here and also accepts numeric text. "9999" parses
				// to an undefined value that is not a dictionary key and reaches the else branch,
				// while unknown letters such as "ABCD" throw into the catch; both give the same
				// message.
				CAkCommand.eAkCommand cmd_code = (CAkCommand.eAkCommand)Enum.Parse(typeof(CAkCommand.eAkCommand), command_str);
				if (AkDictionary.ContainsKey(cmd_code))
					rtn_val = AkDictionary[cmd_code];
				else
					rtn_val = "Definition not found for " + command_str;
			}
			catch
			{
				rtn_val = "Definition not found for " + command_str;
			}
			return rtn_val;
		}

		/// <summary>
		/// Generate the command string for this command
		/// </summary>
		/// <returns></returns>
		public virtual string getCommandString()
		{
            // Example: with the default ASTF code this returns STX, " ASTF", ETX.
            // StringBuilder.Append writes an enum's name, not its number.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(sTX);
            sb.Append(" ");
            sb.Append(m_AkCommand);
            sb.Append(eTX);
			return sb.ToString();
		}

        /// <summary>
        /// Should overriden in the inheriting classes
        /// </summary>
        /// <returns></returns>
        public virtual void interpretDatums()
        {
        }


        /// <summary>
        /// Generate the command string for this command
        /// </summary>
        /// <returns></returns>
        public string getCommandString(CAkCommand.eAkCommand command_code)
        {
            // Uses the given code instead of m_AkCommand and leaves this instance's own code
            // unchanged.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(sTX);
            sb.Append(" ");
            sb.Append(command_code);
            sb.Append(eTX);
            return sb.ToString();
        }

        /// <summary>
        /// Generate the command string for this command (not defined in the class but enumerated)
        /// </summary>
        /// <returns></returns>
        public string getCommandString(string command_code)
        {
            // Appends the text verbatim with no check against eAkCommand, so any arguments and
            // their separating spaces must already be in command_code.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(sTX);
            sb.Append(" ");
            sb.Append(command_code);
            sb.Append(eTX);
            return sb.ToString();
        }


        /// <summary>
        /// Get a string datum from the datumList. The datumList index starts at zero
		/// When we start, the first three are command code, error status, error code
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
		public bool getStringData(int idx, ref string data)
		{
			bool rtn_val = false;
			// Index 0 is the third token of the acknowledgement, because interpretAcknowledgement
			// skips the first two. On an out-of-range index, data is left as it was and false is
			// returned.
			if ((idx >= 0) && (idx < datumList.Count))
			{
				data = datumList[idx];
				rtn_val = true;
			}
			return rtn_val;
		}

        /// <summary>
        /// Get a float datum from the datumList. The datumList index starts at zero
		/// When we start, the first three are command code, error status, error code
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
		public bool getFloatData(int idx, ref float data)
		{
			bool rtn_val = false;
			try
			{
				string str_val = null;
				rtn_val = getStringData(idx, ref str_val);
				if (rtn_val)
				{
					// Parsed with en-GB number rules, so '.' is the decimal point whatever the
					// machine culture; "12.5" gives 12.5F. A parse failure throws inside the try,
					// so data keeps its old value and false is returned.
					data = float.Parse(str_val, new CultureInfo("en-GB"));
				}
				else
				{
					rtn_val = false;
				}
			}
			catch
			{
				rtn_val = false;
			}

			return rtn_val;
		}

        /// <summary>
        /// Get a integger from the datumList. The datumList index starts at zero
		/// When we start, the first three are command code, error status, error code
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
		public bool getIntData(int idx, ref int data)
		{
			bool rtn_val = false;
			try
			{
				string str_val = null;
				rtn_val = getStringData(idx, ref str_val);
				if (rtn_val)
				{
					// int.Parse here uses the current thread culture and rejects fractions, so
					// "3.0" returns false with data unchanged.
					data = int.Parse(str_val);
				}
				else
				{
					rtn_val = false;
				}
			}
			catch
			{
				rtn_val = false;
			}

			return rtn_val;
		}

        /// <summary>
        /// Split the acknowledgement into a list of string values
        /// </summary>
        /// <param name="ak_acknowledgement"></param>
        /// <returns></returns>
		public void interpretAcknowledgement(string ak_acknowledgement)
		{
			// A null acknowledgement makes Split throw before datumList.Clear runs, so the
			// previous datums survive and errorReason becomes UNKNOWN_ERROR.
			try
			{
				// Extract the bits we need
				// Split the string into a list of bits
				string[] bits = ak_acknowledgement.Split(deLimiters, StringSplitOptions.RemoveEmptyEntries);

				// Load all bits into the datum
				datumList.Clear();
				// Tokens 0 and 1 are taken as the command code and error status, so datums start
				// at token 2. Example: "ASTZ 0 K1 K0 K2 K1 W30" gives errorStatus 0 and datums K1,
				// K0, K2, K1, W30.
				for (int i = 2; i < bits.Length; i++)
				{
					datumList.Add(bits[i]);
				}

				if (bits.Length >= 2)
				{
					// Error status
					string cmd_code = bits[0];
					// A non-integer second token throws here. The catch then sets UNKNOWN_ERROR,
					// while datumList already holds the tokens from index 2 and errorStatus keeps
					// its previous value.
					errorStatus = int.Parse(bits[1]);
					// A code of "????" sets UNRECOGNISED_FUNCTION_CODE whatever tokens follow.
					if (cmd_code == "????")
					{
						// Invalid command code
						errorReason = eErrorReason.UNRECOGNISED_FUNCTION_CODE;
					}
					else
					if (bits.Length >= 4)
					{
						// OFF BS etc
						if (bits[2] == "K0")
						{
							// The fourth token is parsed as an eErrorReason name only when the
							// third is exactly "K0"; "OF" gives OF, which IsOffline reports. A
							// fourth token that is not a member name throws and ends as
							// UNKNOWN_ERROR.
							errorReason = (eErrorReason)Enum.Parse(typeof(eErrorReason), bits[3]);
						}
						else
						{
							errorReason = eErrorReason.NONE;
						}
					}
					else
					{
						errorReason = eErrorReason.NONE;
					}

				}
				else
				{
					// With fewer than two tokens there is no status to read, so the reason is NONE
					// and errorStatus is left from the previous reply.
					errorReason = eErrorReason.NONE;
				}
				
			}
			catch
			{
                errorReason = eErrorReason.UNKNOWN_ERROR;
			}
		}
		/// <summary>
		/// Joins all datums, each followed by one space, so datums a and b give "a b " with a
		/// trailing space, and an empty list gives "". Because splitting removed every space, a run
		/// of spaces in the original reply comes back as a single space.
		/// </summary>
		public string getDatumString()
		{
			System.Text.StringBuilder data = new System.Text.StringBuilder();
			foreach (string s in datumList)
			{
				data.Append(s);
				data.Append(' ');	// append space between data items
			}
			return data.ToString();
		}

	}
}
