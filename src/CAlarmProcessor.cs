/*
 * Keeps one shared registry of DMS and SCS alarm conditions. Callers report each condition through
 * CheckBoolAlarm, which sets a per-index on/off flag and adds or removes a CAlarm in a hashtable
 * keyed by alarm index and source. A new alarm is queued for GetNextMessage. Its state turns on
 * only after later reports have used up its suppression count. A cleared alarm moves to the
 * history list with its end time. Read-and-clear flags tell pollers that the current or history
 * tables changed, and getAlarmReport merges both lists by start time.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DmsDiagnostic {
   public class CAlarmProcessor {  

      #region Singleton Stuff
      /// <summary>
      /// Created on the first getInstance call and kept for the life of the process.
      /// </summary>
      private static CAlarmProcessor uniqueInstance = null;
      /// <summary>
      /// Guards only the creation check in getInstance; the alarm methods below take no lock.
      /// </summary>
      private static Object messageLock = new Object();

      /// <summary>
      /// Builds the definition table once, so that each list position equals the matching
      /// eAlarmIndex value and getAlarmData can index the list directly.
      /// </summary>
      private CAlarmProcessor() {
         
         // getHashCode keeps alarm/source keys distinct only while the index stays below PRIME1
         // and the source below PRIME2. These checks only show a message box and construction
         // continues.
         int num_alarms = (int) eAlarmIndex.NUM_ALARMS;
         int num_signals = 48;
         if ( num_alarms >= PRIME1 ) 
            MessageBox.Show("CAlarmProcessor: Number of alarms ("+num_alarms+") are too big for the alarm table.");
         if ( num_signals >= PRIME2 ) 
            MessageBox.Show("CAlarmProcessor: Number of signals ("+ num_signals+") are too big for size of alarm table.");

         // With -1 every "<=" test below is true, so all 54 definitions are added in order, one
         // for each eAlarmIndex value before NUM_ALARMS.
         int num_active_pars = -1;
               
         m_AlarmData = new CAlarmData();                    

         // Arguments are device code, critical flag, text, suppression count and help flag; a
         // count of 10 means ten extra reports are needed before the alarm's state turns on.
         if (num_active_pars <= 0) m_AlarmData.alarmList.Add(new CAlarmData.Item(0,true,  "DMS cannot achieve SQW set-point",0,false));
         if (num_active_pars <= 1) m_AlarmData.alarmList.Add(new CAlarmData.Item(1,true,  "DMS sample flow out of range",0,false));
         if (num_active_pars <= 2) m_AlarmData.alarmList.Add(new CAlarmData.Item(2,true,  "DMS excessive noise on rings during Autozero",0,false));
         if (num_active_pars <= 3) m_AlarmData.alarmList.Add(new CAlarmData.Item(3,true,  "DMS excessive drift on rings between Autozeros",0,false));
         if (num_active_pars <= 4) m_AlarmData.alarmList.Add(new CAlarmData.Item(4,true,  "DMS excessive offsets of rings during Autozero",0,false));
         if (num_active_pars <= 5) m_AlarmData.alarmList.Add(new CAlarmData.Item(5,true,  "DMS flows failed to stabilise, instrument returned to Standby",0,false));
         if (num_active_pars <= 6) m_AlarmData.alarmList.Add(new CAlarmData.Item(6,true,  "DMS 2nd diluter stalled",10,false));     
         if (num_active_pars <= 7) m_AlarmData.alarmList.Add(new CAlarmData.Item(7,true,  "DMS 2nd diluter out of range",10,false));  
         if (num_active_pars <= 8) m_AlarmData.alarmList.Add(new CAlarmData.Item(8,true,  "DMS charger sheath outer flow in out of range",0,false));
         if (num_active_pars <= 9) m_AlarmData.alarmList.Add(new CAlarmData.Item(9,true,  "DMS charger sheath inner flow in out of range",0,false));
         if (num_active_pars <= 10) m_AlarmData.alarmList.Add(new CAlarmData.Item(10,true, "DMS classifier sheath flow in out of range",0,false));
         if (num_active_pars <= 11) m_AlarmData.alarmList.Add(new CAlarmData.Item(11,true, "DMS charger sheath flow out out of range",0,false));
         if (num_active_pars <= 12) m_AlarmData.alarmList.Add(new CAlarmData.Item(12,true, "DMS 1st dilution flow out of range",0,false));
         if (num_active_pars <= 13) m_AlarmData.alarmList.Add(new CAlarmData.Item(13,true, "DMS classifier pressure out of range",0,false));
         if (num_active_pars <= 14) m_AlarmData.alarmList.Add(new CAlarmData.Item(14,true, "DMS space-charge guard voltage out of range",0,false));
         if (num_active_pars <= 15) m_AlarmData.alarmList.Add(new CAlarmData.Item(15,false,"DMS calibration expired",0,false));
         if (num_active_pars <= 16) m_AlarmData.alarmList.Add(new CAlarmData.Item(16,true, "DMS 2nd diluter temperature out of range",0,false));
         // From here the device code no longer equals the list position. For example position 17,
         // DMS_CHS_TEMP_OOR, carries code 18, so codes must be translated with getAlarmIndex.
         if (num_active_pars <= 17) m_AlarmData.alarmList.Add(new CAlarmData.Item(18,true, "DMS charger sheath temperature out of range",0,false));
         if (num_active_pars <= 18) m_AlarmData.alarmList.Add(new CAlarmData.Item(19,true, "DMS cyclone temperature out of range",0,false));
         if (num_active_pars <= 19) m_AlarmData.alarmList.Add(new CAlarmData.Item(23,true, "DMS 2nd diluter thermocouple failure",0,false));
         if (num_active_pars <= 20) m_AlarmData.alarmList.Add(new CAlarmData.Item(25,true, "DMS charger sheath thermocouple failure",0,false));
         if (num_active_pars <= 21) m_AlarmData.alarmList.Add(new CAlarmData.Item(26,true, "DMS cyclone thermocouple failure",0,false));
         if (num_active_pars <= 22) m_AlarmData.alarmList.Add(new CAlarmData.Item(30,true, "DMS autozero required",0,false));
         if (num_active_pars <= 23) m_AlarmData.alarmList.Add(new CAlarmData.Item(61,false, "DMS warming up",0,false));                  
         if (num_active_pars <= 24) m_AlarmData.alarmList.Add(new CAlarmData.Item(62,true, "DMS door open, HT disabled",0,false));
         if (num_active_pars <= 25) m_AlarmData.alarmList.Add(new CAlarmData.Item(63,true, "DMS communications failure",10,false));
         if (num_active_pars <= 26) m_AlarmData.alarmList.Add(new CAlarmData.Item(100,true,"Searching for DMS",0,true));
         if (num_active_pars <= 27) m_AlarmData.alarmList.Add(new CAlarmData.Item(101,false,"DMS needs autozeroing",0,false));
         if (num_active_pars <= 28) m_AlarmData.alarmList.Add(new CAlarmData.Item(102,false,"DMS Analogue inputs not connected / working",0,false));
         if (num_active_pars <= 29) m_AlarmData.alarmList.Add(new CAlarmData.Item(103,false,"DMS Dynamic Range warning",0,false));
         if (num_active_pars <= 30) m_AlarmData.alarmList.Add(new CAlarmData.Item(104,false,"Waiting for DMS gas flows to settle",0,false));
         if (num_active_pars <= 31) m_AlarmData.alarmList.Add(new CAlarmData.Item(105,true,"Dilution flow doesn't match DMS",0,false));
         if (num_active_pars <= 32) m_AlarmData.alarmList.Add(new CAlarmData.Item(200,true,"Searching for SCS",0,true));
         if (num_active_pars <= 33) m_AlarmData.alarmList.Add(new CAlarmData.Item(201,false,"SCS warming up",1,false));
         if (num_active_pars <= 34) m_AlarmData.alarmList.Add(new CAlarmData.Item(202,false,"Control mode",0,false));
         if (num_active_pars <= 35) m_AlarmData.alarmList.Add(new CAlarmData.Item(203,false,"Playing",0,false));
         if (num_active_pars <= 36) m_AlarmData.alarmList.Add(new CAlarmData.Item(204,false,"Light countdown",0,false));
         if (num_active_pars <= 37) m_AlarmData.alarmList.Add(new CAlarmData.Item(205,false,"Initialising data log",0,false));
         if (num_active_pars <= 38) m_AlarmData.alarmList.Add(new CAlarmData.Item(206,false,"Logging post profile",0,false));
         if (num_active_pars <= 39) m_AlarmData.alarmList.Add(new CAlarmData.Item(207,false,"Logging zero gas",0,false));
         if (num_active_pars <= 40) m_AlarmData.alarmList.Add(new CAlarmData.Item(208,true,"Can't control head pressure",0,false));
         if (num_active_pars <= 41) m_AlarmData.alarmList.Add(new CAlarmData.Item(209,false,"Feedforward tuning needed : dilution flow changed since last tuning",0,false));
         if (num_active_pars <= 42) m_AlarmData.alarmList.Add(new CAlarmData.Item(210,false,"Check orifice calibration",0,false));
         if (num_active_pars <= 43) m_AlarmData.alarmList.Add(new CAlarmData.Item(211,false,"Orifice calibration out of limits",0,false));
         if (num_active_pars <= 44) m_AlarmData.alarmList.Add(new CAlarmData.Item(212,true,"Head temperature out of control",0,false));
         if (num_active_pars <= 45) m_AlarmData.alarmList.Add(new CAlarmData.Item(213,false,"Resistance to draw changed since last tuning",0,false));
         if (num_active_pars <= 46) m_AlarmData.alarmList.Add(new CAlarmData.Item(214,false,"SCS comms quality poor",0,false));
         if (num_active_pars <= 47) m_AlarmData.alarmList.Add(new CAlarmData.Item(215,true,"SCS comms failed",0,false));
         if (num_active_pars <= 48) m_AlarmData.alarmList.Add(new CAlarmData.Item(216,false,"Body thermocouple failure",0,false));
         if (num_active_pars <= 49) m_AlarmData.alarmList.Add(new CAlarmData.Item(217,false,"Orifice thermocouple failure",0,false));
         if (num_active_pars <= 50) m_AlarmData.alarmList.Add(new CAlarmData.Item(218,false,"Flow profile outside range of orifice pressure transducer",0,false));
         if (num_active_pars <= 51) m_AlarmData.alarmList.Add(new CAlarmData.Item(219,false,"Measurement out of range",0,false));
         if (num_active_pars <= 52) m_AlarmData.alarmList.Add(new CAlarmData.Item(220,false,"Calibration flowmeter calibration due",0,false));
         if (num_active_pars <= 53) m_AlarmData.alarmList.Add(new CAlarmData.Item(221,false,"Annual maintenance is due",0,false));
      }

      /// <summary>
      /// Lazily creates the singleton under messageLock, so concurrent first calls still get the
      /// same instance.
      /// </summary>
      public static CAlarmProcessor getInstance() {
         
         lock(messageLock) { 
            if (uniqueInstance == null)
               uniqueInstance = new CAlarmProcessor();
         }      
         return uniqueInstance;
      }

      #endregion

      #region "Alarm signals"
      /// <summary>
      /// Each value is also the position of its definition in alarmList and the slot in
      /// m_AlarmStateList; values below SEARCHING_FOR_SCS count as DMS alarms in DmsIsAlarming.
      /// </summary>
      public enum eAlarmIndex {
         DMS_SQW_SETPT_FAIL=0,
         DMS_SAMPLE_FLOW_OOR,
         DMS_AUTOZERO_RING_NOISE,
         DMS_AUTOZERO_RING_DRIFT,
         DMS_AUTOZERO_RING_OFFSET,
         DMS_FLOWS_UNSTABLE,
         DMS_DIL2_STALLE,
         DMS_DIL2_OOR,
         DMS_CHSOFI_OOR,
         DMS_CHSIFI_OOR,
         DMS_CLSFI_OOR,
         DMS_CHSFO_OOR,
         DMS_DIL1_OOR,
         DMS_CLP_OOR,
         DMS_SCGV_OOR,
         DMS_CAL_EXP,
         DMS_DIL_TEMP2_OOR,
         DMS_CHS_TEMP_OOR,
         DMS_CYC_TEMP_OOR,
         DMS_DIL_TC2_FAIL,
         DMS_CHS_TC_FAIL,
         DMS_CYC_TC_FAIL,
         DMS_AUTOZERO_REQ,      
         DMS_WARMING_UP,        
         DMS_DOOR_OPEN,
         DMS_COMMS_FAIL,
         SEARCHING_FOR_DMS,     
         DMS_AUTOZERO_TIMEOUT,
         DMS_ANALOG_INPUTS_NOT_CONNECTED,
         DMS_DYNAMIC_OOR,
         DMS_FLOW_SETTLE_INFO,
         DMS_DILFLOW_ERROR,
         SEARCHING_FOR_SCS,    
         SCS_WARMING_UP,       
         CONTROL_MODE_INFO,    
         PLAYING_INFO,         
         LIGHT_COUNTDOWN_INFO, 
         WAIT_INITIALISING_DATA_LOG_INFO,
         LOGGING_POST_PROFILE_INFO,
         LOGGING_ZERO_GAS_INFO,
         HEAD_PRESSURE_CONTROL_WARNING,
         FEEDFORWARD_TUNING_REQ,
         ORIFICE_CAL_REQ,
         ORIFICE_CAL_OOR,
         HEAD_TEMPERATURE_CONTROL_WARNING,
         DRAW_RESISTANCE_CHANGED,
         SCS_COMMS_QUALITY_WARNING,
         SCS_COMMS_FAILED,
         BODY_THERMOCOUPLE_FAILURE,
         ORIFICE_THERMOCOUPLE_FAILURE,
         FLOW_PROFILE_OOR,
         MEASUREMENT_OOR,
         CAL_FLOWMETER_CAL_REQ,
         ANNUAL_MAINTENANCE_DUE, 
         /// <summary>
         /// Equals the number of alarms (54) and sizes m_AlarmStateList; it is not an alarm itself.
         /// </summary>
         NUM_ALARMS
      };
      #endregion

      #region Hashtable digest machine
      private const int PRIME1 = 101;
      private const int PRIME2 = 157;

      /// <summary>
      /// Combines alarm index and source index into one table key, e.g. index 7 with source 0 gives
      /// 707 and index 0 with source 1 gives 157. Because 101 and 157 share no factor, pairs within
      /// the constructor's limits never collide.
      /// </summary>
      private int getHashCode(int n1, int n2) {
         return (n1*PRIME1)+ n2*PRIME2;  
      }
      #endregion

      #region Data
      /// <summary>
      /// Set by RemoveAlarm and cleared when HistoryAlarmTableHasChanged is read.
      /// </summary>
      private bool m_HistoryAlarmDataHasChanged=false;
      private bool m_CurrentAlarmDataHasChanged=false;
      private CAlarmData m_AlarmData;
      /// <summary>
      /// Every removed CAlarm, in the order it was removed; its end_time is set at removal.
      /// </summary>
      private ArrayList m_HistoryList = new ArrayList();
      /// <summary>
      /// Receives each CAlarm once, when it is first created, whether or not its suppression has
      /// expired.
      /// </summary>
      private Queue m_AlarmFifo = new Queue();
      /// <summary>
      /// Active alarms keyed by getHashCode(index, source); 173 is only the initial capacity.
      /// </summary>
      private Hashtable m_AlarmTable = new Hashtable(173);
      /// <summary>
      /// Holds the last condition reported per alarm index, set straight away with no suppression
      /// delay.
      /// </summary>
      private bool[] m_AlarmStateList = new bool[(int)eAlarmIndex.NUM_ALARMS];
      #endregion

      /// <summary>
      /// Returns the live list, not a copy, so callers see later removals appear in it.
      /// </summary>
      public ArrayList History {
         get { return m_HistoryList;}
      }

      // a FIFO for all messages sent to me
      public CAlarm GetNextMessage() {
         // Returns null on an empty queue instead of letting Dequeue throw.
         if (m_AlarmFifo.Count == 0) 
            return null;
         return ((CAlarm)m_AlarmFifo.Dequeue());         
      }

      public Hashtable AlarmTable {
         get{ return m_AlarmTable;}
      }

      public int NumActiveAlarms {
         get {
            return m_AlarmTable.Count;
         }
      }

      /// <summary>
      /// Reading consumes the flag, so only the first reader after a change sees true; the same
      /// holds for CurrentAlarmTableHasChanged.
      /// </summary>
      public bool HistoryAlarmTableHasChanged {
         get {
            bool changed = m_HistoryAlarmDataHasChanged;
            m_HistoryAlarmDataHasChanged = false;
            return changed;
         }
      }

      public bool CurrentAlarmTableHasChanged {
         get {
            bool changed = m_CurrentAlarmDataHasChanged;
            m_CurrentAlarmDataHasChanged = false;
            return changed;
         }
      }

      /// <summary>
      /// Reflects the last reported condition, so it can be true while the table entry is still in
      /// suppression with state false.
      /// </summary>
      public bool IsActive(eAlarmIndex index) {
         return m_AlarmStateList[(int)index];
      }

      //useful if you need to retrieve extra info from the alarms like index, message, etc...
      public CAlarmData.Item getAlarmData(eAlarmIndex index) {
         return m_AlarmData.getAlarmData(index);
      }

      /// <summary>
      /// Scans the definitions for a matching device code, e.g. 62 gives DMS_DOOR_OPEN.
      /// </summary>
      public eAlarmIndex getAlarmIndex(int error_code) {
         return m_AlarmData.getAlarmIndex(error_code);         
      }

      public void setSupplementaryMessage(eAlarmIndex index, string message) {
         (m_AlarmData.alarmList[(int)(index)] as  CAlarmData.Item).supplementary_message = message;
      }

      /// <summary>
      /// E.g. secs 5 stores "...(5)", replacing any earlier supplementary message for that alarm.
      /// </summary>
      public void setSupplementaryMessageSecsRemaining(eAlarmIndex index, int secs) {
         (m_AlarmData.alarmList[(int)(index)] as  CAlarmData.Item).supplementary_message = "...(" + secs.ToString() + ")";
      }        

      
         
      //these checks give the user more control over alarm conditions
      public bool CheckBoolAlarm(bool alarm_condition, eAlarmIndex alarm_code, int time){
         
         // Stored before adding or removing, so IsActive and DmsIsAlarming follow the raw
         // condition on every call.
         m_AlarmStateList[(int)alarm_code] = alarm_condition;             
         if (alarm_condition) {
            AddAlarm(alarm_code, time);
            return true;
         }
         else {
            RemoveAlarm(alarm_code, time);
            return false;
         }
      }

      public bool CheckBoolAlarm(bool alarm_condition, eAlarmIndex alarm_code, float violation, int time){
         
         m_AlarmStateList[(int)alarm_code] = alarm_condition;             
         if (alarm_condition) {
            AddAlarm(alarm_code, violation, time);
            return true;
         }
         else {
            RemoveAlarm(alarm_code, time);
            return false;
         }
      }

      /// <summary>
      /// Per-source variant: each source gets its own table entry, and the shared index flag stays
      /// on while any source still alarms.
      /// </summary>
      public bool CheckBoolAlarm(bool alarm_condition, eAlarmIndex alarm_code, int source_idx, string source_name, int time){
                  
         m_AlarmStateList[(int)alarm_code] = alarm_condition;   
         if (alarm_condition) {
            AddAlarm(alarm_code, source_idx, source_name,1.0f, time);
            return true;
         }
         else {
            RemoveAlarm(alarm_code, source_idx, time);
            // RemoveAlarm has already dropped this source's entry, so any remaining entry with the
            // same index belongs to another source and switches the flag back on.
            foreach (CAlarm a in m_AlarmTable.Values)
               if (a.index == alarm_code) m_AlarmStateList[(int)alarm_code] = true; // another source still alarming
            return false;
         }
      }

      public bool CheckBoolAlarm(bool alarm_condition, eAlarmIndex alarm_code, int source_idx, string source_name, float violation, int time){

         m_AlarmStateList[(int)alarm_code] = alarm_condition;             
         if (alarm_condition) {
            AddAlarm(alarm_code, source_idx, source_name, violation, time);
            return true;
         }
         else {
            RemoveAlarm(alarm_code, source_idx, time);
            foreach (CAlarm a in m_AlarmTable.Values)
               if (a.index == alarm_code) m_AlarmStateList[(int)alarm_code] = true; // another source still alarming
            return false;
         }
      }

      //add same alarm from different instruments
      void AddAlarm(eAlarmIndex code, int source_idx, string source_name, float violation, int time) {
         // A new CAlarm goes into both the table and the FIFO. A repeat report only counts down
         // suppression. The violation value is not stored.
         int hk = getHashCode((int)code, source_idx);         
         CAlarm a = m_AlarmTable[hk] as CAlarm;         

         /// if it doesn't exist, create a new alarm and add it :
         if (a == null) {       

            // The definition is looked up by enum position, not by device code.
            CAlarmData.Item alarm_info =  m_AlarmData.getAlarmData(code);
            a = new CAlarm(code); 

            a.hash_key = hk;
            a.start_time = time;       
            a.definition = alarm_info;
            // The countdown starts from the definition's suppression count and is decremented by
            // each later report in the else branch.
            a.suppressionCnt = alarm_info.suppressionSecs;
            a.state = false;
            m_AlarmTable.Add(hk,a);            
            m_AlarmFifo.Enqueue(a);
            m_CurrentAlarmDataHasChanged = true;
         }
         else {
            // Once the state is on, further reports change nothing, so the change flag is not
            // raised again.
            if (a.state==false) {
               a.suppressionCnt--;
               // Worked count: with suppression 10 the alarm is created on the first report and
               // turns on at the eleventh. With 0 it turns on at the second report, because the
               // first report never sets state true.
               if (a.suppressionCnt<=0) {
                  a.state = true;
                  m_CurrentAlarmDataHasChanged = true;
               }
            }
         }
      }

      /// <summary>
      /// Same as the per-source version with source fixed at 0; violation is accepted but not used.
      /// </summary>
      void AddAlarm(eAlarmIndex code, float violation, int time) {
         int hk = getHashCode((int)code, 0);
         CAlarm a = m_AlarmTable[hk] as CAlarm;

         /// if it doesn't exist, create a new alarm and add it :
         if (a == null) {  
            CAlarmData.Item alarm_info =  m_AlarmData.getAlarmData(code);
            a = new CAlarm(code);            
            a.hash_key = hk;
            a.start_time = time;
            a.suppressionCnt = alarm_info.suppressionSecs;
            a.state = false;
            a.definition = alarm_info;
            m_AlarmTable.Add(hk,a);            
            m_AlarmFifo.Enqueue(a);
            m_CurrentAlarmDataHasChanged = true;
         }
         else {
            if (a.state==false) {
               a.suppressionCnt--;
               if (a.suppressionCnt<=0) {
                  a.state = true;
                  m_CurrentAlarmDataHasChanged = true;
               }
            }
         }
      }
     
      /// <summary>
      /// Source-less form used by the plain CheckBoolAlarm; the key uses source 0, so it shares
      /// table entries with per-source calls that pass source 0.
      /// </summary>
      void AddAlarm(eAlarmIndex code, int time) {
         int hk = getHashCode((int)code, 0);
         CAlarm a = m_AlarmTable[hk] as CAlarm;

         /// if it doesn't exist, create a new alarm and add it :
         if (a == null) {  
            CAlarmData.Item alarm_info =  m_AlarmData.getAlarmData(code);
            a = new CAlarm(code);            
            a.hash_key = hk;
            a.start_time = time;
            a.suppressionCnt = alarm_info.suppressionSecs;
            a.state = false;
            a.definition = alarm_info;
            m_AlarmTable.Add(hk,a);            
            m_AlarmFifo.Enqueue(a);
            m_CurrentAlarmDataHasChanged = true;
         }
         else {
            if (a.state==false) {
               a.suppressionCnt--;
               if (a.suppressionCnt<=0) {
                  a.state = true;
                  m_CurrentAlarmDataHasChanged = true;
               }
            }
         }
      }
     
      /// <summary>
      /// Checks only the source-0 key, so an alarm raised solely for another source reports false
      /// here.
      /// </summary>
      public bool AlarmExists(eAlarmIndex code ) {
         int hk = getHashCode((int)code, 0);
         object o = m_AlarmTable[hk];
         if (o == null) return false;
         return true;
      }

      /// <summary>
      /// Does nothing if the key is absent, so repeated clear reports are harmless. Otherwise the
      /// alarm is closed, moved to history and removed from the table.
      /// </summary>
      void RemoveAlarm(eAlarmIndex code, int source_idx, int time) {
         int hk = getHashCode((int)code, source_idx);
         object o = m_AlarmTable[hk];
         if (o == null) return ;
         CAlarm a = o as CAlarm;
         a.state = false;
         a.end_time = time;
         // The same object leaves the table and enters history, so its definition and start_time
         // travel with it.
         m_HistoryList.Add(a);
         m_AlarmTable.Remove(hk);
         m_CurrentAlarmDataHasChanged = true;
         m_HistoryAlarmDataHasChanged = true;
      }

      void RemoveAlarm(eAlarmIndex code, int time) {
         int hk = getHashCode((int)code, 0);
         object o = m_AlarmTable[hk];
         if (o == null) return ;
         CAlarm a = o as CAlarm;
         a.state = false;
         a.end_time = time;
         m_HistoryList.Add(a);
         m_AlarmTable.Remove(hk);         
         m_HistoryAlarmDataHasChanged = true;
         m_CurrentAlarmDataHasChanged = true;
      }
        
      /// <summary>
      /// Uses the state flags, not the table, so it follows raw conditions and ignores suppression.
      /// </summary>
      public bool DmsIsAlarming() {
         bool is_alarming = false;
         // Covers indices 0 to 31, the DMS alarms; SCS and system entries from SEARCHING_FOR_SCS
         // onward are left out.
         for(int i=0; i<(int)eAlarmIndex.SEARCHING_FOR_SCS; i++) {
            /// see if any alarm is an instrument alarm (non system alarm)
            if (m_AlarmStateList[i]) 
               is_alarming = true;
         }
         return is_alarming;
      }

      /// <summary>
      /// Merges the active alarms, sorted by start time, with the history list. At each step it
      /// emits whichever head starts earlier, ties going to the active alarm, and advances that
      /// list until both are used up.
      /// </summary>
      public string getAlarmReport() {
         StringBuilder sb = new StringBuilder();
         // Any exception is swallowed by the empty catch, and the text built so far is returned.
         try {                               
            int current_idx=0;
            int history_idx = 0;            
            CAlarm current_alarm = null;
            CAlarm history_alarm = null;            
            CAlarm res = null;
            // Works on a sorted snapshot, so the hashtable's own order does not affect the report.
            ArrayList alarm_list = ConvertHashTableToSortedArrayList(m_AlarmTable);            
            while(true) {               
               current_alarm = GetAlarmAtIdx(current_idx, alarm_list);
               history_alarm = GetAlarmAtIdx(history_idx,m_HistoryList);
               if (current_alarm == null && history_alarm == null) {                  
                  break;
               }
               if (current_alarm == null) {                  
                  res = history_alarm;
               }
               else {
                  if (history_alarm == null) {                     
                     res = current_alarm;
                  }
                  else {                     
                     if (current_alarm.start_time <= history_alarm.start_time) {                        
                        res = current_alarm;
                     }
                     else {                        
                        res = history_alarm;
                     }
                  }
               }
               if (res == null)
                  continue;
            
               // One tab-separated line per alarm: start time, literal labels, end time (-1 while
               // still active), enum name and message text.
               sb.Append(res.start_time); sb.Append('\t');
               sb.Append("Alarm"); sb.Append('\t');
               sb.Append("EndTime"); sb.Append('\t'); sb.Append(res.end_time);sb.Append('\t');
               sb.Append("Code");sb.Append('\t');sb.Append(res.index);sb.Append('\t');
               sb.Append("Text");sb.Append('\t');sb.Append(res.definition.message);sb.AppendLine();               
               // Reference comparison tells which list supplied res, so exactly one index moves
               // and the loop ends.
               if (res == current_alarm) {                  
                  current_idx ++;
               }
               else {
                  if (res == history_alarm) {                     
                     history_idx ++;                     
                  }
               }
            }
         }
         catch{}
         return sb.ToString();         
      }

      /// <summary>
      /// Returns null past either end, which getAlarmReport treats as that list being used up.
      /// </summary>
      private CAlarm GetAlarmAtIdx(int idx, ArrayList list) {    
         if (idx < 0 || idx >= list.Count)
            return null;    
         return (CAlarm)list[idx]; 
      }      

      /// <summary>
      /// Copies the table values into a list and sorts it by start_time ascending.
      /// </summary>
      private ArrayList ConvertHashTableToSortedArrayList(Hashtable ht) {
         ArrayList res = new ArrayList();  
         foreach(int key in m_AlarmTable.Keys) {                          
            CAlarm a= (CAlarm)this.AlarmTable[key];               
            if (a == null)
               break;                  
            res.Add(a);
         }
         res.Sort(new AlarmComparer());  
         return res;              
      }

      /// <summary>
      /// Public parameterless constructors on this class and on Item let serializers such as
      /// XmlSerializer create instances.
      /// </summary>
      [Serializable]
      public class CAlarmData {         
         public System.Collections.Generic.List<Item> alarmList = new System.Collections.Generic.List<Item>();

         public CAlarmData () {
         }
         
         /// <summary>
         /// Counts positions until an item's code matches; if nothing matches it returns the list
         /// count, 54, which equals NUM_ALARMS.
         /// </summary>
         public eAlarmIndex getAlarmIndex(int error_number){ 
            eAlarmIndex idx = eAlarmIndex.DMS_SQW_SETPT_FAIL;
            foreach(Item x in alarmList) {               
               if (x.alarmCode == error_number)
                  break;
               idx++;
            }
            return idx;
         }

         /// <summary>
         /// Returns null for an index outside the list, including NUM_ALARMS, and callers such as
         /// AddAlarm read alarm_info without a null check.
         /// </summary>
         public Item getAlarmData(eAlarmIndex index) {
            Item res = null;
            int i = (int)index;
            if (i >= 0&& i < alarmList.Count)
               res = alarmList[i];
            return res;   
         }              

         /// <summary>
         /// One alarm definition; supplementary_message starts null and is only set through the
         /// setSupplementaryMessage methods.
         /// </summary>
         public class Item {
            public int alarmCode ;
            public bool criticalError;
            public string message;
            public string supplementary_message;
            public int suppressionSecs;
            public bool helpAvailable;

            public Item(){}

            public Item(int c, bool crit, string text, int secs, bool help) {
               alarmCode = c;
               criticalError = crit;
               message = text;
               suppressionSecs = secs;
               helpAvailable = help;
            }
         }
         
      }

      /// <summary>
      /// One raised alarm instance; state false means it is still inside its suppression count or
      /// has been cleared.
      /// </summary>
      public class CAlarm{
         public CAlarm(eAlarmIndex i ) {
            index = i;
            source_id = 0;
            hash_key = 0;
            state = false;
            suppressionCnt = 0;
            start_time = 0;
            // -1 marks an alarm not yet removed; RemoveAlarm overwrites it with the removal time.
            end_time = -1;
         }
         public eAlarmIndex index;
         public int source_id;
         public int hash_key;
         public  CAlarmData.Item definition;

         public bool state;
         public int start_time;
         public int end_time;
         public int suppressionCnt;
      }

      /// <summary>
      /// Orders CAlarm objects by start_time only, so alarms with equal start times compare as
      /// equal.
      /// </summary>
      class AlarmComparer : IComparer {
                 
         public AlarmComparer(){}                  

         /// <summary>
         /// Returns -1, 0 or 1 by start_time; if either argument is not a CAlarm the cast throws,
         /// the catch swallows it and 0 is returned.
         /// </summary>
         public Int32 Compare(Object x, Object y) {
            int res = 0;
            try {
               CAlarm a1 = (CAlarm)x;
               CAlarm a2 = (CAlarm)y;
               if (a1.start_time < a2.start_time) 
                  return res = -1;               
               else {
                  if (a1.start_time > a2.start_time)
                     return res = 1;                  
                  
                  return res = 0;
               }
            }
            catch {            
            }
            return res;               
         }              
      }

         

   }
}
