using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmailRecovery.Tests
{
    /// <summary>
    /// Paths of the shared sample files, and a UI thread that answers the modal dialogs the
    /// program opens (recording their texts) so that a test can go through them.
    /// </summary>
    internal static class TestSupport
    {
        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EmailRecovery.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public static string Sample(string p_strName)
        {
            return Path.GetFullPath(Path.Combine(RepoRoot(), "..", "shared", "samples", p_strName));
        }

        private static readonly BlockingCollection<Action> m_UIWork = new BlockingCollection<Action>();
        private static Thread m_UIThread;

        /// <summary>
        /// Runs p_Body on the one STA thread that all the tests' windows live on (as the program's
        /// do on its main thread); every dialog that opens meanwhile is recorded (its title and
        /// texts) and closed with p_Answer, or handed to p_Fill when it takes the dialog (returns
        /// true). Returns what the dialogs said.
        /// </summary>
        public static List<string> RunUI(Action p_Body, DialogResult p_Answer = DialogResult.OK, Func<Form, bool> p_Fill = null)
        {
            List<string> dialogs = new List<string>();
            Exception failure = null;
            ManualResetEvent done = new ManualResetEvent(false);
            if (m_UIThread == null)
            {
                m_UIThread = new Thread(() =>
                {
                    // As Application.Run does for the program, so that the workers report back here.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    foreach (Action work in m_UIWork.GetConsumingEnumerable())
                        work();
                });
                m_UIThread.IsBackground = true;
                m_UIThread.SetApartmentState(ApartmentState.STA);
                m_UIThread.Start();
            }
            m_UIWork.Add(() =>
            {
                System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
                answerer.Interval = 200;
                answerer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Modal || !form.Visible)
                            continue;
                        dialogs.Add(form.Text + ": " + string.Join(" ", textsOf(form)));
                        if (p_Fill == null || !p_Fill(form))
                            form.DialogResult = p_Answer;
                    }
                };
                answerer.Start();
                try { p_Body(); }
                catch (Exception ex) { failure = ex; }
                answerer.Stop();
                done.Set();
            });
            done.WaitOne();
            if (failure != null)
                throw new Exception("UI body failed", failure);
            return dialogs;
        }

        /// <summary>
        /// Types p_strText into the first text box of a dialog and presses its button p_strButton.
        /// </summary>
        public static bool TypeAndPress(Form p_Dialog, string p_strText, string p_strButton)
        {
            Control box = allControls(p_Dialog).FirstOrDefault(c => c is TextBox || (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown));
            Button button = allControls(p_Dialog).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == p_strButton);
            if (box == null || button == null)
                return false;
            box.Text = p_strText;
            button.PerformClick();
            return true;
        }

        private static IEnumerable<Control> allControls(Control p_Control)
        {
            foreach (Control child in p_Control.Controls)
            {
                yield return child;
                foreach (Control grandChild in allControls(child))
                    yield return grandChild;
            }
        }

        private static IEnumerable<string> textsOf(Control p_Control)
        {
            foreach (FieldInfo field in p_Control.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType == typeof(string) && field.GetValue(p_Control) != null)
                    yield return (string)field.GetValue(p_Control);
            foreach (Control child in p_Control.Controls)
                foreach (string text in textsOf(child))
                    yield return text;
            yield return p_Control.Text;
        }
    }
}
