/*
 * Lays out a mail preview: a panel docked to the top holds five header labels, an attachment
 * drop-down and an Open button, and a rich text box fills the rest for the body. Its controls are
 * public fields for the host form to fill.
 */
using System.Windows.Forms;

namespace EmailRecovery
{
    /// <summary>
    /// Preview of the selected mail: header captions (FrmMain appends the values), attachment names, body.
    /// </summary>
    public partial class MSGPreview : UserControl
    {
        public MSGPreview()
        {
            InitializeComponent();
        }

        private System.Windows.Forms.Panel headerPanel;
        public System.Windows.Forms.Label lblFrom;
        public System.Windows.Forms.Label lblSentOn;
        public System.Windows.Forms.Label lblTo;
        public System.Windows.Forms.Label lblCc;
        public System.Windows.Forms.Label lblSubject;
        public System.Windows.Forms.ComboBox AttachmentsComboBox;
        public System.Windows.Forms.Button btnOpen;
        public System.Windows.Forms.RichTextBox rchTxtBxforBody;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.headerPanel = new System.Windows.Forms.Panel();
            this.lblFrom = new System.Windows.Forms.Label();
            this.lblSentOn = new System.Windows.Forms.Label();
            this.lblTo = new System.Windows.Forms.Label();
            this.lblCc = new System.Windows.Forms.Label();
            this.lblSubject = new System.Windows.Forms.Label();
            this.AttachmentsComboBox = new System.Windows.Forms.ComboBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.rchTxtBxforBody = new System.Windows.Forms.RichTextBox();
            this.headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.lblFrom);
            this.headerPanel.Controls.Add(this.lblSentOn);
            this.headerPanel.Controls.Add(this.lblTo);
            this.headerPanel.Controls.Add(this.lblCc);
            this.headerPanel.Controls.Add(this.lblSubject);
            this.headerPanel.Controls.Add(this.AttachmentsComboBox);
            this.headerPanel.Controls.Add(this.btnOpen);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(600, 112);
            this.headerPanel.TabIndex = 0;
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(6, 6);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.TabIndex = 0;
            this.lblFrom.Text = "From:";
            // 
            // lblSentOn
            // 
            this.lblSentOn.AutoSize = true;
            this.lblSentOn.Location = new System.Drawing.Point(330, 6);
            this.lblSentOn.Name = "lblSentOn";
            this.lblSentOn.TabIndex = 1;
            this.lblSentOn.Text = "Sent On:";
            // 
            // lblTo
            // 
            this.lblTo.AutoSize = true;
            this.lblTo.Location = new System.Drawing.Point(6, 26);
            this.lblTo.Name = "lblTo";
            this.lblTo.TabIndex = 2;
            this.lblTo.Text = "To:";
            // 
            // lblCc
            // 
            this.lblCc.AutoSize = true;
            this.lblCc.Location = new System.Drawing.Point(6, 46);
            this.lblCc.Name = "lblCc";
            this.lblCc.TabIndex = 3;
            this.lblCc.Text = "Cc:";
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(6, 66);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.TabIndex = 4;
            this.lblSubject.Text = "Subject:";
            // 
            // AttachmentsComboBox
            // 
            this.AttachmentsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AttachmentsComboBox.Location = new System.Drawing.Point(6, 86);
            this.AttachmentsComboBox.Name = "AttachmentsComboBox";
            this.AttachmentsComboBox.Size = new System.Drawing.Size(300, 21);
            this.AttachmentsComboBox.TabIndex = 5;
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(312, 85);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(75, 23);
            this.btnOpen.TabIndex = 6;
            this.btnOpen.Text = "Open";
            this.btnOpen.UseVisualStyleBackColor = true;
            // 
            // rchTxtBxforBody
            // 
            this.rchTxtBxforBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rchTxtBxforBody.Location = new System.Drawing.Point(0, 112);
            this.rchTxtBxforBody.Name = "rchTxtBxforBody";
            this.rchTxtBxforBody.Size = new System.Drawing.Size(600, 188);
            this.rchTxtBxforBody.TabIndex = 1;
            this.rchTxtBxforBody.Text = "";
            // 
            // MSGPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rchTxtBxforBody);
            this.Controls.Add(this.headerPanel);
            this.Name = "MSGPreview";
            this.Size = new System.Drawing.Size(600, 300);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
