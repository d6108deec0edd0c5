/*
 * Clicks Help menu items on a fresh FrmMain through clickHelpItems. That helper returns the
 * collected dialog texts followed by the window title and whether Activate is still enabled, so
 * the tests read those last two entries from the end of the list. One test fills the activation
 * dialog through p_Fill with a key the server refuses. The other redirects help, website and
 * support launches to a script and a log through environment variables and PATH, and then reads
 * the log to see what was started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// The Help menu, as a user starts its items.
    /// </summary>
    public class HelpMenuTests
    {
        /// <summary>
        /// Clicks the items in a new main window; returns what the dialogs said, then the window's
        /// title and whether Activate is still enabled.
        /// </summary>
        private static List<string> clickHelpItems(string[] p_arrItems, Func<Form, bool> p_Fill = null)
        {
            // These values are captured inside the UI callback because the form is disposed there
            // before RunUI returns.
            string title = null;
            bool activateEnabled = false;
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = new FrmMain();
                form.Show();
                foreach (string menuItem in p_arrItems)
                    FrmMainTests.field<ToolStripMenuItem>(form, menuItem).PerformClick();
                title = form.Text;
                activateEnabled = FrmMainTests.field<ToolStripMenuItem>(form, "activateToolStripMenuItem").Enabled;
                form.Dispose();
            }, DialogResult.OK, p_Fill);
            // The title and the Activate state are appended after all dialog texts, so they are
            // always the last two entries.
            dialogs.Add(title);
            dialogs.Add(activateEnabled.ToString());
            return dialogs;
        }

        [Fact]
        public void About_activate_and_check_prerequisite_show_their_windows()
        {
            List<string> dialogs = clickHelpItems(new[] { "aboutUsToolStripMenuItem", "checkPrerequisiteToolStripMenuItem", "activateToolStripMenuItem" },
                dialog => dialog.Text.EndsWith("- Activate") && TestSupport.TypeAndPress(dialog, "ABCD-EFGH-1234", "Activate"));
            Assert.Contains(dialogs, d => d.Contains("PrinoVex Outlook Recovery") && d.Contains("3.0.0.0") && d.Contains("www.outlook-pst-viewer.example"));
            Assert.Contains(dialogs, d => d.Contains("Present:") && d.Contains("Redemption library") && d.Contains("All prerequisites are met."));
            Assert.Contains(dialogs, d => d.Contains("Activation failed: The licence server refused the key."));
            // After the refused activation the title still names the demo version, and Activate
            // stays enabled.
            Assert.Equal(new[] { "PrinoVex Outlook Recovery 1.2 - Demo Version", "True" }, dialogs.GetRange(dialogs.Count - 2, 2));
        }

        [Fact]
        public void Help_contents_website_and_support_reach_their_viewers()
        {
            string dir = Path.Combine(Path.GetTempPath(), "help-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "started.log");
            string viewer = Path.Combine(dir, "viewer.sh");
            // The script appends "viewer" and its arguments to the log, one line per start.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"viewer $*\" >> \"" + log + "\"\n");
            File.SetAttributes(viewer, FileAttributes.Normal);
            // chmod makes the script executable, so this test needs a Unix host that has sh and
            // chmod.
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            string stubs = Path.Combine(TestSupport.RepoRoot(), "stubs", "bin");
            Environment.SetEnvironmentVariable("IEXPLORE_LOG", log);
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
            // stubs/bin goes first on PATH so that commands found there are launched ahead of any
            // others with the same name. IEXPLORE_LOG points at the same log.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            clickHelpItems(new[] { "helpContentsToolStripMenuItem", "visitWebsiteToolStripMenuItem", "contactToolStripMenuItem" });
            // Programs start asynchronously, so the test waits up to 100 × 50 ms = 5 seconds for
            // three log lines, one per clicked item.
            for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < 3); i++)
                Thread.Sleep(50);
            string started = File.ReadAllText(log);
            // The help file's name is passed to the viewer script as its argument.
            Assert.Contains("viewer Help.chm", started);
            Assert.Contains("http://www.pst-recovery-home.example/", started);
            Assert.Contains("http://messenger.providesupport.com/messenger/SUPPORT_ACCOUNT_ID.html", started);
        }
    }
}
