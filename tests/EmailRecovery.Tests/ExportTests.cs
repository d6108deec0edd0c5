/*
 * Drives FrmMain's export paths (PST export, EML recovery and MSG recovery) by opening a sample
 * through FrmMainTests.openSample and then starting the form's private background workers
 * directly, skipping the menus and file dialogs that lead to them. runExport sets up the state
 * those export methods set before a worker starts, then pumps messages until the worker clears the
 * work flag. Output locations go into the fields the dialogs would fill, each test using a fresh
 * directory from newTempDir. The PST export is checked against the tab-separated listing the
 * Redemption store writes, EML output with MimeKit and MSG output with MsgReader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// The exports, which stand behind the licence check: the menus refuse the free version, so
    /// the tests start at the export steps behind it.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Runs an export worker as the export methods start it after their file dialogs, and
        /// waits for it to complete.
        /// </summary>
        private static void runExport(FrmMain p_Form, string p_strWorker)
        {
            // Both fields are set before the worker starts. The flag in particular must already be
            // true when RunWorkerAsync runs, or the wait below could see it false and return at
            // once.
            FrmMainTests.setField(p_Form, "m_strDisplayMsg", "");
            FrmMainTests.setField(p_Form, "m_bWorkInProgressFlag", true);
            BackgroundWorker worker = FrmMainTests.field<BackgroundWorker>(p_Form, p_strWorker);
            worker.RunWorkerAsync();
            // waitWhile pumps the message loop, so the worker's completion, posted back to this UI
            // thread, can run and clear the flag. It gives up silently after 60 seconds.
            FrmMainTests.waitWhile(() => FrmMainTests.field<bool>(p_Form, "m_bWorkInProgressFlag"));
        }

        private static string newTempDir()
        {
            // A GUID-named directory keeps each test's output apart from the others. Nothing in
            // these tests deletes it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "export-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void The_free_version_is_told_to_purchase_and_an_export_of_nothing_is_refused()
        {
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = FrmMainTests.openSample("sample-unicode.pst");
                // Each of the three export menu items is clicked once, and the free version
                // answers each click with the purchase message that is counted below.
                foreach (string menuItem in new[] { "exportToolStripMenuItem", "recoverAsEMLToolStripMenuItem", "recoverAsMSGToolStripMenuItem" })
                    FrmMainTests.field<ToolStripMenuItem>(form, menuItem).PerformClick();
                // With the root node unchecked no folder is selected, so this first exportAsPST
                // call stops at the "Pls select a folder to export" message.
                FrmMainTests.field<TreeView>(form, "folderTree").Nodes[0].Checked = false;
                FrmMainTests.call(form, "exportAsPST");
                // A checked folder whose subfolders are all unchecked is exported: the file dialog opens.
                FrmMainTests.node(form, "Inbox").Checked = true;
                FrmMainTests.node(form, "Projects").Checked = false;
                FrmMainTests.call(form, "exportAsPST");
                form.Dispose();
            }, DialogResult.Cancel);
            // The purchase message appears three times, once per menu click. The select-a-folder
            // message appears once, from the first exportAsPST call. The second call gets as far
            // as the "Export File" dialog, which the Cancel passed to RunUI closes.
            Assert.Equal(3, dialogs.Count(d => d.Contains("Please purchase full version to recover pst file")));
            Assert.Single(dialogs, d => d.Contains("Pls select a folder to export"));
            Assert.Contains(dialogs, d => d.StartsWith("Export File"));
        }

        [Fact]
        public void Exports_the_checked_folders_to_a_new_store()
        {
            // The file is named .pst, but the store writes its plain-text listing there, which is
            // why the lines can be read back with File.ReadAllLines.
            string listing = Path.Combine(newTempDir(), "export.pst");
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = FrmMainTests.openSample("sample-ansi.pst");
                // Leaving Calendar unchecked keeps its appointments out of the export, which the
                // IPM.Appointment check below confirms.
                FrmMainTests.node(form, "Calendar").Checked = false;
                // This is the field the save dialog would fill before the export worker runs.
                FrmMainTests.setField(form, "m_StrExportFilePath", listing);
                runExport(form, "exportThread");
                form.Dispose();
            });
            Assert.Contains(dialogs, d => d.Contains("Export completed successfully"));
            string[] lines = File.ReadAllLines(listing);
            Assert.Equal("Redemption stand-in listing (not a PST file)", lines[0]);
            // Folder lines hold the kind, the folder path under the store root and the folder
            // class. Item lines add the message class and the subject after the folder path.
            Assert.Contains(lines, l => l.StartsWith("Folder\t") && l.EndsWith("\\Inbox\\Projects\tIPF.Note"));
            Assert.Contains(lines, l => l.StartsWith("Item\t") && l.EndsWith("\\Inbox\tIPM.Note\tQuarterly report"));
            Assert.Contains(lines, l => l.EndsWith("\\Contacts\tIPM.DistList\tProject team"));
            Assert.DoesNotContain(lines, l => l.Contains("IPM.Appointment"));
            // This counts every Item line, so it covers all exported items of sample-ansi.pst
            // except the unchecked Calendar.
            Assert.Equal(14, lines.Count(l => l.StartsWith("Item\t")));
        }

        [Fact]
        public void Recovers_the_checked_folders_as_EML_files()
        {
            string target = newTempDir();
            TestSupport.RunUI(() =>
            {
                FrmMain form = FrmMainTests.openSample("sample-unicode.pst");
                // This is the field the folder dialog would fill before the EML worker runs.
                FrmMainTests.setField(form, "m_StrExportFolderPath", target);
                runExport(form, "exportThreadAsEML");
                form.Dispose();
            });
            // The export creates exactly one directory under the target, and Single fails if there
            // are more or none. Each exported folder appears by name beneath it.
            string root = Directory.GetDirectories(target).Single();
            // The .eml count includes all subfolders. Contacts are written as .vcf files instead,
            // and three of them land in Contacts.
            Assert.Equal(13, Directory.GetFiles(root, "*.eml", SearchOption.AllDirectories).Length);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(root, "Contacts"), "*.vcf").Length);
            // Files in each folder are named "Recovered Item_" followed by a number, and the first
            // one in Inbox holds the Quarterly report message.
            MimeKit.MimeMessage mail = MimeKit.MimeMessage.Load(Path.Combine(root, "Inbox", "Recovered Item_1.eml"));
            Assert.Equal("\"Alice Archer\" <alice@example.org>", mail.From.ToString());
            Assert.Equal("\"Bob Baker\" <bob@example.org>", mail.To.ToString());
            Assert.Equal("\"Carol Clark\" <carol@example.org>", mail.Cc.ToString());
            Assert.Equal("Quarterly report", mail.Subject);
            Assert.Contains("Revenue rose 12 percent.", mail.TextBody);
            // Only MimePart attachments are counted, and exactly one must be present.
            Assert.Equal("figures.csv", mail.Attachments.OfType<MimeKit.MimePart>().Single().FileName);
        }

        [Fact]
        public void Recovers_the_checked_folders_as_MSG_files()
        {
            string target = newTempDir();
            TestSupport.RunUI(() =>
            {
                FrmMain form = FrmMainTests.openSample("sample-ansi.pst");
                FrmMainTests.setField(form, "m_StrExportFolderPath", target);
                runExport(form, "exportThreadAsMSG");
                form.Dispose();
            });
            string root = Directory.GetDirectories(target).Single();
            // Here contacts are also written as .msg files, unlike the EML path, as the Contacts
            // file read below shows.
            Assert.Equal(16, Directory.GetFiles(root, "*.msg", SearchOption.AllDirectories).Length);
            using (MsgReader.Outlook.Storage.Message mail = new MsgReader.Outlook.Storage.Message(Path.Combine(root, "Inbox", "Recovered Item_1.msg")))
            {
                Assert.Equal("Quarterly report", mail.Subject);
                Assert.Equal("alice@example.org", mail.Sender.Email);
                // To and Cc recipients come back as one Recipients list, with To first.
                Assert.Equal(new[] { "bob@example.org", "carol@example.org" }, mail.Recipients.Select(r => r.Email).ToArray());
                Assert.Contains("Revenue rose 12 percent.", mail.BodyText);
                Assert.Equal("figures.csv", ((MsgReader.Outlook.Storage.Attachment)mail.Attachments[0]).FileName);
            }
            using (MsgReader.Outlook.Storage.Message contact = new MsgReader.Outlook.Storage.Message(Path.Combine(root, "Contacts", "Recovered Item_1.msg")))
                Assert.Equal("Foster Logistics", contact.Contact.Company);
        }
    }
}
