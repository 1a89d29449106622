using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DmsDiagnostic.Tests
{
    /// <summary>
    /// Runs the test's thread as Form1's UI thread: a WinForms message loop that completes the
    /// background workers, drains Globals.MessageQueue, and answers modal windows from a timer.
    /// </summary>
    static class FormsHelper
    {
        public static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// A fresh folder with its own Settings.xml, so no test reads another's settings.
        /// </summary>
        public static string NewFolder(DmsDiagnosticState settings = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "DmsDiagnosticTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            StateRetriever.SettingsPath = Path.Combine(folder, "Settings.xml");
            StateRetriever.SaveState(StateRetriever.SettingsPath, settings ?? new DmsDiagnosticState());
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Messages.Clear();
            return folder;
        }

        /// <summary>
        /// Pumps messages until done; drains the message queue too, unless a Form1 is open to
        /// write the messages to its diagnostics log.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int timeout_secs, bool drain = true)
        {
            DateTime end = DateTime.Now.AddSeconds(timeout_secs);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                if (drain) DrainMessages();
                Thread.Sleep(50);
            }
            if (drain) DrainMessages();
            return done();
        }

        public static void DrainMessages()
        {
            while (Globals.MessageQueue.Count > 0)
            {
                lock (Globals.messageLock) Messages.Add(Globals.MessageQueue.Dequeue().Trim());
            }
        }

        public static bool Posted(string text)
        {
            return Messages.Exists(m => m.EndsWith(" - " + text));
        }

        /// <summary>
        /// The named control anywhere inside parent.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Answers Form1's popup with its first button, as the user does.
        /// </summary>
        public static void ClickButton1(CPopupMessage popup)
        {
            Find<Button>(popup, "btnButton1").PerformClick();
        }

        /// <summary>
        /// Calls step from a timer, which also runs inside modal loops, until it returns true.
        /// </summary>
        public static System.Windows.Forms.Timer Until(Func<bool> step)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                if (!step()) timer.Start();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Calls act once on the first shown form of type T.
        /// </summary>
        public static System.Windows.Forms.Timer WhenShown<T>(Action<T> act) where T : Form
        {
            return Until(() =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && form.Visible)
                    {
                        act((T)form);
                        return true;
                    }
                }
                return false;
            });
        }
    }
}
