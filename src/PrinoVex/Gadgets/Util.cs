/*
 * Gathers the program's shared dialogs behind static methods. Alerts turn a Choice into message
 * box buttons and hand back the pressed button. Activation asks for a key in a modal dialog built
 * in code, passes the trimmed key to LicenceServer.Validate and keeps the answer in one static
 * flag that IsFullVersion reads for the rest of the process. The prerequisite check runs one probe
 * per requested item, files each label under present or missing, and reports both lists in a
 * single message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PrinoVex.Gadgets.Licensing;

namespace PrinoVex.Gadgets
{
    /// <summary>
    /// Alerts, licence, about box and prerequisite check of the program.
    /// </summary>
    public static class Util
    {
        #region Variables

        // Set only when the licence server has validated a key (the stand-in never does)
        private static bool m_bActivated = false;

        #endregion

        #region Alerts

        public static DialogResult ShowAlert(string title, string message)
        {
            return ShowAlert(title, message, Choice.OK);
        }

        /// <summary>
        /// Any value other than the three listed falls to OK buttons; only Choice.OK gets the
        /// information icon, and every other choice shows the question icon. The result is the
        /// button pressed, e.g. DialogResult.Yes for YESNO.
        /// </summary>
        public static DialogResult ShowAlert(string title, string message, Choice choice)
        {
            MessageBoxButtons buttons;
            switch (choice)
            {
                case Choice.OKCANCEL:
                    buttons = MessageBoxButtons.OKCancel;
                    break;
                case Choice.YESNO:
                    buttons = MessageBoxButtons.YesNo;
                    break;
                case Choice.YESNOCANCEL:
                    buttons = MessageBoxButtons.YesNoCancel;
                    break;
                default:
                    buttons = MessageBoxButtons.OK;
                    break;
            }
            return MessageBox.Show(message, title, buttons,
                (choice == Choice.OK) ? MessageBoxIcon.Information : MessageBoxIcon.Question);
        }

        #endregion

        #region Licence

        /// <summary>
        /// True when a key has been validated by the licence server.
        /// </summary>
        public static bool IsFullVersion()
        {
            return m_bActivated;
        }

        /// <summary>
        /// Asks the user for a key and sends it to the licence server.
        /// </summary>
        public static void ActivateProduct(string productName)
        {
            // Null comes back on Cancel, Escape or closing the dialog; null or an empty key
            // returns here without touching the flag, so an earlier activation stays in force.
            string key = askForKey(productName);
            if (string.IsNullOrEmpty(key))
                return;

            string reason;
            // The flag takes the answer of every attempt, so a failed later attempt clears an
            // earlier success; reason is shown only on failure.
            m_bActivated = LicenceServer.Validate(productName, key.Trim(), out reason);
            if (m_bActivated)
                ShowAlert(productName, "Product activated.");
            else
                ShowAlert(productName, "Activation failed: " + reason);
        }

        private static string askForKey(string productName)
        {
            // The using block disposes the form and its controls once ShowDialog returns; the
            // return expression reads txtKey.Text inside the block, before that happens.
            using (Form dlg = new Form())
            {
                Label lblKey = new Label();
                TextBox txtKey = new TextBox();
                Button btnOK = new Button();
                Button btnCancel = new Button();

                lblKey.AutoSize = true;
                lblKey.Location = new System.Drawing.Point(12, 15);
                lblKey.Text = "Enter your activation key:";
                txtKey.Location = new System.Drawing.Point(12, 38);
                txtKey.Size = new System.Drawing.Size(310, 20);
                btnOK.Location = new System.Drawing.Point(166, 72);
                btnOK.Text = "Activate";
                // A button with a DialogResult closes the modal dialog with that result;
                // AcceptButton and CancelButton below map Enter and Escape to these two buttons.
                btnOK.DialogResult = DialogResult.OK;
                btnCancel.Location = new System.Drawing.Point(247, 72);
                btnCancel.Text = "Cancel";
                btnCancel.DialogResult = DialogResult.Cancel;

                dlg.Text = productName + " - Activate";
                dlg.ClientSize = new System.Drawing.Size(334, 107);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.MaximizeBox = false;
                dlg.MinimizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.AcceptButton = btnOK;
                dlg.CancelButton = btnCancel;
                dlg.Controls.AddRange(new Control[] { lblKey, txtKey, btnOK, btnCancel });

                return (dlg.ShowDialog() == DialogResult.OK) ? txtKey.Text : null;
            }
        }

        #endregion

        #region About

        public static void ShowAboutUs(string product, string version, string website)
        {
            MessageBox.Show(product + Environment.NewLine + "Version " + version + Environment.NewLine + website,
                "About " + product, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion

        #region Prerequisite

        /// <summary>
        /// Checks what <paramref name="required"/> asks for. With checkOnce (start-up) it speaks only
        /// when something is missing; otherwise it always shows what is present and what is missing.
        /// </summary>
        public static void CheckPrerequisite(Requisite required, bool checkOnce)
        {
            List<string> present = new List<string>();
            List<string> missing = new List<string>();

            // The conditional picks the list, so each requested item lands in exactly one of the
            // two; items not requested appear in neither.
            if (required.AccessToFileSystem)
                (canWriteTempFile() ? present : missing).Add("Access to the file system");
            if (required.Redemption)
                (isRedemptionLoadable() ? present : missing).Add("Redemption library");
            // Both Outlook checks go through Redemption, so without it both are reported missing;
            // a null or empty answer counts as missing.
            if (required.Outlook)
                (!string.IsNullOrEmpty(mapiHost(false)) ? present : missing).Add("Microsoft Outlook installed");
            if (required.OutlookConfigured)
                (!string.IsNullOrEmpty(mapiHost(true)) ? present : missing).Add("Microsoft Outlook configured (mail profile)");
            if (checkOnce && missing.Count == 0)
                return;

            string message = "";
            // Example: a manual check with Redemption found and Outlook not installed gives a
            // Present section listing the Redemption library, a blank line, then a Missing section
            // listing Outlook, with the warning icon; at start-up only the Missing section
            // appears.
            if (!checkOnce && present.Count > 0)
                message += "Present:" + Environment.NewLine + " - " + string.Join(Environment.NewLine + " - ", present.ToArray())
                    + Environment.NewLine + Environment.NewLine;
            // The all-met text is reached only in a manual check; with no item requested it is the
            // whole message.
            if (missing.Count > 0)
                message += "Missing:" + Environment.NewLine + " - " + string.Join(Environment.NewLine + " - ", missing.ToArray());
            else
                message += "All prerequisites are met.";

            MessageBox.Show(message, "Prerequisites", MessageBoxButtons.OK,
                (missing.Count > 0) ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        private static bool canWriteTempFile()
        {
            try
            {
                // GetTempFileName creates an empty file in the temp folder; writing and deleting
                // it proves both access rights, and any exception along the way means false.
                string path = Path.GetTempFileName();
                File.WriteAllText(path, "check");
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool isRedemptionLoadable()
        {
            try
            {
                // Loading by simple name throws when the interop assembly can't be found; the type
                // check confirms it holds the session class.
                Assembly redemption = Assembly.Load("Interop.Redemption");
                return redemption.GetType("Redemption.RDOSession") != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The Outlook version (or, with profile, the mail profile) that Redemption reports for the
        /// MAPI host; null when Redemption can't tell.
        /// </summary>
        private static string mapiHost(bool profile)
        {
            try
            {
                // Creating the session throws when the session object can't be created, which the
                // catch turns into null.
                Redemption.RDOSession session = new Redemption.RDOSession();
                return profile ? session.ProfileName : session.OutlookVersion;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
