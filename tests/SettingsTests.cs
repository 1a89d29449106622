/*
 * Tests the Settings dialog. Answer fills the address, verbose level and logging entries, presses
 * the named button and returns the dialog result, and the tests then read the saved state from
 * StateRetriever.SettingsPath.
 */
using System.Windows.Forms;
using Xunit;

namespace DmsDiagnostic.Tests
{
    public class SettingsTests
    {
        static DialogResult Answer(Settings settings, string ip_address, int verbose, bool logging, string button)
        {
            // The handler is registered before ShowDialog, which does not return until the pressed
            // button closes the dialog.
            FormsHelper.WhenShown<Settings>(form =>
            {
                form.Controls["txtIpAddress"].Text = ip_address;
                ((NumericUpDown)form.Controls["nudVerbose"]).Value = verbose;
                ((CheckBox)form.Controls["chkLogging"]).Checked = logging;
                ((Button)form.Controls[button]).PerformClick();
            });
            return settings.ShowDialog();
        }

        [Fact]
        public void Ok_SavesTheEntriesToSettingsXml_AndReportsTheChangedAddress()
        {
            // showStatusPanel is not an entry on the dialog, yet it must survive the save, as
            // checked below.
            FormsHelper.NewFolder(new DmsDiagnosticState { showStatusPanel = true });
            Settings settings = new Settings();

            Assert.Equal(DialogResult.OK, Answer(settings, "192.0.2.10", 3, true, "btnOK"));

            Assert.Equal(3, settings.VerboseLevel);
            Assert.True(settings.DebugComms);
            Assert.True(settings.EthernetSettingsHaveChanged);
            DmsDiagnosticState saved = (DmsDiagnosticState)StateRetriever.GetState(StateRetriever.SettingsPath, typeof(DmsDiagnosticState));
            Assert.Equal("192.0.2.10", saved.ipAddress);
            // The port was not entered, so the saved value shows what OK keeps for it.
            Assert.Equal(7000, saved.ipPort);
            Assert.Equal(3, saved.Verbose);
            Assert.True(saved.debugComms);
            Assert.True(saved.showStatusPanel);
        }

        [Fact]
        public void Cancel_SavesNothing()
        {
            FormsHelper.NewFolder();
            Settings settings = new Settings();

            Assert.Equal(DialogResult.Cancel, Answer(settings, "192.0.2.10", 3, true, "btnCancel"));

            DmsDiagnosticState saved = (DmsDiagnosticState)StateRetriever.GetState(StateRetriever.SettingsPath, typeof(DmsDiagnosticState));
            // The file still holds the starting address and verbose level, not the entries typed
            // before Cancel.
            Assert.Equal("127.0.0.1", saved.ipAddress);
            Assert.Equal(1, saved.Verbose);
        }
    }
}
