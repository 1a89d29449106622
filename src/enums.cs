/*
 * TestFactory turns a test ID from Constants into a new test bound to the given DMS500 and throws
 * for an unrecognised ID. TestNames lists display names by position. The delegates are the event
 * signatures that tests raise for completion, progress, log path and popup replies.
 */
using System;

namespace DmsDiagnostic
{
	public class TestFactory
	{
		// IMPORTANT: must match "TestDataTypeId" in "DMS_Data" table
		//  Test Names: IDs must correspond to Constants
		public static string[] TestNames = { "1st Dilution Accuracy", 
			"HSL Leak Test", 
			"Calibrate 1st Dilution"
		};
		
		public static Test CreateTest( int test_id, DMS500 dms_500 )
		{
			Test test = null;

			// Initialisation has no case here, so it is never built by this factory.
			switch( test_id )
			{
				case Constants.TestType_FirstDil_Accuracy:
					test = new FirstDilAccuracyTest( dms_500 );
					break;

				case Constants.TestType_HslLeak:
					test = new HSLLeakTest( dms_500 );
					break;

				case Constants.TestType_FirstDil_Calibration:
					test = new FirstDilCalibrationRampTest( dms_500 );
					break;

				default:
					throw new Exception( "TestFactory.CreateTest: Test not recognised" );
			}

			return test;
		}
	}

	public delegate void TestCompletedEvent( bool success );
	// progress bar for DilutionRampTest
	public delegate void UpdateProgressEvent( int percent );
	public delegate void UpdateLogPathEvent( string logpath );
	public delegate void PopupMessageClickEvent( bool ok );
}
