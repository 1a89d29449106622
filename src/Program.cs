/*
 * Starts the WinForms app as a single instance through the Visual Basic application framework,
 * with Form1 as the main form. A first command-line argument, whether given at startup or by a
 * later launch, is passed to Form1.viewNoiseResults.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace DmsDiagnostic
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SingleInstanceController controller = new SingleInstanceController();
            controller.Run(args);
        }
        public class SingleInstanceController : WindowsFormsApplicationBase
        {
            internal SingleInstanceController()
            {
                IsSingleInstance = true;
                Startup += this_StartupInstance;
                // With IsSingleInstance set, a later launch opens no new window; its command line
                // is raised here, in the instance that is already running.
                StartupNextInstance += this_StartupNextInstance;
            }

            void this_StartupInstance(object sender, StartupEventArgs e)
            {
                MainForm = new Form1();
                if (e.CommandLine.Count > 0)
                {
                    ((Form1)MainForm).viewNoiseResults(e.CommandLine[0]);
                }
            }
            void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
            {
                if (e.CommandLine.Count > 0)
                {
                    ((Form1)MainForm).viewNoiseResults(e.CommandLine[0]);
                }
            }
        }
    }
}
