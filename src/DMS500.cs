/*
 * Drives a remote device over a NetComms link from one background worker loop, and exposes its
 * status plus blocking and fire-and-forget control calls. Public control methods put command
 * objects into a shared queue under a lock. Most then poll the standing query objects every 250 ms
 * until the device reports the wanted mode, gas setting or logging flag, and throw if it does not.
 * The worker started by Connect owns the connection and steps a small state machine. Once
 * initialising, it refreshes the query objects on each pass, maps the returned error codes onto
 * alarms, and sends at most one queued command. When the loop ends, SMAN is sent, the state drops
 * to Manual, and the completion handler disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;

namespace DmsDiagnostic
{
  public class DMS500
  {
    /// <summary>
    /// Declaration order matters: IsOnline and IsOffline compare against Manual, and the worker
    /// runs its queries only for states at or after Initialising.
    /// </summary>
    enum eState
    {
      Connecting,
      Manual,
      Initialising,
      WarmingUp,
      Ready
    };

    /// <summary>
    /// Carries only the one-off SREM sent on connect and the SMAN sent when the worker stops, both
    /// through the overload that takes an explicit command code.
    /// </summary>
    CAkCommand m_AkCommand = new CAkCommand();
    /// <summary>
    /// This and the query objects below are reused on every pass, so their parsed results reflect
    /// the latest reply and are read from caller threads.
    /// </summary>
    CAkCommand m_AkQueryErrorCodes = new CAkCommand();
    AkDeviceState m_AkQueryDeviceState = new AkDeviceState();
    CAkCommand m_AkQueryAnalogOutputs = new CAkCommand(CAkCommand.eAkCommand.ANAG);
    CAkCommand m_AkQueryPrimaryDiluter = new CAkCommand(CAkCommand.eAkCommand.ADLL);
    CAkCommand m_AkQuerySecondaryDiluter = new CAkCommand(CAkCommand.eAkCommand.ADLH);
    CAkCommand m_AkQueryAverageOverNSamples = new CAkCommand(CAkCommand.eAkCommand.AANS);
    /// <summary>
    /// Unlike other commands, this same instance is enqueued, so its logfilePath field is where
    /// StopLoggingAndReturnLogFilePath sees the reply.
    /// </summary>
    AkStopLoggingReturnLogFilePath m_AkStopLoggingReturnLogFilePath = new AkStopLoggingReturnLogFilePath();
    AkQueryLogFilePath m_AkQueryLogFilePath = new AkQueryLogFilePath();
    CAkCommand m_AkQueryDynamicRange = new CAkCommand(CAkCommand.eAkCommand.ADYR);

    /// <summary>
    /// Shared between caller threads and the worker; every access is under a lock on the queue
    /// itself.
    /// </summary>
    Queue<CAkCommand> m_CommandQueue = new Queue<CAkCommand>();

    public string DmsSerialNumber;
    public bool EngineersModeSelected;
    public string TestFolder;

    /// <summary>
    /// Written only inside BackgroundWorker_DoWork, and read by the status properties from other
    /// threads.
    /// </summary>
    private eState m_State;
    private BackgroundWorker m_BackgroundWorker;
    private NetComms m_NetComms;
    float m_FirstDilFlow;
    /// <summary>
    /// Starts at 1 so a restore with no successful earlier parse still sends a factor that
    /// SetPrimaryDilution would not clamp.
    /// </summary>
    int m_FirstDilFactor = 1;
    int m_FirstDilMode;

    public string State
    {
      get { return m_State.ToString(); }
    }

    public bool IsOnline
    {
      // True for Initialising, WarmingUp and Ready; IsOffline below is its exact complement.
      get { return m_State > eState.Manual; }
    }

    public bool IsReady
    {
      get { return m_State == eState.Ready; }
    }

    public bool IsReadyWithoutErrors
    {
      // Also requires the last device-state query to have come back with no error reason.
      get { return m_State == eState.Ready && m_AkQueryDeviceState.ErrorReason == CAkCommand.eErrorReason.NONE; }
    }

    public bool IsAlarming
    {
      get { return m_AkQueryErrorCodes.ErrorStatus > 0; }
    }

    public bool IsOffline
    {
      get { return m_State <= eState.Manual; }
    }

    public bool IsWarmingUp
    {
      get { return m_State == eState.WarmingUp; }
    }

    public bool IsConnected
    {
      get { return m_NetComms != null ? m_NetComms.IsConnected : false; }
    }

    public int NumFailedSends
    {
      // Returns -1 before any connection object exists, so it cannot be confused with zero
      // failures.
      get { return m_NetComms != null ? m_NetComms.NumFailedSends : -1; }
    }    

    public int NumFailedRecvs
    {
      get { return m_NetComms != null ? m_NetComms.NumFailedRecvs : -1; }
    }    

    public bool DebugComms
    {
      get { return m_NetComms != null ? m_NetComms.DebugComms : false; }
      set { if (m_NetComms != null) { m_NetComms.DebugComms = value; } }
    }

	public CAkCommand AkCommand
	{
		get { return m_AkCommand; }
	}
	public CAkCommand AkQueryErrorCodes
	{
		get { return m_AkQueryErrorCodes; }
	}
	public AkDeviceState AkQueryDeviceState
	{
		get { return m_AkQueryDeviceState; }
	}
	public CAkCommand AkQueryAnalogOutputs
	{
		get { return m_AkQueryAnalogOutputs; }
	}
	public CAkCommand AkQueryPrimaryDiluter
	{
		get { return m_AkQueryPrimaryDiluter; }
	}
	public CAkCommand AkQuerySecondaryDiluter
	{
		get { return m_AkQuerySecondaryDiluter; }
	}
	public CAkCommand AkQueryAverageOverNSamples
	{
		get { return m_AkQueryAverageOverNSamples; }
	}
	public AkStopLoggingReturnLogFilePath AkStopLoggingReturnLogFilePath
	{
		get { return m_AkStopLoggingReturnLogFilePath; }
	}
	public AkQueryLogFilePath AkQueryLogFilePath
	{
		get { return m_AkQueryLogFilePath; }
	}
	public CAkCommand AkQueryDynamicRange
	{
		get { return m_AkQueryDynamicRange; }
	}


    #region Public

    public bool IsDmsFile(string test_path)
    {
      // Case-insensitive suffix match under the current culture; a null path throws.
      return test_path.EndsWith(".dms", StringComparison.CurrentCultureIgnoreCase);
    }
    
    /// <summary>
    /// The three arguments are packed by position and unpacked in the same order in
    /// BackgroundWorker_DoWork, so both places must change together.
    /// </summary>
    public void Connect(string server_ip_address, int server_ip_port, bool debug_comms)
    {
      try
      {
        // Disconnect only requests cancellation, so a previous worker finishes its current pass
        // and its final SMAN send on its own.
        Disconnect();

        m_BackgroundWorker = new BackgroundWorker();
        m_BackgroundWorker.WorkerSupportsCancellation = true;
        m_BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
        m_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_Completed);

        object[] thread_args = { server_ip_address, server_ip_port, debug_comms };
        m_BackgroundWorker.RunWorkerAsync(thread_args);
      }
      catch (Exception ex)
      {
        m_NetComms.DebugCommsWriter("DMS500.Connect", ex.Message);

        m_BackgroundWorker.CancelAsync();
        m_NetComms.Disconnect();
      }
    }

    public void Disconnect()
    {
      // Does nothing unless both objects exist; cancellation is cooperative and is seen only at
      // the top of the next loop pass.
      if (m_NetComms != null && m_BackgroundWorker != null)
      {
        m_BackgroundWorker.CancelAsync();
      }
    }

	public void SetToRemote()
	{
		Globals.postMessage("Set REMOTE command", 2, false);

		CAkCommand node;
		node = new CAkCommand(CAkCommand.eAkCommand.SREM);

		// The worker sets Initialising after it dequeues SREM, which is what makes IsOnline true
		// for the wait below.
		lock(m_CommandQueue)
		{
			m_CommandQueue.Enqueue(node);
		}

		int attempts = 10;

		int counter = 0;
		// Sleeps before it checks, so it always waits at least 250 ms. If the state never changes,
		// the eleventh sleep takes counter to 11 and throws, about 2.75 s after enqueueing.
		do
		{
			System.Threading.Thread.Sleep(250);

			if(++counter > attempts)
			{
				throw(new Exception("Can't set DMS to remote."));
			}
		}
		while(!this.IsOnline);

	}

	public void SetToManual()
	{
		Globals.postMessage("Set MANUAL command", 2, false);

		CAkCommand node;

		node = new CAkCommand(CAkCommand.eAkCommand.SMAN);

		// When the worker dequeues SMAN it clears the whole queue and sets Manual, so any commands
		// queued behind this one are discarded.
		lock(m_CommandQueue)
		{
			m_CommandQueue.Enqueue(node);
		}

		int attempts = 10;

		int counter = 0;
		do
		{
			System.Threading.Thread.Sleep(250);

			if(++counter > attempts)
			{
				throw(new Exception("Can't set DMS to manual."));
			}
		}
		while(!this.IsOffline);
	}

	public void SetToOn()
	{
		Globals.postMessage("Set ON command", 2, false);

		CAkCommand node;

		// The mode wait depends on the worker refreshing m_AkQueryDeviceState, which happens only
		// in Initialising or later states, so in Connecting or Manual this call times out.
		if(AkQueryDeviceState.mode != AkDeviceState.eMode.On)
		{
			Globals.postMessage("Turning DMS ON", 3, false);

			node = new CAkCommand(CAkCommand.eAkCommand.SSON);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}


			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set DMS ON."));
				}
			}
			while(AkQueryDeviceState.mode != AkDeviceState.eMode.On);
		}
		else
		{
			Globals.postMessage("SetToOn command rejected because it's already active.", 3, false);

		}
	}

	/// <summary>
	/// Enqueues SPAU without waiting or checking the connection, unlike Pause, which sends the same
	/// code only when connected.
	/// </summary>
	public void SetEnergySavingMode()
	{
		Globals.postMessage("Set energy saving command", 2, false);

		CAkCommand node;

		node = new CAkCommand(CAkCommand.eAkCommand.SPAU);
		lock(m_CommandQueue)
		{
			m_CommandQueue.Enqueue(node);
		}
	}            

	
	public void Standby()
	{
		Globals.postMessage("Set STANDBY command", 2, false);

		CAkCommand node;

		// Skips enqueueing and waiting if the last device-state reply already showed StandbyPause;
		// Resume relies on this as well.
		if(AkQueryDeviceState.mode != AkDeviceState.eMode.StandbyPause)
		{			
			node = new CAkCommand(CAkCommand.eAkCommand.STBY);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set DMS to STANDBY."));
				}
			}
			while(AkQueryDeviceState.mode != AkDeviceState.eMode.StandbyPause);
		}
		else
		{
			Globals.postMessage("Standby command rejected because it's already active.", 3, false);
		}
	}

	public void AutoZero()
	{
		Globals.postMessage("Set AUTOZERO command", 2, false);

		CAkCommand node;

		if(AkQueryDeviceState.mode != AkDeviceState.eMode.Autozero)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SATK);

			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set DMS to AutoZero."));
				}
			}
			while(AkQueryDeviceState.mode != AkDeviceState.eMode.Autozero);
		}
		else
		{
			Globals.postMessage("AutoZero command rejected because it's already active.", 3, false);
		}
	}

	public void Dry()
	{
		Globals.postMessage("Set DRY command", 2, false);

		CAkCommand node;

		if(AkQueryDeviceState.mode != AkDeviceState.eMode.Dry)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SDRY);

			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set DMS to Dry."));
				}
			}
			while(AkQueryDeviceState.mode != AkDeviceState.eMode.Dry);
		}
		else
		{
			Globals.postMessage("Dry command rejected because it's already active.", 3, false);
		}
	}

	public void SampleGasOn()
	{
		Globals.postMessage("Set sample gas ON command", 2, false);

		CAkCommand node;

		// Checks the gas setting instead of the mode, but keeps the same 250 ms poll and the same
		// throw on the eleventh sleep.
		if(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.Sample)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SMGA);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set sample gas ON."));
				}
			}
			while(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.Sample);
		}
		else
		{
			Globals.postMessage("Sample gas ON command rejected because it's already active.", 3, false);
		}
	}

	public void SampleGasZero()
	{
		Globals.postMessage("Set sample gas ZERO command", 2, false);

		CAkCommand node;

		if(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.Zero)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SNGA);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set sample gas Zero."));
				}
			}
			while(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.Zero);
		}
		else
		{
			Globals.postMessage("Sample gas ZERO command rejected because it's already active.", 3, false);
		}
	}

	public void SampleGasNone()
	{
		Globals.postMessage("Sample gas NONE command", 2, false);

		CAkCommand node;

		if(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.None)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SOGA);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int attempts = 10;

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if(++counter > attempts)
				{
					throw(new Exception("Can't set sample gas None."));
				}
			}
			while(AkQueryDeviceState.gasSetting != AkDeviceState.eGasSetting.None);
		}
		else
		{
			Globals.postMessage("Sample gas NONE command rejected because it's already active.", 3, false);
		}
	}

	public void SetGainRange(int gain_range)
	{
		Globals.postMessage("Set gain range command", 2, false);

		// Fire-and-forget: nothing confirms the new gain range, and it is queued even when not
		// connected.
		AkSetGainRange node = new AkSetGainRange();
		node.setGainRange(gain_range);
		lock(m_CommandQueue)
		{
			m_CommandQueue.Enqueue(node);
		}
	}

	public void StartLogging()
	{
		Globals.postMessage("Start Logging command", 2, false);

		CAkCommand node;

		if(!AkQueryDeviceState.logging)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SSTL);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			// Uses the literal 10 in place of an attempts variable, so it keeps the same timeout
			// of about 2.75 s.
			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if (++counter > 10)
				{
					throw (new Exception("Start logging command timed out. Aborting test."));
				}
			}
			while (!AkQueryDeviceState.logging);

			//WARNING - zero second switching ogging in old software, changed to 2 secs due to crunch at end of TB023 non repeat. Was timing out after stop logging otherwixe!
			System.Threading.Thread.Sleep(2000);
		}
		else
		{
			Globals.postMessage("Start logging command rejected because it's already active.", 3, false);
		}
	}

	public void StopLogging()
	{
		Globals.postMessage("Stop logging command", 2, false);

		CAkCommand node;

		if(AkQueryDeviceState.logging)
		{
			node = new CAkCommand(CAkCommand.eAkCommand.SSPL);
			lock(m_CommandQueue)
			{
				m_CommandQueue.Enqueue(node);
			}

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				if (++counter > 10)
				{
					throw (new Exception("Stop logging command timed out. Aborting test."));
				}
			}
			while (AkQueryDeviceState.logging);

			//WARNING - zero second switching ogging in old software, changed to 2 secs due to crunch at end of TB023 non repeat. Was timing out after stop logging otherwixe!
			System.Threading.Thread.Sleep(2000);
		}
		else
		{
			Globals.postMessage("Stop logging command rejected because it's already active.", 3, false);
		}
	}

	public string StopLoggingAndReturnLogFilePath()
	{
		Globals.postMessage("Stop logging and return log file path command", 2, false);

		if (AkQueryDeviceState.logging)
		{
			// Clearing the field first makes a non-empty path the reply signal; a reply carrying
			// an empty path looks the same as no reply until the timeout.
			m_AkStopLoggingReturnLogFilePath.logfilePath = "";
			lock (m_CommandQueue)
			{
				//first we invoke the send
				m_CommandQueue.Enqueue(m_AkStopLoggingReturnLogFilePath);
			}

			int counter = 0;
			do
			{
				System.Threading.Thread.Sleep(250);

				// A limit of 12 means the thirteenth sleep throws, about 3.25 s after enqueueing.
				if (++counter > 12)
				{
					throw (new Exception("Stop logging and return log file path command timed out. Aborting test."));
				}
			}
			//then we spin till we get a reply
			while (m_AkStopLoggingReturnLogFilePath.logfilePath.Length == 0);

			//WARNING - zero second switching ogging in old software, changed to 2 secs due to crunch at end of TB023 non repeat. Was timing out after stop logging otherwixe!
			System.Threading.Thread.Sleep(2000);
		}
		else
		{
			Globals.postMessage("StopLoggingAndReturnLogFilePath command rejected because logging isn't active.", 3, false);
		}
		// When logging was not active, this returns the field unchanged, which may be a path left
		// by an earlier call.
		return m_AkStopLoggingReturnLogFilePath.logfilePath;

	}

    public void RememberFirstDilutionParameters()
    {
      Globals.postMessage("Record 1st dilution paramaters before test.", 2);
      string[] datums = new string[3];
      
      //make sure we've got this now before we start testing, otherwise we might not be able
      //to roll back
      for (int d = 0; d <= 2; ++d)
      {
        // The copy runs outside the try, so a Datums with fewer than three entries throws to the
        // caller, while parse failures below are swallowed and leave earlier values in place.
        datums[d] = m_AkQueryPrimaryDiluter.Datums[d];
      }

      try
      {
        // Flow is parsed with the invariant culture, but the two integers use the current culture.
        m_FirstDilFlow = float.Parse(datums[0], CultureInfo.InvariantCulture);
        m_FirstDilFactor = int.Parse(datums[1]);
        m_FirstDilMode = int.Parse(datums[2]);
      }
      catch
      {
      }
    }

    public void ResetFirstDilutionParamaters()
    {
      Globals.postMessage("Reset 1st dilution paramaters after test.", 2);

      // Replays the remembered values through SetPrimaryDilution, so restoring also blocks and can
      // throw on timeout.
      SetPrimaryDilution(m_FirstDilFlow, m_FirstDilFactor, m_FirstDilMode);
    }

	public void SetPrimaryDilution(float dilution_flow, int dilution_factor, int dilution_mode)
	{
        //store this in global and don't overwrite it! The gui uses this to double check the primary against our putative figure
        Globals.FirstDilSetpoint = dilution_flow;

        //don't allow 0 -- it just keep giving back regurgitations of the first read, which is nothing! Support instructs
        //us not to allow a 0 dilution factor
		if(dilution_factor < 1)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Primary dilution factor of ");
			sb.Append(dilution_factor);
			sb.Append(" is not permitted. Resetting to 1 ");
			Globals.postMessage(sb.ToString(), 1);

			//send seems to be wanting 1 as a minimum anyway
			dilution_factor = 1;
		}

		StringBuilder sb2 = new StringBuilder();
		sb2.Append("Set primary dilution command: ");
        sb2.Append(dilution_flow.ToString("F2"));
		sb2.Append(", ");
		sb2.Append(dilution_factor);
		sb2.Append(", ");
		sb2.Append(dilution_mode);
		Globals.postMessage(sb2.ToString(), 2);

        // When not connected, the whole send-and-verify step is skipped silently.
        if (m_NetComms.IsConnected)
        {
          AkSetPrimaryDilution node = new AkSetPrimaryDilution();
          node.SetDilution(dilution_flow, dilution_factor, dilution_mode);
          lock (m_CommandQueue)
          {
            m_CommandQueue.Enqueue(node);
          }

          string[] datums = new string[3];
          int counter = 0;
          bool primary_dil_acheived = false;
          do
          {
            System.Threading.Thread.Sleep(250);
            try
            {
              // Each pass re-reads the latest primary diluter reply, which the worker refreshes
              // between polls.
              for (int d = 0; d <= 2; ++d)
              {
                datums[d] = m_AkQueryPrimaryDiluter.Datums[d];
              }
              float flow_setpoint = float.Parse(datums[0], CultureInfo.InvariantCulture);
              int dilution_factor_setpoint = int.Parse(datums[1]);
              int dilution_mode_setpoint = int.Parse(datums[2]);

              //compare last setpoint with what we've just gone for (IE, we sent off a general reset to setpoints
              //and we need to look at the setpoints again  - unless the user has disconnected, in which case we
              //probably don't care
              primary_dil_acheived = Math.Abs(dilution_flow - flow_setpoint) < 0.01 && dilution_factor == dilution_factor_setpoint && dilution_mode == dilution_mode_setpoint;

              StringBuilder sb = new StringBuilder();
              sb.Append("Primary dilution result: ");
              sb.Append(flow_setpoint.ToString("F2"));
              sb.Append(",");
              sb.Append(dilution_factor_setpoint);
              sb.Append(",");
              sb.Append(dilution_mode_setpoint);
              Globals.postMessage(sb.ToString(), 3);
            }
            catch { 
            }
            
            if (++counter > 10)
            {
              throw (new Exception("Set primary dilution command timed out. Aborting test."));
            }
          }
          while (!primary_dil_acheived);
            
        }
	}

    public void SetSecondaryDilution(int dilution_factor)
    {
      Globals.postMessage("Set secondary dilution command", 2);

      // Fire-and-forget: the command is dropped silently when not connected and never confirmed;
      // the next two methods follow the same pattern.
      if (m_NetComms.IsConnected)
      {
        AkSetSecondaryDilution node = new AkSetSecondaryDilution();
        node.SetDilution(dilution_factor);
        lock (m_CommandQueue)
        {
          m_CommandQueue.Enqueue(node);
        }
      }
    }

    public void SetAverageOverNSamples(int nsamples)
    {
      Globals.postMessage("Set average over  N samples command", 2);

      if (m_NetComms.IsConnected)
      {
        AkSetAverageOverNSamples node = new AkSetAverageOverNSamples();
        node.SetSamples(nsamples);
        lock (m_CommandQueue)
        {
          m_CommandQueue.Enqueue(node);
        }
      }
    }

    public void Pause()
    {
      Globals.postMessage("Set PAUSE command", 2);

      if (m_NetComms.IsConnected)
      {
        CAkCommand node = new CAkCommand(CAkCommand.eAkCommand.SPAU);
        lock (m_CommandQueue)
        {
          m_CommandQueue.Enqueue(node);
        }
      }
    }

    public void Resume()
    {
      Globals.postMessage("Set RESUME command", 2);

      if (m_NetComms.IsConnected)
      {
        // Delegates to Standby, so it blocks until the device reports StandbyPause or throws.
        Standby();
      }
    }

    public void Purge()
    {
      Globals.postMessage("Set PURGE command", 2);

      if (m_NetComms.IsConnected)
      {
        CAkCommand node = new CAkCommand(CAkCommand.eAkCommand.SPUL);
        lock (m_CommandQueue)
        {
          m_CommandQueue.Enqueue(node);
        }
      }
    }

    #endregion


    #region Privates

    void ExecuteAkCommand(CAkCommand command_obj, CAkCommand.eAkCommand ak_command)
    {
      // Runs only on the worker thread. The acknowledgement is interpreted only after a successful
      // send and receive, and datums are parsed only when that acknowledgement has no error
      // reason; otherwise the object is left as it was.
      string command = command_obj.getCommandString(ak_command);
      
      if (m_NetComms.Send(command))
      {
        bool recv_success = m_NetComms.Recv();
        if (recv_success)
        {
          command_obj.interpretAcknowledgement(m_NetComms.RecvData);
          if (command_obj.ErrorReason == CAkCommand.eErrorReason.NONE)
          {
            command_obj.interpretDatums();
          }
        }
      }    
    }

    void ExecuteAkCommand(CAkCommand command_obj)
    {
        // Same exchange as the overload above, but uses the command code held by the object
        // itself.
        string command = command_obj.getCommandString();

      if (m_NetComms.Send(command))
      {
        bool recv_success = m_NetComms.Recv();
        if (recv_success)
        {
          command_obj.interpretAcknowledgement(m_NetComms.RecvData);
          if (command_obj.ErrorReason == CAkCommand.eErrorReason.NONE)
          {
            command_obj.interpretDatums();
          }
        }
      }    
    }

    void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      object[] thread_args = e.Argument as object[];

      string server_ip_address = (string)thread_args[0];
      int server_ip_port = (int)thread_args[1];
      bool debug_comms = (bool)thread_args[2];

      m_NetComms = new NetComms(server_ip_address, server_ip_port);
      m_NetComms.DebugComms = debug_comms;

      CAlarmProcessor alarm_proc = CAlarmProcessor.getInstance();

      // Starts true so the machine cannot reach Ready before at least one query pass has measured
      // the warm-up.
      bool warming_up = true;
      int instances_of_ready = 0;
      
      try
      {
        m_State = eState.Connecting;

        while (!((BackgroundWorker)sender).CancellationPending)
        {
          switch (m_State)
          {
            case eState.Connecting:
              // Connect is retried on every 250 ms pass until it succeeds; SEARCHING_FOR_DMS stays
              // raised while the link is down.
              if (m_NetComms.Connect())
              {
                //this is a one-off, just to invoke communications... the DMS just sends back an error in reply but this 
                //is enough to set it in remote
                ExecuteAkCommand(m_AkCommand, CAkCommand.eAkCommand.SREM);
                m_State = eState.Initialising;
              }
              alarm_proc.CheckBoolAlarm(!m_NetComms.IsConnected, CAlarmProcessor.eAlarmIndex.SEARCHING_FOR_DMS, 0);
              break;

            case eState.Manual:
              // The index returned for code 100 is used as the number of alarm slots; every slot
              // is cleared on each pass while in Manual.
              int nerrormsgs = (int)alarm_proc.getAlarmIndex(100);
              for (int id = 0; id < nerrormsgs; id++)
              {
              	alarm_proc.CheckBoolAlarm(false, (CAlarmProcessor.eAlarmIndex)id, 0);
              }

              break;

            case eState.Initialising:

              // Leaves Initialising only once a device-state reply shows mode On.
              if (m_AkQueryDeviceState.mode == AkDeviceState.eMode.On)
              {
                warming_up = true;
                m_State = eState.WarmingUp;
                instances_of_ready = 0;
              }
              break;

            case eState.WarmingUp:
              // The counter increments on every WarmingUp pass before warming_up is tested, so the
              // three-pass minimum counts from entering WarmingUp, not from the end of the
              // warm-up.
              if(++instances_of_ready >= 3 && !warming_up)
              {
                m_State = eState.Ready;
                instances_of_ready = 0;
              }
              break;

            case eState.Ready:
              instances_of_ready = 0;
              // A renewed warm-up report drops Ready back to WarmingUp.
              if (warming_up)
              {
                m_State = eState.WarmingUp;
              }
              break;

          } //switch

          if (m_NetComms.IsConnected)
          {
            // The query commands run before the queued command on each pass, so control methods
            // see fresh state on their next poll.
            if (m_State >= eState.Initialising)
            {
              ExecuteAkCommand(m_AkQueryErrorCodes);
              ExecuteAkCommand(m_AkQueryDeviceState);
              ExecuteAkCommand(m_AkQueryPrimaryDiluter);
              ExecuteAkCommand(m_AkQuerySecondaryDiluter);
              ExecuteAkCommand(m_AkQueryAverageOverNSamples);

              //update our local copy of alarm states
              int nerrormsgs = (int)alarm_proc.getAlarmIndex(100);

              bool[] error_match = new bool[nerrormsgs];

              try
              {
                foreach (string datum in AkQueryErrorCodes.Datums)
                {
                  // For example, "E12" splits to ["12"], giving j = 12, and an empty datum leaves
                  // j = -1. A non-numeric code jumps to the catch, which skips the remaining
                  // datums but keeps the matches found so far.
                  string[] ecode = datum.Split(new char[] { 'E' }, StringSplitOptions.RemoveEmptyEntries);
                  int j = -1;
                  if (ecode.Length > 0)
                  {
                    j = int.Parse(ecode[0]);
                  }

                  CAlarmProcessor.eAlarmIndex ind = alarm_proc.getAlarmIndex(j);
                  // Indexes at or beyond the slot count are ignored.
                  if((int)ind < error_match.Length)
                  {
                  	error_match[(int)ind] = true;
                  }
                }
              }
              catch(Exception ex)
              {
              	  m_NetComms.DebugCommsWriter("Exception:", ex.Message);
              }

              // Every slot is set or cleared on each pass, so an alarm clears as soon as its code
              // stops appearing.
              for (int id = 0; id < nerrormsgs; id++)
              {
              	alarm_proc.CheckBoolAlarm(error_match[id], (CAlarmProcessor.eAlarmIndex)id, 0);
              }

              // Warm-up counts as ongoing while the device reports seconds remaining or the
              // warm-up code appears among the error codes.
              warming_up = m_AkQueryDeviceState.warmupTimeRemaining > 0 || error_match[(int)CAlarmProcessor.eAlarmIndex.DMS_WARMING_UP];
              alarm_proc.CheckBoolAlarm(warming_up, CAlarmProcessor.eAlarmIndex.DMS_WARMING_UP, 0);
              alarm_proc.setSupplementaryMessageSecsRemaining(CAlarmProcessor.eAlarmIndex.DMS_WARMING_UP, m_AkQueryDeviceState.warmupTimeRemaining);
            }

            CAkCommand node;
            // The lock is held across the whole network exchange, so callers enqueueing commands
            // block until it finishes.
            lock (m_CommandQueue)
            {
              if (m_CommandQueue.Count > 0)
              {
                node = m_CommandQueue.Dequeue();

                // Counted before sending. A BS reply is requeued while the count is 1, 2 or 3; at
                // 4 the command is dropped and the count reset, giving four sends at most.
                // Requeued commands go behind newer ones.
                node.RepeatCount++;

                ExecuteAkCommand(node);

                if (node.ErrorReason == CAkCommand.eErrorReason.BS && node.RepeatCount <= 3)
                {
                  m_CommandQueue.Enqueue(node);
                }
                else
                {
                  node.RepeatCount = 0;
                }

                // These state changes happen whatever the reply's error reason was; clearing after
                // SMAN also discards a just-requeued SMAN.
                CAkCommand.eAkCommand command_code = node.getCommandCode();

                if (command_code == CAkCommand.eAkCommand.SMAN)
                {
                  m_CommandQueue.Clear();
                  m_State = eState.Manual;
                }
                else if (command_code == CAkCommand.eAkCommand.SREM)
                {
                  m_State = eState.Initialising;
                }
              }
            }
          }
          else
          {
            // A lost link returns to Connecting, where the next pass reconnects and resends SREM.
            m_State = eState.Connecting;
          }
          System.Threading.Thread.Sleep(250);
        } //while
      }
      catch (Exception ex)
      {
        // Any exception ends the loop for good; only a new Connect starts another worker.
        m_NetComms.DebugCommsWriter("DMS: ", ex.Message);
      }
      finally
      {
        // Runs after cancellation or an exception, sending SMAN once with no retry.
        ExecuteAkCommand(m_AkCommand, CAkCommand.eAkCommand.SMAN);
        m_State = eState.Manual;
      }
    }

    public void DebugCommsWriter(string direction, Exception ex)
    {
      m_NetComms.DebugCommsWriter(direction, ex);
    }

    /// <summary>
    /// Runs after DoWork, including its finally block, so the final SMAN is sent before the link is
    /// closed.
    /// </summary>
    void BackgroundWorker_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      m_NetComms.DebugCommsWriter("DMS:", "BackgroundWorker completed");

      m_NetComms.Disconnect();

      m_NetComms.DebugCommsWriter("DMS", "Disconnected");
    }

    #endregion
  }
}
