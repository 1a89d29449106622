/*
 * Runs the initialisation step of a DMS500 diagnostic on a background worker. Start switches an
 * offline unit to remote, saves the first dilution parameters, and launches the worker only if the
 * unit is then online; otherwise nothing runs and no event is raised. The worker turns the unit on
 * if needed, checks for cancellation between steps, and takes its result from canStartTest. The
 * completion handler resets the dilution parameters, posts the outcome, hands on the stopped log's
 * path if anyone listens, and raises TestCompleted. Stop only requests cancellation, which the
 * worker honours at its checkpoints.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace DmsDiagnostic
{
	public class InitialisationTest : Test
	{
		public override event TestCompletedEvent TestCompleted;
		public override event UpdateLogPathEvent UpdateLogPath;
		public override event UpdateProgressEvent UpdateProgress;

		public InitialisationTest( DMS500 dms_500 )
		{
			r_DMS500 = dms_500;
			m_Name = "Initialisation";

			m_BackgroundWorker = new BackgroundWorker();
			// Without this, CancelAsync in Stop throws an InvalidOperationException.
			m_BackgroundWorker.WorkerSupportsCancellation = true;
			m_BackgroundWorker.DoWork += new DoWorkEventHandler( BackgroundWorker_DoWork );
			m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( BackgroundWorker_RunWorkerCompleted );
		}

		public override void Start()
		{
			Globals.postMessage( "Starting: " + Name, Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, true );

			try
			{
				if( r_DMS500.IsOffline )
					r_DMS500.SetToRemote();

				if( r_DMS500.IsOnline )
				{
					// Saved before the worker starts because the completion handler resets them
					// whatever the outcome.
					r_DMS500.RememberFirstDilutionParameters();

					m_BackgroundWorker.RunWorkerAsync();
				}
			}
			catch( Exception exc )
			{
				// The worker never runs, so the failure is reported here
				Globals.postMessage( exc.Message, Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
				if( TestCompleted != null )
					TestCompleted( false );
			}
		}

		public override void Stop()
		{
			Globals.postMessage( "Aborting initialisation...", Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );

			m_BackgroundWorker.CancelAsync();
		}

		private void BackgroundWorker_DoWork( object sender, DoWorkEventArgs e )
		{
			// Defaults to failure so any exit that skips the final assignment reports false.
			e.Result = false;

			try
			{
				if( r_DMS500.IsOffline ) // if DMS swithed offline while in diagnostic mode
					r_DMS500.SetToRemote();

				// Cancellation is only seen between steps, so a SetToOn call already running is
				// not interrupted. Throwing sends the abort through the catch, so completion sees
				// a false Result rather than Cancelled.
				if( m_BackgroundWorker.CancellationPending )
					throw new Exception( "Aborting test." );

				if( r_DMS500.AkQueryDeviceState.mode != AkDeviceState.eMode.On )
				{
					Globals.postMessage( "Turning DMS ON", Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
					r_DMS500.SetToOn();
				}

				if( m_BackgroundWorker.CancellationPending )
					throw new Exception( "Aborting test." );

				e.Result = canStartTest( r_DMS500 );

			}
			catch( Exception exc )
			{
				Globals.postMessage( exc.Message, Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
				e.Result = false;
			}
		}

		private void BackgroundWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			r_DMS500.ResetFirstDilutionParamaters();

			bool success = false;

			try
			{
				if( e != null )
				{
					if( e.Error != null )
					{
						success = false;
					}
					else if( e.Cancelled )
					{
						success = false;
					}
					else if( e.Result != null )
					{
						// Every failure path in DoWork leaves a boxed false here, so the cast only
						// sees a bool.
						success = (bool)e.Result;
					}
				}

				if( success )
				{
					Globals.postMessage( "Test completed successfully.", Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
				}
				else
				{
					Globals.postMessage( "Test aborted.", Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
				}

				// Logging is only stopped, and its path reported, when a listener is subscribed.
				if( UpdateLogPath != null )
				{
					string logPath = r_DMS500.StopLoggingAndReturnLogFilePath().Trim();

					Globals.postMessage( "DME File = " + Path.GetFileName( logPath ), Constants.MESSAGE_TYPE_POPUP_INFO_CRITICAL, false );
					UpdateLogPath( logPath ); // Note: even if tests do not start successfully, the log will still be uploaded (if required)
				}
			}
			catch( Exception exc )
			{
				MessageBox.Show( exc.Message, "InitialisationTest.BackgroundWorker_RunWorkerCompleted",
					MessageBoxButtons.OK, MessageBoxIcon.Error );
			}

			// Raised outside the try so that a failure while handling the log still reports
			// completion.
			if( TestCompleted != null )
				TestCompleted( success );
		}
	}
}
