using System;

namespace DmsDiagnostic
{
	public class Constants
	{
		// Test types: positions of the test names in TestFactory.TestNames, which Form1 lists in order
		public const int TestType_FirstDil_Accuracy = 0;
		public const int TestType_HslLeak = 1;
		public const int TestType_FirstDil_Calibration = 2;

		// Verbose level of messages that are always shown
		public const int MESSAGE_TYPE_POPUP_INFO_CRITICAL = 1;
	}
}
