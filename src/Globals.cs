/*
 * Holds process-wide shared state and helpers for a diagnostic tool. postMessage formats text with
 * a time stamp and adds it to a capped queue under messageLock, so any code reading MessageQueue
 * should take the same lock. A single popup parameter object sits beside a mutex, and exceptions
 * can be written to a debug file next to the executable. Cvtr adds unit conversions and parsers
 * that return zero when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace DmsDiagnostic
{
    /// <summary>
    /// Plain data with no checks of its own; the shared instance is Globals.PopupParams, next to
    /// PopupMutex.
    /// </summary>
    public class CPopupParams
    {
        public bool PopupOkClicked;
        public bool PopupShow;
        public string PopupMessageText;
        public string PopupButton1Text;
        public string PopupButton2Text;
        public Image PopupPicture;
        public string NumericText1;
        public int NumericValue1;
        public string NumericText2;
        public int NumericValue2;
    }

    public class Globals
    {
        public static int Verbose = 1;

        public static Mutex PopupMutex = new Mutex();
        public static CPopupParams PopupParams = new CPopupParams();

        public static float SampleFlow = 0.0f;
        public static float FirstDilFlow = 0.0f;
        public static float FirstDilSetpoint = 0.0f;

        public static long ElapsedMilliseconds = 0;
        public static int NumDmeRowsPerSecond = 10;
        /// <summary>
        /// Set once at type load, in field order, from NumDmeRowsPerSecond: 10 gives 600 per minute
        /// and 36000 per hour. Changing NumDmeRowsPerSecond later does not update these two fields.
        /// </summary>
        public static int NumDmeRowsPerMinute = NumDmeRowsPerSecond * 60;
        public static int NumDmeRowsPerHour = NumDmeRowsPerMinute * 60;

        public static Queue<string> MessageQueue = new Queue<string>();
        public static object messageLock = new object();
        /// <summary>
        /// Starts at type load and is reset by any postMessage call with start_of_test set; later
        /// messages show seconds elapsed since then.
        /// </summary>
        private static DateTime m_StartTestTime = DateTime.Now;



        public static string CommsState;
        public static string CommeError;
        
        /// <summary>
        /// Messages are dropped once more than 50 are queued, so the queue tops out at 51. A
        /// start-of-test message is prefixed with the wall-clock time (HH:mm:ss). Any other message
        /// is prefixed with the seconds since that start, to one decimal place: a message 12.34 s
        /// later reads "12.3 - text". AppendLine puts a newline after each entry.
        /// </summary>
        public static void postMessage(string message, int verbose_level = 1, bool start_of_test = false)
        {
            if (MessageQueue.Count > 50) return;

            // With the default Verbose of 1, level-1 messages pass and level-2 messages are
            // dropped.
            if (verbose_level <= Verbose)
            {
                if (message == null) return;

                StringBuilder sb = new StringBuilder();

                if (start_of_test)
                {
                    m_StartTestTime = DateTime.Now;
                    sb.Append(m_StartTestTime.ToString("HH:mm:ss"));
                }
                else
                {
                    TimeSpan span = DateTime.Now - m_StartTestTime;
                    sb.Append(span.TotalSeconds.ToString("F1"));
                }
                sb.Append(" - ");
                sb.AppendLine(message);
                lock (messageLock) MessageQueue.Enqueue(sb.ToString());
            }
        }

        /// <summary>
        /// Builds a readable polynomial and leaves out zero terms. Inputs (0.5, -2, 0, "x", "y")
        /// give "y = 0.500 * x² -2.000 * x". No " + " is added before a negative term, because the
        /// number's own minus sign takes its place. If all three terms are zero, the result is just
        /// "y = ". The F3 formatting follows the current culture.
        /// </summary>
        public static string getEquation(float quadratic_term, float linear_term, float offset_term, string independent_variable_name, string dependent_variable_name)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dependent_variable_name);
            sb.Append(" = ");
            Boolean already_done_first_term = false;

            if (quadratic_term != 0)
            {
                sb.Append(quadratic_term.ToString("F3"));
                sb.Append(" * ");
                sb.Append(independent_variable_name);
                sb.Append("\u00B2 ");
                already_done_first_term = true;
            }
            if (linear_term != 0)
            {
                if (already_done_first_term && linear_term > 0)
                {
                    sb.Append(" + ");
                }
                sb.Append(linear_term.ToString("F3"));
                sb.Append(" * ");
                sb.Append(independent_variable_name);
                already_done_first_term = true;
            }
            if (offset_term != 0)
            {
                if (already_done_first_term && offset_term > 0)
                {
                    sb.Append(" + ");
                }
                sb.Append(offset_term.ToString("F3"));
                already_done_first_term = true;
            }
            return sb.ToString();
        }

        // debug variables
        private static string m_DirectoryPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        /// <summary>
        /// Built once per process, so every DebugWriter call in a run appends to the same file.
        /// </summary>
        private static string m_DebugFile = m_DirectoryPath + "\\Debug " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".txt";
        public static Boolean m_Debug = true;


        // use when setting background and foreground colours for drop lists and not sure whether will be becoming active or pending
        public static Color ClickableColor = Color.FromKnownColor(KnownColor.InactiveCaption);
        public static Color PendingColor = Color.Red;
        public static Color CurrentStateColor = Color.Blue;


        public static Boolean BackgroundWorkerThreadActive = false;

        /// <summary>
        /// Does nothing unless m_Debug is set. The lock is taken on the exception object itself, so
        /// it only keeps apart writers of the same exception instance. Any failure while building
        /// or writing the text is swallowed.
        /// </summary>
        public static void DebugWriter(Exception ex)
        {
            if (m_Debug == true)
            {
                try
                {
                    lock (ex)
                    {
                        String crashMessage = GetFullExceptionMessage(ex);
                        StreamWriter Writer = new StreamWriter(m_DebugFile, true);
                        Writer.WriteLine(crashMessage);
                        Writer.Close();
                    }
                }
                catch { }
            }

        }

        /// <summary>
        /// Only the first stack frame gets method, line and column details; line and column read 0
        /// when no symbol information is available. Data entries are written without line breaks
        /// between them. For the inner-exception chain, only each message is listed, from the
        /// outermost to the innermost.
        /// </summary>
        public static string GetFullExceptionMessage(Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Stack trace: " + ex.StackTrace);
            builder.AppendLine("Source: " + ex.Source);
            builder.AppendLine("Message: " + ex.Message);
            builder.AppendLine("Target site: " + ex.TargetSite.ToString());
            StackTrace st = new StackTrace(ex, true);
            if (st.FrameCount > 0)
            {
                builder.AppendLine("MethodName:" + st.GetFrame(0).GetMethod().Name);
                builder.AppendLine("Line: " + st.GetFrame(0).GetFileLineNumber());
                builder.AppendLine("Column: " + st.GetFrame(0).GetFileColumnNumber());
            }
            if (ex.Data != null)
                foreach (System.Collections.DictionaryEntry de in ex.Data)
                { builder.Append("Key: " + de.Key.ToString()); builder.Append("Value: " + de.Value); }

            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                builder.AppendLine("InnerException message: " + inner.Message);
            }
            return builder.ToString();
        }
    }

    public class Cvtr
    {
        public static int HoursToSecs(float hours)
        {
            // The cast truncates toward zero: 1.5 h gives 5400, and 0.0003 h gives 1.08, which
            // becomes 1.
            return (int) (hours * (60 * 60));
        }

        public static float SecsToHours(float secs)
        {
            return secs * (float) (1 / 3600.0);
        }

        public static double SecsToHours(double secs)
        {
            return secs * (1 / 3600.0);
        }

        public static float SecsToMins(float secs)
        {
            return secs * (float)(1 / 60.0);
        }

        public static float MinsToSecs(float mins)
        {
            return mins * 60;
        }

        public static float LpmToKgps(float lpm)
        {
            // 60 L/min gives 0.001292 kg/s.
            return lpm * (float)(1.292 / 60000);
        }

        public static float LpmToKgphr(float lpm)
        {
            // 0.07752 equals 1.292 / 60000 × 3600, so this matches LpmToKgps × 3600.
            return lpm * 0.07752f;
        }

        public static float KgphrToKgps(float kgphr)
        {
            return kgphr * (1 / 3600.0f);
        }

        public static float LphrToKgphr(float lphr, float density_kgpm3)
        {
            // 100 L/h at 850 kg/m³ gives 85 kg/h.
            return (lphr * density_kgpm3) / 1000;
        }

        public static float MlpsToLphr(float mlps)
        {
            // 1 mL/s is 3.6 L/h.
            return mlps * 3.6f;
        }

        public static float PaToMbar(float pa)
        {
            return pa / 100.0f;
        }

        public static float MbarToPa(float mbar)
        {
            return (mbar * 100.0f);
        }

        public static float BarToPa(float bar)
        {
            return (bar * 100000.0f);
        }

        public static float MbarToBar(float mbar)
        {
            return (mbar * 0.001f);
        }

        public static float BarToMBar(float bar)
        {
            return (bar * 1000.0f);
        }

        public static float CToK(float deg_c)
        {
            // Uses 273 rather than 273.15, so CToK and KToC are exact inverses of each other.
            return deg_c + 273.0f;
        }

        public static float KToC(float kelvin)
        {
            return kelvin - 273.0f;
        }

        public static float PwmToPercent(float pwm)
        {
            // 2950 is full scale: 1475 gives 50%. Values are not clamped, so anything above 2950
            // gives more than 100%.
            float max_pwm_value = 2950.0f;
            return 100.0f * (pwm / max_pwm_value);
        }

        public static float PercentToPwm(float percent)
        {
            float max_pwm_value = 2950.0f;
            return (percent * max_pwm_value) / 100.0f;
        }

        public static int FloatToInt(float number)
        {
            // Adds 0.5, then truncates: 2.5 gives 3 and 2.4 gives 2. Truncation is toward zero, so
            // -2.6 gives -2.
            return (int) (number + 0.5f);
        }
        
        public static int FloatToInt(double number)
        {
            return (int)(number + 0.5);
        }

        /// <summary>
        /// Parsing follows the current culture. Any failure, such as null, empty or bad format,
        /// returns 0, which looks the same as a real "0".
        /// </summary>
        public static float ParseFloat(string str_number)
        {
            float flt_number = 0.0f;
            try
            {
                flt_number = float.Parse(str_number);
            }
            catch
            {
                flt_number = 0.0f;
            }
            return flt_number;
        }

        /// <summary>
        /// Null, bad format or values outside the int range all give 0.
        /// </summary>
        public static int ParseInt(string str_number)
        {
            int i_number = 0;
            try
            {
                i_number = int.Parse(str_number);
            }
            catch
            {
                i_number = 0;
            }
            return i_number;
        }
    }
}
