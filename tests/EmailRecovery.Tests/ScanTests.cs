using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using PrinoVex.Recovery.Email;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// File > Save Scan and Open Scan.
    /// </summary>
    public class ScanTests
    {
        [Fact]
        public void A_saved_scan_opens_again_without_a_new_scan()
        {
            // A unique file name keeps runs from reading each other's scans.
            string sor = Path.Combine(Path.GetTempPath(), "scan-test-" + Guid.NewGuid().ToString("N") + ".sor");
            // Only DialogForm windows are typed into: the title picks the Save or Open button.
            // Every other dialog is answered OK.
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = new FrmMain();
                form.Show();
                // With no scan yet, Save Scan only shows a message.
                FrmMainTests.field<ToolStripMenuItem>(form, "saveScanToolStripMenuItem").PerformClick();
                form.Dispose();

                form = FrmMainTests.openSample("sample-unicode.pst");
                FrmMainTests.field<ToolStripMenuItem>(form, "saveScanToolStripMenuItem").PerformClick();
                form.Dispose();
                // A newly started program holds no scan data until Open Scan brings it back.
                FrmMainTests.field<PSTReaderManager>(form, "pstReaderGenericObj").Close();
                FrmMainTests.setField(form, "pstReaderGenericObj", null);

                form = new FrmMain();
                form.Show();
                FrmMainTests.field<ToolStripMenuItem>(form, "openScanToolStripMenuItem").PerformClick();
                // Lets pending window messages run before the tree is read.
                Application.DoEvents();
                TreeView tree = FrmMainTests.field<TreeView>(form, "folderTree");
                // Eight nodes under the first node, the same count as the subfolders of Top of
                // Personal Folders in ReaderTests.
                Assert.Equal(8, tree.Nodes[0].Nodes.Count);
                tree.SelectedNode = FrmMainTests.node(form, "Projects");
                Application.DoEvents();
                MSGPreview preview = (MSGPreview)FrmMainTests.field<Panel>(form, "MsgPrevPanel").Controls[0];
                Assert.Equal("Subject: Project kickoff", preview.lblSubject.Text);

                // A scan saved by another version of the program is refused.
                using (FileStream stream = new FileStream(sor, FileMode.Create))
                    new BinaryFormatter().Serialize(stream, 2);
                // The file at the same path now holds only that serialized value.
                FrmMainTests.field<ToolStripMenuItem>(form, "openScanToolStripMenuItem").PerformClick();
                form.Dispose();
            }, DialogResult.OK, dialog => dialog.GetType().Name == "DialogForm"
                ? TestSupport.TypeAndPress(dialog, sor, dialog.Text == "Save Scan" ? "Save" : "Open") : false);
            Assert.Contains(dialogs, d => d.Contains("Pls Scan PST file first to save scan."));
            Assert.Contains(dialogs, d => d.Contains("Data saved is not of different version, Pls scan again."));
        }
    }
}
