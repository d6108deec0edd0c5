/*
 * Builds a small modal dialog in code for picking a file format by radio button. When the dialog
 * closes, the FormClosed handler turns the dialog result and the checked button into a FileFormat,
 * which the caller reads through the property after ShowDialog returns; before closing it reads
 * None.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrinoVex.Recovery.Email
{
    public enum FileFormat
    {
        None,
        _32BitFormat,
        _64BitFormat
    }

    /// <summary>
    /// Asks the user for the format of a file whose format could not be detected.
    /// </summary>
    public class FileFormatSelector : Form
    {
        private RadioButton m_rdb32Bit;
        private RadioButton m_rdb64Bit;
        private FileFormat m_FileFormat = FileFormat.None;

        public FileFormatSelector()
        {
            Label lblPrompt = new Label();
            Button btnOK = new Button();
            Button btnCancel = new Button();
            m_rdb32Bit = new RadioButton();
            m_rdb64Bit = new RadioButton();

            lblPrompt.Text = "The file format could not be detected. Please select the Outlook version of the file:";
            lblPrompt.SetBounds(12, 12, 360, 32);
            m_rdb32Bit.Text = "Outlook 97-2000";
            m_rdb32Bit.SetBounds(24, 50, 300, 22);
            // The 32-bit option starts checked, so OK without touching the buttons yields
            // _32BitFormat.
            m_rdb32Bit.Checked = true;
            m_rdb64Bit.Text = "Outlook 2003/2007/2010";
            m_rdb64Bit.SetBounds(24, 76, 300, 22);
            btnOK.Text = "OK";
            btnOK.SetBounds(206, 112, 75, 25);
            btnOK.DialogResult = DialogResult.OK;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(290, 112, 75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;

            Text = "Select File Format";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(380, 150);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblPrompt, m_rdb32Bit, m_rdb64Bit, btnOK, btnCancel });
            FormClosed += FileFormatSelector_FormClosed;
        }

        private void FileFormatSelector_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel, Escape and the title-bar close button all leave a result other than OK and
            // so give None; with OK the checked radio button decides, and as the two share one
            // container exactly one of them is checked.
            if (DialogResult != DialogResult.OK)
                m_FileFormat = FileFormat.None;
            else if (m_rdb32Bit.Checked)
                m_FileFormat = FileFormat._32BitFormat;
            else
                m_FileFormat = FileFormat._64BitFormat;
        }

        /// <summary>
        /// The format the user chose; None when the dialog was cancelled.
        /// </summary>
        public FileFormat FileFormat
        {
            get { return m_FileFormat; }
        }
    }
}
