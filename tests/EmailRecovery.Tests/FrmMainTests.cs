/*
 * Gives the tests reflection helpers (field, setField, call) that reach FrmMain's private members
 * by name. The other test classes reuse these together with waitWhile, openSample and node.
 * openSample follows the Open PST path that comes after its file dialog: it sets the file path,
 * runs the close handler, raises the work flag, calls recover, pumps messages until the scan
 * lowers the flag, and then sets m_bRecoverFlag. The tests check the menus, the folder tree, the
 * grid columns for each kind of folder, the mail preview, and closing and exiting, with dialog
 * texts collected by TestSupport.RunUI.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// The program's jobs, through FrmMain as Program.Main starts it and its menus and controls
    /// join it (private members are reached by reflection, as the designer's wiring does).
    /// </summary>
    public class FrmMainTests
    {
        internal static T field<T>(object p_Obj, string p_strName)
        {
            // Only fields declared on the object's runtime type are found. A wrong name makes
            // GetField return null, so GetValue throws NullReferenceException, and a wrong T fails
            // at the cast.
            return (T)p_Obj.GetType().GetField(p_strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).GetValue(p_Obj);
        }

        internal static void setField(object p_Obj, string p_strName, object p_Value)
        {
            p_Obj.GetType().GetField(p_strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).SetValue(p_Obj, p_Value);
        }

        internal static object call(object p_Obj, string p_strName, params object[] p_Args)
        {
            // Only instance methods are searched. An overloaded name throws
            // AmbiguousMatchException, and any exception thrown by the method arrives wrapped in
            // TargetInvocationException.
            return p_Obj.GetType().GetMethod(p_strName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p_Obj, p_Args);
        }

        internal static void waitWhile(Func<bool> p_Condition)
        {
            // After 60 seconds the loop ends without error, so a stuck worker shows up as a failed
            // assertion later rather than a hung test run.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (p_Condition() && DateTime.Now < end)
            {
                // DoEvents lets queued window messages and posted callbacks, such as a worker's
                // completion, run on this thread between checks.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Starts the main window and opens p_strSample as File > Open PST does after its file
        /// dialog (close, then recover): the scan runs on scanThread and fills the tree when it
        /// completes.
        /// </summary>
        internal static FrmMain openSample(string p_strSample)
        {
            FrmMain form = new FrmMain();
            form.Show();
            setField(form, "m_StrFilePath", TestSupport.Sample(p_strSample));
            call(form, "closeToolStripMenuItem_Click", form, EventArgs.Empty);
            // The flag is raised before recover starts the scan, so the wait below cannot finish
            // before the scan has begun.
            setField(form, "m_bWorkInProgressFlag", true);
            call(form, "recover");
            waitWhile(() => field<bool>(form, "m_bWorkInProgressFlag"));
            setField(form, "m_bRecoverFlag", true);
            return form;
        }

        internal static TreeNode node(FrmMain p_Form, string p_strName)
        {
            TreeView tree = field<TreeView>(p_Form, "folderTree");
            // The name is looked up first among the root's children and then under Inbox, where
            // Projects sits. Nodes[key] matches a node's Name and gives null when no node has it.
            return tree.Nodes[0].Nodes[p_strName] ?? tree.Nodes[0].Nodes["Inbox"].Nodes[p_strName];
        }

        [Fact]
        public void Starts_with_menus_toolbar_and_an_empty_tree()
        {
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = new FrmMain();
                form.Show();
                Application.DoEvents();
                // The title is compared exactly, including its double space and trailing space.
                Assert.Equal("Outlook PST Viewer -  FREEWARE ", form.Text);
                MenuStrip menu = field<MenuStrip>(form, "mainMenu");
                // textsOf drops separators and removes ampersands, so only the visible item texts
                // are compared.
                Assert.Equal(new[] { "Open PST", "Open Scan", "Save Scan", "Export", "Recover as EML", "Recover as MSG", "Close", "Exit" },
                    textsOf(((ToolStripMenuItem)menu.Items[0]).DropDownItems));
                Assert.Equal(new[] { "Help contents", "About", "Activate", "Visit website", "Contact support", "Check prerequisite" },
                    textsOf(field<ToolStripMenuItem>(form, "helpToolStripMenuItem").DropDownItems));
                Assert.Equal(new[] { "Open PST", "Open Scan", "Save Scan", "Export", "Recover as EML", "Recover as MSG", "Close", "Help", "Contact Support", "Exit" },
                    textsOf(field<ToolStrip>(form, "mainToolBar").Items));
                Assert.Empty(field<TreeView>(form, "folderTree").Nodes);
                form.Dispose();
            });
            // All prerequisites are met, so the start-up check stays quiet.
            Assert.Empty(dialogs);
        }

        [Fact]
        public void Opens_a_sample_and_shows_its_folder_tree()
        {
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = openSample("sample-ansi.pst");
                TreeNode root = field<TreeView>(form, "folderTree").Nodes[0];
                Assert.Equal("Top of Personal Folders", root.Text);
                Assert.Equal(new[] { "Calendar", "Contacts", "Deleted Items", "Inbox", "Journal", "Notes", "Sent Items", "Tasks" },
                    Array.ConvertAll(nodesOf(root), n => n.Text));
                Assert.Equal("Projects", root.Nodes["Inbox"].Nodes[0].Text);
                // The image key follows the folder's kind.
                Assert.Equal("Calendar.ico", root.Nodes["Calendar"].ImageKey);
                form.Dispose();
            });
            Assert.Contains(dialogs, d => d.Contains("sample-ansi.pst opened successfully."));
        }

        private static TreeNode[] nodesOf(TreeNode p_Node)
        {
            TreeNode[] nodes = new TreeNode[p_Node.Nodes.Count];
            p_Node.Nodes.CopyTo(nodes, 0);
            return nodes;
        }

        [Fact]
        public void A_file_in_neither_format_asks_for_the_format_and_then_fails()
        {
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = openSample("not-a-pst.pst");
                // The open fails, and the tree is left with only its root node.
                Assert.Equal(new[] { "Top of Personal Folders" }, Array.ConvertAll(nodesOfTree(form), n => n.Text));
                form.Dispose();
            }, DialogResult.Cancel);
            // The format question is answered with the Cancel passed to RunUI, after which the
            // open reports the invalid format.
            Assert.Contains(dialogs, d => d.StartsWith("Select File Format"));
            Assert.Contains(dialogs, d => d.Contains("Failed to open Invalid PST file format"));
        }

        private static TreeNode[] nodesOfTree(FrmMain p_Form)
        {
            TreeView tree = field<TreeView>(p_Form, "folderTree");
            TreeNode[] nodes = new TreeNode[tree.Nodes.Count];
            tree.Nodes.CopyTo(nodes, 0);
            return nodes;
        }

        [Fact]
        public void Lists_each_kind_of_folder_with_its_columns()
        {
            TestSupport.RunUI(() =>
            {
                FrmMain form = openSample("sample-unicode.pst");
                TreeView tree = field<TreeView>(form, "folderTree");
                DataGridView grid = field<DataGridView>(form, "contentGrid");
                string[][] expected =
                {
                    new[] { "Inbox", "From|Subject|Recieved Time|Size", "Alice Archer|Quarterly report" },
                    new[] { "Contacts", "Full Name|Company|File As|Categories|Business Phone|Business Fax|Home Phone|Mobile Phone|Size", "Frank Foster|Foster Logistics|Foster, Frank|Suppliers|+1 555 0101" },
                    new[] { "Calendar", "Subject|location|Start|End|Recurrence Pattern|Categories|Size", "Budget review|Room 101" },
                    new[] { "Tasks", "Subject|Status|Due Date|% Complete|Categories|Size", "Prepare slides|In Progress" },
                    new[] { "Notes", "Subject|Created|Categories|Size", "Door code 4711" },
                    new[] { "Journal", "EntryType|Subject|Start|Duration|Categories|Size", "Phone call|Call with Frank" },
                };
                foreach (string[] folder in expected)
                {
                    tree.SelectedNode = node(form, folder[0]);
                    Application.DoEvents();
                    List<string> headers = new List<string>();
                    List<string> cells = new List<string>();
                    // The first and last grid columns are skipped, and only the first row's cells
                    // between them are compared.
                    for (int i = 1; i < grid.Columns.Count - 1; i++)
                    {
                        headers.Add(grid.Columns[i].HeaderText);
                        cells.Add(Convert.ToString(grid.Rows[0].Cells[i].Value));
                    }
                    Assert.Equal(folder[1], string.Join("|", headers));
                    // StartsWith lets later cells, such as sizes and times, go unchecked.
                    Assert.StartsWith(folder[2], string.Join("|", cells));
                }
                // The status label reflects the last folder selected in the loop, Journal, which
                // holds one entry.
                Assert.Equal("Showing 1 item out of 1.", field<ToolStripStatusLabel>(form, "progressStatusLabel").Text);
                form.Dispose();
            });
        }

        [Fact]
        public void Previews_the_selected_mail()
        {
            TestSupport.RunUI(() =>
            {
                FrmMain form = openSample("sample-unicode.pst");
                field<TreeView>(form, "folderTree").SelectedNode = node(form, "Inbox");
                Application.DoEvents();
                DataGridView grid = field<DataGridView>(form, "contentGrid");
                // Row 2 is previewed first and row 0 afterwards, so the panel's first control is
                // read again after each change to confirm the preview is replaced.
                grid.CurrentCell = grid.Rows[2].Cells[1];
                Application.DoEvents();
                Assert.Equal("Subject: Server maintenance window", ((MSGPreview)field<Panel>(form, "MsgPrevPanel").Controls[0]).lblSubject.Text);
                grid.CurrentCell = grid.Rows[0].Cells[1];
                Application.DoEvents();
                MSGPreview preview = (MSGPreview)field<Panel>(form, "MsgPrevPanel").Controls[0];
                Assert.Equal("From: Alice Archer", preview.lblFrom.Text);
                // The expected time is given in UTC and converted with ToLocalTime, so the check
                // holds in any time zone.
                Assert.Equal("Sent On: " + new DateTime(2026, 3, 2, 9, 15, 0, DateTimeKind.Utc).ToLocalTime(), preview.lblSentOn.Text);
                Assert.Equal("To: Bob Baker", preview.lblTo.Text);
                Assert.Equal("Cc: Carol Clark", preview.lblCc.Text);
                Assert.Equal("Subject: Quarterly report", preview.lblSubject.Text);
                Assert.Contains("Revenue rose 12 percent.", preview.rchTxtBxforBody.Text);
                Assert.Equal("figures.csv", preview.AttachmentsComboBox.Items[0]);
                form.Dispose();
            });
        }

        [Fact]
        public void Closes_the_file_and_asks_before_exit()
        {
            List<string> dialogs = TestSupport.RunUI(() =>
            {
                FrmMain form = openSample("sample-unicode.pst");
                // The handler is called directly, with the form as sender, just as the mouse event
                // would call it.
                call(form, "fileToolStripMenuItem_MouseEnter", form, EventArgs.Empty);
                Assert.Equal("Click file menu.", field<ToolStripStatusLabel>(form, "progressStatusLabel").Text);
                field<ToolStripMenuItem>(form, "closeToolStripMenuItem").PerformClick();
                Assert.Equal(new[] { "Top of Personal Folders" }, Array.ConvertAll(nodesOfTree(form), n => n.Text));
                // Closing clears the tree down to its root and empties the grid.
                Assert.Equal(0, field<DataGridView>(form, "contentGrid").Rows.Count);
                field<ToolStripMenuItem>(form, "exitToolStripMenuItem").PerformClick();
                Application.DoEvents();
                // The form is still visible because the exit question was answered with the No
                // passed to RunUI.
                Assert.True(form.Visible);
                form.Dispose();
            }, DialogResult.No);
            Assert.Contains(dialogs, d => d.Contains("Are you sure, you want to exit ?"));
        }

        private static string[] textsOf(ToolStripItemCollection p_Items)
        {
            List<string> texts = new List<string>();
            foreach (ToolStripItem item in p_Items)
                if (!(item is ToolStripSeparator))
                    texts.Add(item.Text.Replace("&", ""));
            return texts.ToArray();
        }
    }
}
