namespace EmailRecovery
{
    partial class FrmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openPSTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recoverAsEMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recoverAsMSGToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutUsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.visitWebsiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contactToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkPrerequisiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainToolBar = new System.Windows.Forms.ToolStrip();
            this.mainImages2 = new System.Windows.Forms.ImageList(this.components);
            this.Menu_OpenPST = new System.Windows.Forms.ToolStripButton();
            this.Menu_OpenScan = new System.Windows.Forms.ToolStripButton();
            this.Menu_SaveScan = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_ExportPST = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_ExportAsEML = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_ExportAsMSG = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_Close = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_Help = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_ContactSupport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.Menu_Exit = new System.Windows.Forms.ToolStripButton();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.progressPercentLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.imagePanel = new System.Windows.Forms.Panel();
            this.folderTree = new System.Windows.Forms.TreeView();
            this.mainImages = new System.Windows.Forms.ImageList(this.components);
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.ContenttableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelForContent = new System.Windows.Forms.Panel();
            this.contentGrid = new System.Windows.Forms.DataGridView();
            this.MsgPrevPanel = new System.Windows.Forms.Panel();
            this.scanThread = new System.ComponentModel.BackgroundWorker();
            this.exportThread = new System.ComponentModel.BackgroundWorker();
            this.exportThreadAsEML = new System.ComponentModel.BackgroundWorker();
            this.exportThreadAsMSG = new System.ComponentModel.BackgroundWorker();
            this.mainMenu.SuspendLayout();
            this.mainToolBar.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.ContenttableLayoutPanel.SuspendLayout();
            this.panelForContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.contentGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.optionToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(1000, 24);
            this.mainMenu.TabIndex = 0;
            this.mainMenu.Text = "mainMenu";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openPSTToolStripMenuItem,
            this.openScanToolStripMenuItem,
            this.saveScanToolStripMenuItem,
            this.toolStripSeparator8,
            this.exportToolStripMenuItem,
            this.recoverAsEMLToolStripMenuItem,
            this.recoverAsMSGToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            this.fileToolStripMenuItem.MouseEnter += new System.EventHandler(this.fileToolStripMenuItem_MouseEnter);
            this.fileToolStripMenuItem.MouseLeave += new System.EventHandler(this.fileToolStripMenuItem_MouseLeave);
            // 
            // openPSTToolStripMenuItem
            // 
            this.openPSTToolStripMenuItem.Name = "openPSTToolStripMenuItem";
            this.openPSTToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.openPSTToolStripMenuItem.Text = "&Open PST";
            this.openPSTToolStripMenuItem.Click += new System.EventHandler(this.openPSTToolStripMenuItem_Click);
            this.openPSTToolStripMenuItem.MouseEnter += new System.EventHandler(this.openPSTToolStripMenuItem_MouseEnter);
            this.openPSTToolStripMenuItem.MouseLeave += new System.EventHandler(this.openPSTToolStripMenuItem_MouseLeave);
            // 
            // openScanToolStripMenuItem
            // 
            this.openScanToolStripMenuItem.Name = "openScanToolStripMenuItem";
            this.openScanToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.openScanToolStripMenuItem.Text = "Open &Scan";
            this.openScanToolStripMenuItem.Click += new System.EventHandler(this.openScanToolStripMenuItem_Click);
            this.openScanToolStripMenuItem.MouseEnter += new System.EventHandler(this.openScanToolStripMenuItem_MouseEnter);
            this.openScanToolStripMenuItem.MouseLeave += new System.EventHandler(this.openScanToolStripMenuItem_MouseLeave);
            // 
            // saveScanToolStripMenuItem
            // 
            this.saveScanToolStripMenuItem.Name = "saveScanToolStripMenuItem";
            this.saveScanToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveScanToolStripMenuItem.Text = "S&ave Scan";
            this.saveScanToolStripMenuItem.Click += new System.EventHandler(this.saveScanToolStripMenuItem_Click);
            this.saveScanToolStripMenuItem.MouseEnter += new System.EventHandler(this.saveScanToolStripMenuItem_MouseEnter);
            this.saveScanToolStripMenuItem.MouseLeave += new System.EventHandler(this.saveScanToolStripMenuItem_MouseLeave);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(177, 6);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exportToolStripMenuItem.Text = "&Export";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            this.exportToolStripMenuItem.MouseEnter += new System.EventHandler(this.exportToolStripMenuItem_MouseEnter);
            this.exportToolStripMenuItem.MouseLeave += new System.EventHandler(this.exportToolStripMenuItem_MouseLeave);
            // 
            // recoverAsEMLToolStripMenuItem
            // 
            this.recoverAsEMLToolStripMenuItem.Name = "recoverAsEMLToolStripMenuItem";
            this.recoverAsEMLToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.recoverAsEMLToolStripMenuItem.Text = "Recover as E&ML";
            this.recoverAsEMLToolStripMenuItem.Click += new System.EventHandler(this.recoverAsEMLToolStripMenuItem_Click);
            this.recoverAsEMLToolStripMenuItem.MouseEnter += new System.EventHandler(this.recoverAsEMLToolStripMenuItem_MouseEnter);
            this.recoverAsEMLToolStripMenuItem.MouseLeave += new System.EventHandler(this.recoverAsEMLToolStripMenuItem_MouseLeave);
            // 
            // recoverAsMSGToolStripMenuItem
            // 
            this.recoverAsMSGToolStripMenuItem.Name = "recoverAsMSGToolStripMenuItem";
            this.recoverAsMSGToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.recoverAsMSGToolStripMenuItem.Text = "Recover as MS&G";
            this.recoverAsMSGToolStripMenuItem.Click += new System.EventHandler(this.recoverAsMSGToolStripMenuItem_Click);
            this.recoverAsMSGToolStripMenuItem.MouseEnter += new System.EventHandler(this.recoverAsMSGToolStripMenuItem_MouseEnter);
            this.recoverAsMSGToolStripMenuItem.MouseLeave += new System.EventHandler(this.recoverAsMSGToolStripMenuItem_MouseLeave);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            this.closeToolStripMenuItem.MouseEnter += new System.EventHandler(this.closeToolStripMenuItem_MouseEnter);
            this.closeToolStripMenuItem.MouseLeave += new System.EventHandler(this.closeToolStripMenuItem_MouseLeave);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            this.exitToolStripMenuItem.MouseEnter += new System.EventHandler(this.exitToolStripMenuItem_MouseEnter);
            this.exitToolStripMenuItem.MouseLeave += new System.EventHandler(this.exitToolStripMenuItem_MouseLeave);
            // 
            // optionToolStripMenuItem
            // 
            this.optionToolStripMenuItem.Name = "optionToolStripMenuItem";
            this.optionToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.optionToolStripMenuItem.Text = "&Option";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpContentsToolStripMenuItem,
            this.aboutUsToolStripMenuItem,
            this.activateToolStripMenuItem,
            this.toolStripSeparator2,
            this.visitWebsiteToolStripMenuItem,
            this.contactToolStripMenuItem,
            this.checkPrerequisiteToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            this.helpToolStripMenuItem.MouseEnter += new System.EventHandler(this.helpToolStripMenuItem_MouseEnter);
            this.helpToolStripMenuItem.MouseLeave += new System.EventHandler(this.helpToolStripMenuItem_MouseLeave);
            // 
            // helpContentsToolStripMenuItem
            // 
            this.helpContentsToolStripMenuItem.Name = "helpContentsToolStripMenuItem";
            this.helpContentsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.helpContentsToolStripMenuItem.Text = "Help &contents";
            this.helpContentsToolStripMenuItem.Click += new System.EventHandler(this.helpContentsToolStripMenuItem_Click);
            this.helpContentsToolStripMenuItem.MouseEnter += new System.EventHandler(this.helpContentsToolStripMenuItem_MouseEnter);
            this.helpContentsToolStripMenuItem.MouseLeave += new System.EventHandler(this.helpContentsToolStripMenuItem_MouseLeave);
            // 
            // aboutUsToolStripMenuItem
            // 
            this.aboutUsToolStripMenuItem.Name = "aboutUsToolStripMenuItem";
            this.aboutUsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.aboutUsToolStripMenuItem.Text = "&About";
            this.aboutUsToolStripMenuItem.Click += new System.EventHandler(this.aboutUsToolStripMenuItem_Click);
            this.aboutUsToolStripMenuItem.MouseEnter += new System.EventHandler(this.aboutUsToolStripMenuItem_MouseEnter);
            this.aboutUsToolStripMenuItem.MouseLeave += new System.EventHandler(this.aboutUsToolStripMenuItem_MouseLeave);
            // 
            // activateToolStripMenuItem
            // 
            this.activateToolStripMenuItem.Name = "activateToolStripMenuItem";
            this.activateToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.activateToolStripMenuItem.Text = "Ac&tivate";
            this.activateToolStripMenuItem.Click += new System.EventHandler(this.activateToolStripMenuItem_Click);
            this.activateToolStripMenuItem.MouseEnter += new System.EventHandler(this.activateToolStripMenuItem_MouseEnter);
            this.activateToolStripMenuItem.MouseLeave += new System.EventHandler(this.activateToolStripMenuItem_MouseLeave);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(177, 6);
            // 
            // visitWebsiteToolStripMenuItem
            // 
            this.visitWebsiteToolStripMenuItem.Name = "visitWebsiteToolStripMenuItem";
            this.visitWebsiteToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.visitWebsiteToolStripMenuItem.Text = "&Visit website";
            this.visitWebsiteToolStripMenuItem.Click += new System.EventHandler(this.visitWebsiteToolStripMenuItem_Click);
            this.visitWebsiteToolStripMenuItem.MouseEnter += new System.EventHandler(this.visitWebsiteToolStripMenuItem_MouseEnter);
            this.visitWebsiteToolStripMenuItem.MouseLeave += new System.EventHandler(this.visitWebsiteToolStripMenuItem_MouseLeave);
            // 
            // contactToolStripMenuItem
            // 
            this.contactToolStripMenuItem.Name = "contactToolStripMenuItem";
            this.contactToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.contactToolStripMenuItem.Text = "Contact &support";
            this.contactToolStripMenuItem.Click += new System.EventHandler(this.contactSupportToolStripMenuItem_Click);
            this.contactToolStripMenuItem.MouseEnter += new System.EventHandler(this.contactToolStripMenuItem_MouseEnter);
            this.contactToolStripMenuItem.MouseLeave += new System.EventHandler(this.contactToolStripMenuItem_MouseLeave);
            // 
            // checkPrerequisiteToolStripMenuItem
            // 
            this.checkPrerequisiteToolStripMenuItem.Name = "checkPrerequisiteToolStripMenuItem";
            this.checkPrerequisiteToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.checkPrerequisiteToolStripMenuItem.Text = "Check &prerequisite";
            this.checkPrerequisiteToolStripMenuItem.Click += new System.EventHandler(this.checkPrerequisiteToolStripMenuItem_Click);
            this.checkPrerequisiteToolStripMenuItem.MouseEnter += new System.EventHandler(this.checkPrerequisiteToolStripMenuItem_MouseEnter);
            this.checkPrerequisiteToolStripMenuItem.MouseLeave += new System.EventHandler(this.checkPrerequisiteToolStripMenuItem_MouseLeave);
            // 
            // mainToolBar
            // 
            this.mainToolBar.ImageList = this.mainImages2;
            this.mainToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Menu_OpenPST,
            this.Menu_OpenScan,
            this.Menu_SaveScan,
            this.toolStripSeparator3,
            this.Menu_ExportPST,
            this.toolStripSeparator10,
            this.Menu_ExportAsEML,
            this.toolStripSeparator9,
            this.Menu_ExportAsMSG,
            this.toolStripSeparator4,
            this.Menu_Close,
            this.toolStripSeparator5,
            this.Menu_Help,
            this.toolStripSeparator6,
            this.Menu_ContactSupport,
            this.toolStripSeparator7,
            this.Menu_Exit});
            this.mainToolBar.Location = new System.Drawing.Point(0, 24);
            this.mainToolBar.Name = "mainToolBar";
            this.mainToolBar.Size = new System.Drawing.Size(1000, 25);
            this.mainToolBar.TabIndex = 1;
            this.mainToolBar.Text = "mainToolBar";
            // 
            // mainImages2
            // 
            this.mainImages2.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.mainImages2.ImageSize = new System.Drawing.Size(16, 16);
            this.mainImages2.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // Menu_OpenPST
            // 
            this.Menu_OpenPST.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_OpenPST.Name = "Menu_OpenPST";
            this.Menu_OpenPST.Size = new System.Drawing.Size(64, 22);
            this.Menu_OpenPST.Text = "Open PST";
            this.Menu_OpenPST.Click += new System.EventHandler(this.Menu_OpenPST_Click);
            this.Menu_OpenPST.MouseEnter += new System.EventHandler(this.Menu_OpenPST_MouseEnter);
            this.Menu_OpenPST.MouseLeave += new System.EventHandler(this.Menu_OpenPST_MouseLeave);
            // 
            // Menu_OpenScan
            // 
            this.Menu_OpenScan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_OpenScan.Name = "Menu_OpenScan";
            this.Menu_OpenScan.Size = new System.Drawing.Size(69, 22);
            this.Menu_OpenScan.Text = "Open Scan";
            this.Menu_OpenScan.Click += new System.EventHandler(this.Menu_OpenScan_Click);
            this.Menu_OpenScan.MouseEnter += new System.EventHandler(this.openScanToolStripMenuItem_MouseEnter);
            this.Menu_OpenScan.MouseLeave += new System.EventHandler(this.openScanToolStripMenuItem_MouseLeave);
            // 
            // Menu_SaveScan
            // 
            this.Menu_SaveScan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_SaveScan.Name = "Menu_SaveScan";
            this.Menu_SaveScan.Size = new System.Drawing.Size(66, 22);
            this.Menu_SaveScan.Text = "Save Scan";
            this.Menu_SaveScan.Click += new System.EventHandler(this.Menu_SaveScan_Click);
            this.Menu_SaveScan.MouseEnter += new System.EventHandler(this.saveScanToolStripMenuItem_MouseEnter);
            this.Menu_SaveScan.MouseLeave += new System.EventHandler(this.saveScanToolStripMenuItem_MouseLeave);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_ExportPST
            // 
            this.Menu_ExportPST.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_ExportPST.Name = "Menu_ExportPST";
            this.Menu_ExportPST.Size = new System.Drawing.Size(70, 22);
            this.Menu_ExportPST.Text = "Export";
            this.Menu_ExportPST.Click += new System.EventHandler(this.Menu_ExportPST_Click);
            this.Menu_ExportPST.MouseEnter += new System.EventHandler(this.Menu_ExportPST_MouseEnter);
            this.Menu_ExportPST.MouseLeave += new System.EventHandler(this.Menu_ExportPST_MouseLeave);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_ExportAsEML
            // 
            this.Menu_ExportAsEML.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_ExportAsEML.Name = "Menu_ExportAsEML";
            this.Menu_ExportAsEML.Size = new System.Drawing.Size(68, 22);
            this.Menu_ExportAsEML.Text = "Recover as EML";
            this.Menu_ExportAsEML.Click += new System.EventHandler(this.Menu_ExportAsEML_Click);
            this.Menu_ExportAsEML.MouseEnter += new System.EventHandler(this.Menu_ExportAsEML_MouseEnter);
            this.Menu_ExportAsEML.MouseLeave += new System.EventHandler(this.Menu_ExportAsEML_MouseLeave);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_ExportAsMSG
            // 
            this.Menu_ExportAsMSG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_ExportAsMSG.Name = "Menu_ExportAsMSG";
            this.Menu_ExportAsMSG.Size = new System.Drawing.Size(70, 22);
            this.Menu_ExportAsMSG.Text = "Recover as MSG";
            this.Menu_ExportAsMSG.Click += new System.EventHandler(this.Menu_ExportAsMSG_Click);
            this.Menu_ExportAsMSG.MouseEnter += new System.EventHandler(this.Menu_ExportAsMSG_MouseEnter);
            this.Menu_ExportAsMSG.MouseLeave += new System.EventHandler(this.Menu_ExportAsMSG_MouseLeave);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_Close
            // 
            this.Menu_Close.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_Close.Name = "Menu_Close";
            this.Menu_Close.Size = new System.Drawing.Size(40, 22);
            this.Menu_Close.Text = "Close";
            this.Menu_Close.Click += new System.EventHandler(this.Menu_Close_Click);
            this.Menu_Close.MouseEnter += new System.EventHandler(this.Menu_Close_MouseEnter);
            this.Menu_Close.MouseLeave += new System.EventHandler(this.Menu_Close_MouseLeave);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_Help
            // 
            this.Menu_Help.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_Help.Name = "Menu_Help";
            this.Menu_Help.Size = new System.Drawing.Size(36, 22);
            this.Menu_Help.Text = "Help";
            this.Menu_Help.Click += new System.EventHandler(this.Menu_Help_Click);
            this.Menu_Help.MouseEnter += new System.EventHandler(this.Menu_Help_MouseEnter);
            this.Menu_Help.MouseLeave += new System.EventHandler(this.Menu_Help_MouseLeave);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_ContactSupport
            // 
            this.Menu_ContactSupport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_ContactSupport.Name = "Menu_ContactSupport";
            this.Menu_ContactSupport.Size = new System.Drawing.Size(98, 22);
            this.Menu_ContactSupport.Text = "Contact Support";
            this.Menu_ContactSupport.Click += new System.EventHandler(this.Menu_ContactSupport_Click);
            this.Menu_ContactSupport.MouseEnter += new System.EventHandler(this.Menu_ContactSupport_MouseEnter);
            this.Menu_ContactSupport.MouseLeave += new System.EventHandler(this.Menu_ContactSupport_MouseLeave);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // Menu_Exit
            // 
            this.Menu_Exit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Menu_Exit.Name = "Menu_Exit";
            this.Menu_Exit.Size = new System.Drawing.Size(29, 22);
            this.Menu_Exit.Text = "Exit";
            this.Menu_Exit.Click += new System.EventHandler(this.Menu_Exit_Click);
            this.Menu_Exit.MouseEnter += new System.EventHandler(this.Menu_Exit_MouseEnter);
            this.Menu_Exit.MouseLeave += new System.EventHandler(this.Menu_Exit_MouseLeave);
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar,
            this.progressPercentLabel,
            this.progressStatusLabel});
            this.statusBar.Location = new System.Drawing.Point(0, 628);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(1000, 22);
            this.statusBar.TabIndex = 6;
            this.statusBar.Text = "statusBar";
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(200, 16);
            this.progressBar.Visible = false;
            // 
            // progressPercentLabel
            // 
            this.progressPercentLabel.Name = "progressPercentLabel";
            this.progressPercentLabel.Size = new System.Drawing.Size(30, 17);
            this.progressPercentLabel.Text = "0 %";
            this.progressPercentLabel.Visible = false;
            // 
            // progressStatusLabel
            // 
            this.progressStatusLabel.Name = "progressStatusLabel";
            this.progressStatusLabel.Size = new System.Drawing.Size(985, 17);
            this.progressStatusLabel.Spring = true;
            this.progressStatusLabel.Text = "Ready";
            this.progressStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imagePanel
            // 
            this.imagePanel.BackColor = System.Drawing.Color.SteelBlue;
            this.imagePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.imagePanel.Location = new System.Drawing.Point(0, 49);
            this.imagePanel.Name = "imagePanel";
            this.imagePanel.Size = new System.Drawing.Size(1000, 40);
            this.imagePanel.TabIndex = 2;
            this.imagePanel.MouseEnter += new System.EventHandler(this.imagePanel_MouseEnter);
            this.imagePanel.MouseLeave += new System.EventHandler(this.imagePanel_MouseLeave);
            // 
            // folderTree
            // 
            this.folderTree.CheckBoxes = true;
            this.folderTree.Dock = System.Windows.Forms.DockStyle.Left;
            this.folderTree.HideSelection = false;
            this.folderTree.ImageKey = "Folders.ico";
            this.folderTree.ImageList = this.mainImages;
            this.folderTree.Location = new System.Drawing.Point(0, 89);
            this.folderTree.Name = "folderTree";
            this.folderTree.SelectedImageKey = "Folders.ico";
            this.folderTree.ShowNodeToolTips = true;
            this.folderTree.Size = new System.Drawing.Size(240, 539);
            this.folderTree.TabIndex = 3;
            this.folderTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.folderTree_AfterCheck);
            this.folderTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTree_AfterSelect);
            this.folderTree.MouseEnter += new System.EventHandler(this.folderTree_MouseEnter);
            this.folderTree.MouseLeave += new System.EventHandler(this.folderTree_MouseLeave);
            // 
            // mainImages
            // 
            this.mainImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.mainImages.ImageSize = new System.Drawing.Size(16, 16);
            this.mainImages.TransparentColor = System.Drawing.Color.Transparent;
            // blank placeholders until the art is added
            this.mainImages.Images.Add("Outlook.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Inbox.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Outbox.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("SentItems.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("drafts.gif", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("JunkEmail.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("DeletedItems.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Contacts.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Journals.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Notes.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Tasks.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Calendar.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("SearchFolders.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Folders.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("Groups.ico", new System.Drawing.Bitmap(16, 16));
            this.mainImages.Images.Add("icon2.ico", new System.Drawing.Bitmap(16, 16));
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(240, 89);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 539);
            this.splitter1.TabIndex = 4;
            this.splitter1.TabStop = false;
            // 
            // ContenttableLayoutPanel
            // 
            this.ContenttableLayoutPanel.ColumnCount = 1;
            this.ContenttableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ContenttableLayoutPanel.Controls.Add(this.panelForContent, 0, 0);
            this.ContenttableLayoutPanel.Controls.Add(this.MsgPrevPanel, 0, 1);
            this.ContenttableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContenttableLayoutPanel.Location = new System.Drawing.Point(244, 89);
            this.ContenttableLayoutPanel.Name = "ContenttableLayoutPanel";
            this.ContenttableLayoutPanel.RowCount = 2;
            this.ContenttableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ContenttableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ContenttableLayoutPanel.Size = new System.Drawing.Size(756, 539);
            this.ContenttableLayoutPanel.TabIndex = 5;
            // 
            // panelForContent
            // 
            this.panelForContent.Controls.Add(this.contentGrid);
            this.panelForContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelForContent.Location = new System.Drawing.Point(3, 3);
            this.panelForContent.Name = "panelForContent";
            this.panelForContent.Size = new System.Drawing.Size(750, 263);
            this.panelForContent.TabIndex = 0;
            // 
            // contentGrid
            // 
            this.contentGrid.AllowUserToAddRows = false;
            this.contentGrid.AllowUserToDeleteRows = false;
            this.contentGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.contentGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.contentGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.contentGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentGrid.Location = new System.Drawing.Point(0, 0);
            this.contentGrid.MultiSelect = false;
            this.contentGrid.Name = "contentGrid";
            this.contentGrid.ReadOnly = true;
            this.contentGrid.RowHeadersVisible = false;
            this.contentGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.contentGrid.Size = new System.Drawing.Size(750, 263);
            this.contentGrid.TabIndex = 0;
            this.contentGrid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.contentGrid_CellPainting);
            this.contentGrid.RowStateChanged += new System.Windows.Forms.DataGridViewRowStateChangedEventHandler(this.contentGrid_RowStateChanged);
            this.contentGrid.MouseEnter += new System.EventHandler(this.contentGrid_MouseEnter);
            this.contentGrid.MouseLeave += new System.EventHandler(this.contentGrid_MouseLeave);
            // 
            // MsgPrevPanel
            // 
            this.MsgPrevPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MsgPrevPanel.Location = new System.Drawing.Point(3, 272);
            this.MsgPrevPanel.Name = "MsgPrevPanel";
            this.MsgPrevPanel.Size = new System.Drawing.Size(750, 264);
            this.MsgPrevPanel.TabIndex = 1;
            // 
            // scanThread
            // 
            this.scanThread.WorkerReportsProgress = true;
            this.scanThread.WorkerSupportsCancellation = true;
            this.scanThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.scanThread_DoWork);
            this.scanThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.scanThread_RunWorkerCompleted);
            // 
            // exportThread
            // 
            this.exportThread.WorkerReportsProgress = true;
            this.exportThread.WorkerSupportsCancellation = true;
            this.exportThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.exportThread_DoWork);
            this.exportThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.exportThread_RunWorkerCompleted);
            // 
            // exportThreadAsEML
            // 
            this.exportThreadAsEML.WorkerReportsProgress = true;
            this.exportThreadAsEML.WorkerSupportsCancellation = true;
            this.exportThreadAsEML.DoWork += new System.ComponentModel.DoWorkEventHandler(this.exportThreadAsEML_DoWork);
            this.exportThreadAsEML.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.exportThreadAsEML_RunWorkerCompleted);
            // 
            // exportThreadAsMSG
            // 
            this.exportThreadAsMSG.WorkerReportsProgress = true;
            this.exportThreadAsMSG.WorkerSupportsCancellation = true;
            this.exportThreadAsMSG.DoWork += new System.ComponentModel.DoWorkEventHandler(this.exportThreadAsMSG_DoWork);
            this.exportThreadAsMSG.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.exportThreadAsMSG_RunWorkerCompleted);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Controls.Add(this.ContenttableLayoutPanel);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.folderTree);
            this.Controls.Add(this.imagePanel);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.mainToolBar);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Outlook PST Viewer -  FREEWARE ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.mainToolBar.ResumeLayout(false);
            this.mainToolBar.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.ContenttableLayoutPanel.ResumeLayout(false);
            this.panelForContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.contentGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openPSTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.Panel imagePanel;
        private System.Windows.Forms.ToolStrip mainToolBar;
        private System.Windows.Forms.TreeView folderTree;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.ToolStripButton Menu_OpenPST;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton Menu_Exit;
        private System.Windows.Forms.ImageList mainImages2;
        private System.ComponentModel.BackgroundWorker scanThread;
        private System.ComponentModel.BackgroundWorker exportThread;
        private System.Windows.Forms.ToolStripProgressBar progressBar;
        private System.Windows.Forms.ToolStripStatusLabel progressPercentLabel;
        private System.Windows.Forms.ToolStripStatusLabel progressStatusLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton Menu_ContactSupport;
        private System.Windows.Forms.ToolStripButton Menu_Close;
        private System.Windows.Forms.ImageList mainImages;
        private System.ComponentModel.BackgroundWorker exportThreadAsEML;
        private System.ComponentModel.BackgroundWorker exportThreadAsMSG;
        private System.Windows.Forms.ToolStripMenuItem openScanToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem saveScanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recoverAsEMLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recoverAsMSGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutUsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpContentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem visitWebsiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contactToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkPrerequisiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton Menu_OpenScan;
        private System.Windows.Forms.ToolStripButton Menu_ExportPST;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripButton Menu_ExportAsEML;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton Menu_ExportAsMSG;
        private System.Windows.Forms.ToolStripButton Menu_SaveScan;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton Menu_Help;
        private System.Windows.Forms.TableLayoutPanel ContenttableLayoutPanel;
        private System.Windows.Forms.DataGridView contentGrid;
        private System.Windows.Forms.Panel MsgPrevPanel;
        private System.Windows.Forms.Panel panelForContent;
    }
}
