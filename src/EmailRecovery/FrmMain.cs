/*
 * Main window of a PST viewer and recovery tool. Opening a PST runs PSTReaderManager on
 * scanThread; the recovered folders then fill a checkbox tree, and selecting a folder lists its
 * items in contentGrid with a preview of one email below. Checked folders can be exported to a new
 * PST through RDO (exportThread) or to EML or MSG files (exportThreadAsEML, exportThreadAsMSG),
 * and a scan can be saved to or loaded from a file. The workers and the UI thread share the static
 * reader, m_strDisplayMsg for the outcome text, m_bWorkInProgressFlag as the busy gate, and the
 * m_iTotalItems and m_iExportedItems counters. A scan must exist before export, and
 * totalSelectedItems must run before each export walk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using log4net;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PrinoVex.Recovery;
using PrinoVex.Gadgets;
using PrinoVex.Recovery.Email;
using Redemption;

namespace EmailRecovery
{
    public partial class FrmMain : Form
    {
        #region Constants
        
        /// <summary>
        /// Written by saveScan as the first object of every scan file and compared by loadScan
        /// before the reader is read. If this number changes, files written with the old number are
        /// rejected with a rescan message.
        /// </summary>
        private const int VERSION = 1;
        
        #endregion
        
        #region Variables
        
        /// <summary>
        /// Caption for most alerts and the prefix of the window title. browse and FrmMain_Load
        /// build Text from it, and imagePanel_MouseEnter puts it in the status hint.
        /// </summary>
        private string m_AppName = "Outlook PST Viewer -  FREEWARE ";
        
        //Recovered Item counter
        private PrinoVex.Recovery.Email.Folder m_SelectedFolder;
		/// <summary>
		/// Sum of TotalRecoverableEmails over the checked folders. Each export DoWork resets it to
		/// zero and totalSelectedItems rebuilds it before the walk starts, because the item
		/// exporters divide by it to get percent progress.
		/// </summary>
		private int m_iTotalItems = 0;
		/// <summary>
		/// Counts item indexes visited during an export, including indexes that GetItem cannot
		/// read, so progress advances even over unreadable items. It is reset to zero alongside
		/// m_iTotalItems at the start of each export.
		/// </summary>
		private int m_iExportedItems = 0;
		//Recovered Item counter
		
		//Export Item Options
		private int m_iExportAsOption;
		/// <summary>
		/// Together with m_iExportAsOption this holds the file format for the EML and MSG
		/// exporters. The two DoWork methods set them just before the walk: olRFC822 with ".eml",
		/// or olMSG with ".msg".
		/// </summary>
		private string m_strExportAsExtension;
		
		//Path Of PST File
		private string m_StrFilePath = null;
        /// <summary>
        /// Target PST path taken from the save dialog in exportAsPST and read by
        /// exportThread_DoWork on the worker thread, so it must be set before RunWorkerAsync.
        /// </summary>
        private string m_StrExportFilePath = null;
        /// <summary>
        /// Folder picked in the EML or MSG folder dialog. The DoWork methods create a timestamped
        /// root directory inside it, and every exported file goes under that root.
        /// </summary>
        private string m_StrExportFolderPath = null;
        
        //Export Folder Path
		private string m_strExportRootDir;
		//Export Folder Path
		

		private string m_strTempPSTFilePath;
		/// <summary>
		/// Set once a scan has been opened or loaded, and cleared by closeToolStripMenuItem_Click.
		/// Save Scan and all three export commands refuse to run while it is false.
		/// </summary>
		private bool m_bRecoverFlag;
		/// <summary>
		/// Busy gate. It is set before a worker starts and cleared by that worker's completed
		/// handler or by close, and most commands refuse to run while it is set.
		/// contentGrid_RowStateChanged also sets it briefly to keep preview updates from
		/// re-entering.
		/// </summary>
		private bool m_bWorkInProgressFlag;
		/// <summary>
		/// Set while populateData fills the grid, so that a second AfterSelect during that time
		/// returns at once instead of rebuilding the grid in the middle of a fill.
		/// </summary>
		private bool m_bPopulatingItems;
		// To Show Info On Prompt Bar
		private string m_strDisplayMsg;
		// To Show Info On Prompt Bar
		// To Show Info On Prompt Bar
		private string m_strPopulateMsg;
		// To Show Info On Prompt Bar

        private System.Data.DataTable m_ListViewTbl;
        /// <summary>
        /// Inbox of the temporary PST store created by the EML and MSG workers. Every item,
        /// whatever its type, is created here as an RDO object only so that it can be written out
        /// with SaveAs.
        /// </summary>
        private RDOFolder m_objInboxFolder;

        #endregion

        #region Constructor
        /// <summary>
        /// Static, so it is shared by every FrmMain instance and created when the type is first
        /// used.
        /// </summary>
        internal static PSTReader32Bit pstReaderObj = new PSTReader32Bit();
        /// <summary>
        /// Current reader, shared as a static. It is null until a scan succeeds or a scan file
        /// loads. scanThread_DoWork closes the previous reader and replaces it with the out value
        /// of CheckFileFormat, and openScanToolStripMenuItem_Click swaps in a loaded one.
        /// </summary>
        internal static PSTReaderManager pstReaderGenericObj = null;

        #endregion

        #region constructor
		/// <summary>
		/// Construction order matters. The splash screen blocks for about three seconds and the
		/// prerequisite check runs before any designer control exists. InitializeComponent must
		/// come before initUserControl, because that method places the preview control in
		/// MsgPrevPanel.
		/// </summary>
		public FrmMain()
		{
		    // Splash Screen
		    doSplash();

			// Check Prerequisites
			checkPrerequisite(true);
			InitializeComponent();
			MSGPreview objmsgPreview = new MSGPreview();
			initUserControl(ref objmsgPreview);

		}

		//get the pst file path from browse file dialog box
		private bool browse()
		{
		    // Asks for a .pst file. On OK it stores the path in m_StrFilePath and sets the window
		    // title; on cancel it returns false and leaves m_StrFilePath as it was.
		    OpenFileDialog objfd = new OpenFileDialog();
		    objfd.Title = "Open File";
		    objfd.Filter = "MS Outlook files (*.pst)|*.pst";
		    objfd.FilterIndex = 1;
		    objfd.RestoreDirectory = true;

		    // Only the OK result continues. Any other dialog result goes straight to the final
		    // return false.
		    if (objfd.ShowDialog() == DialogResult.OK)
		    {
		        m_StrFilePath = objfd.FileName;

		        // Check For Empty File
		        if (string.IsNullOrEmpty(m_StrFilePath))
		        {
		            // Guards against an empty file name from the dialog; the caller then skips
		            // close and scan.
		            Util.ShowAlert(m_AppName, "Please select proper file");
		            return false;
		        }
                // Both version branches set the same title, made of the text after the last
                // backslash. For example, a path ending in "\\mail\\old.pst" gives the title
                // m_AppName + " : old.pst".
                if (Util.IsFullVersion())
                {
                    Text = m_AppName + " : " + m_StrFilePath.Substring(m_StrFilePath.LastIndexOf('\\') + 1);
                }
                else
                {
                    Text = m_AppName + " : " + m_StrFilePath.Substring(m_StrFilePath.LastIndexOf('\\') + 1);
                }
		        return true;
		    }
            // Reached when the dialog is cancelled; openPSTToolStripMenuItem_Click then does
            // nothing further.
            return false;
		}
		#endregion

		#region PST Recovery
		/* recover item by PST Recovery */
		private bool recover()
		{
		    // Disable All Controls
		    disableAllControls();

		    // Show Prompt if PST file is not complete
		    progressBar.Visible = true;
		    // recover turns on the progress display and starts scanThread, then returns true at
		    // once. The scan's result only reaches the user later, through m_strDisplayMsg in
		    // scanThread_RunWorkerCompleted.
		    progressPercentLabel.Visible = true;
		    progressStatusLabel.Text = "Opening PST file...";

		    // Unsubscribing before subscribing leaves exactly one ProgressChanged handler however
		    // many scans have run, so each report moves the bar once.
		    scanThread.ProgressChanged -= scanThread_ProgressChanged;
		    scanThread.ProgressChanged += scanThread_ProgressChanged;
		    // RunWorkerAsync throws if the worker is already busy. openPSTToolStripMenuItem_Click
		    // refuses to start while m_bWorkInProgressFlag is set, and it calls close first, which
		    // cancels a running scan.
		    scanThread.RunWorkerAsync();
		    return true;

		}

		/// <summary>
		/// Runs on the worker thread. Any previous reader is closed first, so that only one file is
		/// held open before CheckFileFormat replaces the static reference.
		/// </summary>
		private void scanThread_DoWork(Object sender, DoWorkEventArgs e)
		{
		    // On the first scan there is no reader yet, so nothing is closed.
		    if (pstReaderGenericObj != null)
		    {
		        pstReaderGenericObj.Close();
		    }

		    // Check PST File validity
		    if (!PSTReaderManager.CheckFileFormat(m_StrFilePath, out pstReaderGenericObj) || pstReaderGenericObj == null)
		    {
		        // A failed format check takes its reason from the static
		        // PSTReaderManager.m_RecoveryError. The completed handler then calls populateTree,
		        // which works with whatever reader the out parameter left behind.
		        m_strDisplayMsg = "Failed to open " + PSTReaderManager.m_RecoveryError;
		        return;
		    }

            //subscribe to events
            pstReaderGenericObj.ItemFound += new PSTReaderManager.OnItemFound(pstReaderObj_ItemFound);

            //open pst file for reading
            if (pstReaderGenericObj.Open(m_StrFilePath, false, true))
            {
                // Show Status Message
                m_strDisplayMsg = "PST File located at " + m_StrFilePath + " opened successfully.";
            }
            else
            {
                // A false result from Open means either a user abort or a failure. Stop is set by
                // closeToolStripMenuItem_Click while the scan runs, and it is cleared here so the
                // same reader can be opened again.
                if (pstReaderGenericObj.Stop)
                {
                    // The abort message is shown by the completed handler, and the return skips
                    // the generic failure text below.
                    m_strDisplayMsg = "Opening aborted by user";
                    // Reset Stop Flag
                    pstReaderGenericObj.Stop = false;
                    return;
                }

                // Show Error Message
                m_strDisplayMsg = "Failed to open" + pstReaderGenericObj.RecoveryError;
            }

		}

		/// <summary>
		/// Called by the reader during Open on the worker thread. It reports only when the
		/// percentage is above the bar's current value, so repeated callbacks at the same
		/// percentage make no extra UI updates. BytesRead is not used.
		/// </summary>
		private void pstReaderObj_ItemFound(int Percentage, long BytesRead)
		{
			// This compares against the bar's last displayed value, which lowers the report rate
			// to at most one per percentage step.
			if (Percentage > progressBar.Value)
				this.scanThread.ReportProgress(Percentage);
		}

		/// <summary>
		/// Runs on the UI thread. Values of 100 or more are clamped, because the bar keeps its
		/// default Maximum of 100 and ProgressBar.Value throws outside the Minimum to Maximum
		/// range.
		/// </summary>
		private void scanThread_ProgressChanged(Object sender, ProgressChangedEventArgs e)
		{
			// Clamping branch: the bar shows exactly 100 and the label shows "100 %".
			if (e.ProgressPercentage >= 100)
			{
				progressBar.Value = 100;
				progressPercentLabel.Text = "100 %";
			}
			else
			{
				// Values from 0 to 99 are shown unchanged, for example 42 gives "42 %".
				progressBar.Value = e.ProgressPercentage;
				progressPercentLabel.Text = e.ProgressPercentage.ToString() + " %";
			}
		}

		/// <summary>
		/// populateTree runs first because it may replace m_strDisplayMsg with the corrupt-file
		/// text, and that text is what gets shown. The modal alert then holds the bar at 100 until
		/// the user dismisses it.
		/// </summary>
		private void scanThread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
			// The tree is rebuilt even after a failed open. When the reader is null, populateTree
			// returns without touching the tree.
			populateTree();

			//Show Message Status
			progressBar.Value = 100;
			progressPercentLabel.Text = "100 %";
			progressStatusLabel.Text = m_strDisplayMsg;
			Util.ShowAlert(m_AppName, m_strDisplayMsg);

			// After the alert the bar and labels go back to their idle values, ready for the next
			// job.
			progressBar.Value = 0;
			progressPercentLabel.Text = "0 %";
			progressStatusLabel.Text = "Ready";

			//Hide Start Prompt
			progressBar.Visible = false;
			progressPercentLabel.Visible = false;
			// The status label stays visible because the hover hint handlers keep writing to it.
			progressStatusLabel.Visible = true;

			// Enable All Controlls
			if (m_bWorkInProgressFlag)
			{  enableAllControls(); }
			// Controls are re-enabled only if the flag is still set. populateTree clears the flag
			// and closes the file when it finds no folders, and in that case the controls stay
			// disabled.
			m_bWorkInProgressFlag = false;
		}


		/// <summary>
		/// Populate Folder Tree of PST file
		/// </summary>
		private void populateTree()
		{
		    // Finds the top of the IPM subtree among the children of the reader's IPM root. It
		    // matches either by the name "Top of Personal Folders" or by folder id 32802 under
		    // NID_ROOT_FOLDER. Failing that, it takes a "Root - Mailbox" child (id 8354) and then
		    // that child's "IPM_SUBTREE" child (id 8514).
		    Folder subFolder = null;
		    Folder ipmRootFolder = null;

		    Folder topOfIPM = null;

		    Folder mailBox = null;

		    int i = 0;

		    // Without a reader the existing tree is left as it is; this happens, for example,
		    // after an unreadable scan file.
		    if (pstReaderGenericObj == null)
		    {
		        return;
		    }
		    // GetIPMRoot may leave ipmRootFolder null, and the loop condition checks for that
		    // before using it.
		    pstReaderGenericObj.GetIPMRoot(out ipmRootFolder);

		    // GetFolder is called before the bound check, and the loop ends at the first index
		    // GetFolder cannot read, so folders after a gap are not examined.
		    for (;ipmRootFolder != null 
                && ipmRootFolder.GetFolder(i, out subFolder) 
                && i < ipmRootFolder.TotalRecoverableSubfolders; i++)
		    {
		        // A personal-folders top is used directly. The break also leaves subFolder
		        // pointing at the same folder, which rootNode.Text relies on below.
		        if (subFolder != null && ((subFolder.Name == "Top of Personal Folders") || (subFolder.FolderID == 32802 && subFolder.ParentID == MAPI.NID.NID_ROOT_FOLDER)))
		        {
		            topOfIPM = subFolder;
		            break;
		        }
		        // A mailbox root is not the top yet; its IPM_SUBTREE child is searched for in the
		        // next loop.
		        if (subFolder != null && (subFolder.Name == "Root - Mailbox" || (subFolder.FolderID == 8354 && subFolder.ParentID == MAPI.NID.NID_ROOT_FOLDER)))
		        {
		            mailBox = subFolder;
		            break;
		        }

		    }
		    // The mailbox path runs only when the first loop stopped on a mailbox root instead of
		    // a personal-folders top.
		    if (mailBox != null)
		    {
		        i = 0;
		        for (; mailBox != null && mailBox.GetFolder(i, out subFolder) && i < mailBox.TotalRecoverableSubfolders; i++)
		        {

		            // The id check requires parent id 8354, the same id matched for the mailbox
		            // root above.
		            if (subFolder != null && ((subFolder.Name == "IPM_SUBTREE" || (subFolder.FolderID == 8514 && subFolder.ParentID == 8354))))
		            {
		                topOfIPM = subFolder;
		                break;
		            }
		        }
		    }
            

            // Clear Folders    
		    folderTree.Nodes.Clear();
            
		    //EMails
		    MSGPreview objmsgPreview = new MSGPreview();
		    // The preview pane is reset to an empty control so that no email from the previous
		    // file remains visible.
		    initUserControl(ref objmsgPreview);
		    // Populate Tree
		    TreeNode rootNode = folderTree.Nodes.Add("Top of Personal Folders", "Top of Personal Folders", "Outlook.ico", "Outlook.ico");
		    // If no top folder was found, the root keeps its default text and a null Tag.
		    // populateData then shows nothing for it, and addFolder adds no children.
		    if (topOfIPM != null)
		    {
		        // subFolder is the loop variable that the break left on the matched folder, so
		        // this is the top folder's own name.
		        rootNode.Text = subFolder.Name;
		        rootNode.Tag = topOfIPM;
		    }
		    rootNode.ToolTipText = "Top of Personal Folders";

		    // With a null folder, addFolder returns true without adding anything, which leaves
		    // only the bare root node.
		    addFolder(topOfIPM, rootNode);
		    // The root is expanded so the first level is visible; the whole tree is then sorted
		    // alphabetically.
		    rootNode.Expand();

		    //Sort Folder Tree
		    rootNode.TreeView.Sort();

		    // Checking the root raises folderTree_AfterCheck, which checks each child, and each
		    // child raises it again. The whole tree therefore starts out checked, and by default
		    // an export takes everything.
		    rootNode.Checked = true;

            //Warn If There Is No Data
		    if (rootNode.Nodes.Count == 0 && m_strDisplayMsg == "PST File located at " + m_StrFilePath + " opened successfully.")
		    {
		        // A successful open that yields no folders is treated as corruption. The check
		        // compares against the exact success text built in scanThread_DoWork, so the two
		        // strings must stay identical.
		        m_strDisplayMsg = "Fail to open : File is highly corrupted Or File is not a valid PST file, Please contact online support for assistance.";
		        // The flag is cleared before the close call, so close does not ask whether to
		        // cancel work in progress. Close clears the tree and disables the controls.
		        m_bWorkInProgressFlag = false;
		        closeToolStripMenuItem_Click(new object(), new EventArgs());
		    }

		}

		/// <summary>
		/// Recursive Function to populate folder tree
		/// </summary>
		/// <param name="p_ParentFolderObj"> Folder Object</param>
		/// <param name="parentNode"> TreeNode Object</param>
		/// <returns>True on success ,False on failure</returns>
		private bool addFolder(Folder p_ParentFolderObj, TreeNode parentNode)
		{
		    // Depth-first: each readable subfolder becomes a child node with a decoded name, its
		    // Folder object goes into Tag, and the method recurses. The decoding order matters,
		    // with "%25" last: "A%2FB" shows "A/B", while "%252F" becomes "%2F" and not "/". Any
		    // exception returns false, and callers ignore that result.
		    Folder subFolder;

		    try
		    {
		        int i = 0;
		        string imageTag;
		        TreeNode childNode;

		        for (;p_ParentFolderObj != null
                    && p_ParentFolderObj.GetFolder(i, out subFolder) 
                    && i < p_ParentFolderObj.TotalRecoverableSubfolders; i++)
		        {
		            subFolder.TotalRecoverableEmails.ToString();

		            if (subFolder != null)
		            {
		                imageTag = "";
		                // The image key decides both the tree icon and, later, the grid column
		                // layout in printDataGridHeader.
		                imageTag = getFolderImageTag(subFolder);
		                // The decoded name serves as both the node key and its text. Sibling
		                // folders with the same name therefore share a key but remain separate
		                // nodes.
		                childNode = parentNode.Nodes.Add(subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%")
		                    , subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%"), imageTag, imageTag);
		                //Clear Child Nodes
		                childNode.Nodes.Clear();
		                // Tag holds the recovered Folder. populateData, totalSelectedItems and the
		                // three export walks all cast it back, and a null Tag makes them return
		                // false for that node.
		                childNode.Tag = subFolder;
		                childNode.ToolTipText = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%");
		                // Recursing before the next sibling means a deep tree is built one full
		                // branch at a time.
		                addFolder(subFolder, childNode);
		            }
		        }

		        return true;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		}
		/// <summary>
		/// To Get Image Key For A Folder
		/// </summary>
		/// <param name="p_folderObj">folder Object</param>
		/// <returns>return image key of folder</returns>
		private static string getFolderImageTag(Folder p_folderObj)
		{
		    // Chooses an icon key in two steps. Exact, case-sensitive display names come first;
		    // then the folder's DefaultFolderType; anything else gets Folders.ico. For example,
		    // "Inbox" gives Inbox.ico, while a folder named "Projects" of type IPF.Task gives
		    // Tasks.ico.
		    var folderName = p_folderObj.Name;
		    string folderType;
		    string imageTag = "";
		    switch (folderName)   /* Special Case*/
		        {
		        case "Inbox":
		            imageTag = "Inbox.ico";
		            break;
		        case "Outbox":
		            imageTag = "Outbox.ico";
		            break;
		        case "Sent Items":
		            imageTag = "SentItems.ico";
		            break;
		        case "Drafts":
		            imageTag = "drafts.gif";
		            break;
		        case "Junk E-mail":
		            imageTag = "JunkEmail.ico";
		            break;
		        case "Deleted Items":
		            imageTag = "DeletedItems.ico";
		            break;
		        case "Contacts":
		            imageTag = "Contacts.ico";
		            break;
		        case "Journal":
		            imageTag = "Journals.ico";
		            break;
		        case "Notes":
		            imageTag = "Notes.ico";
		            break;
		        case "Tasks":
		            imageTag = "Tasks.ico";
		            break;
		        case "Calendar":
		            imageTag = "Calendar.ico";
		            break;
		        case "Search Root":
		            imageTag = "SearchFolders.ico";
		            break;
		        default:
		            // Determine Folder Image key from folder Type
		            folderType = p_folderObj.DefaultFolderType;

		            // Only reached for names not listed above, so a custom folder still gets a
		            // typed icon and a matching grid layout.
		            switch (folderType)    // Simple Cases
		                {
		                case "IPF.Note":
		                    imageTag = "Folders.ico";
		                    break;
		                case "IPF.Contact":
		                    imageTag = "Contacts.ico";
		                    break;
		                case "IPF.Journal":
		                    imageTag = "Journals.ico";
		                    break;
		                case "IPF.StickyNote":
		                    imageTag = "Notes.ico";
		                    break;
		                case "IPF.Task":
		                    imageTag = "Tasks.ico";
		                    break;
		                case "IPF.Appointment":
		                    imageTag = "Calendar.ico";
		                    break;
		                default:
		                    // An unknown or empty type falls back to the generic folder icon,
		                    // which gives the email column layout.
		                    imageTag = "Folders.ico";
		                    break;
		            }
		            break;

		    }
		    return imageTag;
		}


		#endregion

		#region PST Export
		/* Export as PST*/
		/// <summary>
		/// Export Recovered Item as PST
		/// </summary>
		private void exportAsPST()
		{
		    //Check Item To Recover
		    TreeNode rootNode;
		    try
		    {
		        // An empty tree makes Nodes[0] throw. The catch below turns that into a silent
		        // return with no message.
		        rootNode = folderTree.Nodes[0];
		        // Export goes ahead if the root is checked or if any descendant is checked;
		        // otherwise the user is told to select a folder.
		        if (!rootNode.Checked && !checkAnySelectedNode(rootNode))
		        {
		            Util.ShowAlert("PrinoVex Outlook Recovery", "Pls select a folder to export");
		            return;
		        }
		    }
		    catch (Exception)
		    {
		        return;
		    }

		    // Save In Format
		    SaveFileDialog objfd = new SaveFileDialog();
		    // AddExtension with DefaultExt ensures the chosen name ends in .pst even if the user
		    // typed none.
		    objfd.DefaultExt = "pst";
		    objfd.Filter = "MS Outlook file(*.pst)|*.pst";
		    objfd.AddExtension = true;
		    objfd.RestoreDirectory = true;
		    objfd.Title = "Export File";
		    
		    // A cancelled dialog leaves all flags untouched and only disposes the dialog.
		    if (objfd.ShowDialog() == DialogResult.OK)
		    {
		        // Set Flags
		        m_bWorkInProgressFlag = true;

		        // Disable All Controls
		        disableAllControls();

		        // Re-subscribing after removal keeps a single ProgressChanged handler across
		        // repeated exports.
		        exportThread.ProgressChanged -= exportThread_ProgressChanged;
		        exportThread.ProgressChanged += exportThread_ProgressChanged;
		        progressBar.Visible = true;
		        progressPercentLabel.Visible = true;
		        progressStatusLabel.Text = "Recovering PST file...";

		        // The path must be stored before RunWorkerAsync because the worker reads it. The
		        // display message is cleared as well, since the worker reports success only if the
		        // message is still empty after the walk.
		        m_StrExportFilePath = objfd.FileName;

		        //Clear Message
		        m_strDisplayMsg = "";

		        //Start Thread 
		        exportThread.RunWorkerAsync();
		    }
		    // The dialog is disposed on both paths; the worker reads only the stored path, not the
		    // dialog.
		    objfd.Dispose();
		    objfd = null;
		}

		/// <summary>
		/// Count items of the selected folders
		/// </summary>
		/// <param name="parentNode"></param>
		/// <returns>true : Node is selected , false : node is not selected</returns>
		private Boolean totalSelectedItems(TreeNode parentNode)
		{
		    // Recursively adds TotalRecoverableEmails of each checked node that has a Folder tag,
		    // and descends only into children that are checked or have a checked descendant. For
		    // example, a checked Inbox with 40 items plus a checked Archive with 10 items under an
		    // unchecked Sent gives 50. The cancellation test reads exportThread even when EML or
		    // MSG export calls this.
		    try
		    {
		        if (parentNode == null) return false;

		        Folder p_ParentFolderObj = (Folder) parentNode.Tag;

		        TreeNode childNode = null;

		        if (p_ParentFolderObj == null) return false;

		        //Write Folder If Selected
		        if (parentNode.Checked)
		        {
		            // Item counts come from the folder's recoverable total, not from items
		            // actually readable, so progress can end below 100.
		            m_iTotalItems = m_iTotalItems + p_ParentFolderObj.TotalRecoverableEmails;
		        }

		        // The loop stops early only if exportThread has a pending cancellation.
		        for (int i = 0;
                    !exportThread.CancellationPending && (parentNode.Nodes.Count > 0 && i < parentNode.Nodes.Count); i++)
		        {
		            childNode = parentNode.Nodes[i];

		            // Unchecked branches with no checked descendants are skipped entirely.
		            if (childNode.Checked || checkAnySelectedNode(childNode))
		            {
		                totalSelectedItems(childNode);
		            }
		        }
		        return true;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		}

		/// <summary>
		///  Recrusively Read Single Folder And Export 
		/// </summary>
		/// <param name="parentNode">Parent Node</param>
		/// <param name="p_ParentDirInfoObj">Target Folder Information Object</param>
		/// <returns></returns>
		private Boolean ExportNodeAsEML(TreeNode parentNode, DirectoryInfo p_ParentDirInfoObj)
		{
		    // Mirrors the checked tree as directories. The items of a checked node are written
		    // into p_ParentDirInfoObj, and each selected child gets a subdirectory named after its
		    // decoded folder name. A decoded "/" or "\\" in a name acts as a path separator, so
		    // "A/B" creates A and then B inside it.
		    try
		    {
		        if (parentNode == null || p_ParentDirInfoObj == null) return false;

		        Folder p_ParentFolderObj = (Folder) parentNode.Tag;
		        Folder subFolder;

		        TreeNode childNode = null;

		        if (p_ParentFolderObj == null) return false;

		        //Write Folder If Selected
		        if (parentNode.Checked)
		        {
		            // Items of this folder are written before its subfolders are visited.
		            exportAllItemsAsEML(p_ParentDirInfoObj, p_ParentFolderObj);
		        }

		        //Write SubFolder
		        for (int i = 0;
                    !exportThreadAsEML.CancellationPending && (parentNode.Nodes.Count > 0 && i < parentNode.Nodes.Count); i++)
		        {
		            childNode = parentNode.Nodes[i];

		            if (childNode.Checked || checkAnySelectedNode(childNode))
		            {
		                subFolder = (Folder) childNode.Tag;

		                //Create Target Directory
		                if (subFolder != null)
		                {
		                    DirectoryInfo targetDir = null;
		                    string targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%");
		                    // j is incremented before it is compared, so there are at most 50
		                    // attempts. The first uses the plain name; after a failure the name
		                    // becomes "Name_1", then "Name_2", and so on up to "Name_49".
		                    for (int j = 0; targetDir == null && j++ < 50;)
		                    {
		                        try
		                        {
		                            // Directory.CreateDirectory returns the existing directory
		                            // when one is already there. A folder with the same name
		                            // therefore merges into it, and only real errors such as
		                            // invalid characters lead to retries.
		                            targetDir = Directory.CreateDirectory(p_ParentDirInfoObj.FullName + "/" + targetDirName);
		                        }
		                        catch (Exception)
		                        {
		                            if (targetDir == null)
		                            {
		                                // If all 50 attempts fail, targetDir stays null, and the
		                                // recursive call below returns false at once, skipping
		                                // that whole subtree.
		                                targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%") +
		                                                "_" + j;
		                            }
		                        }
		                    }

		                    //Export SubFolders
		                    ExportNodeAsEML(childNode, targetDir);
		                }
		            }
		        }

		        return true;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		}

		/// <summary>
		/// To Export All Item from provider folder to parameter folder
		/// </summary>
		/// <param name="p_FolderDirInfo">Directory Information Object</param>
		/// <param name="p_FolderObj">Folder Objout</param>
		private void exportAllItemsAsEML(DirectoryInfo p_FolderDirInfo, Folder p_FolderObj)
		{
		    // For each index from 0 to TotalRecoverableEmails-1, the item is read, turned by the
		    // reader into an RDO item of the same kind inside the temporary Inbox, and written
		    // with SaveAs. Files are named "Recovered Item_N" with N equal to index+1, because i
		    // is incremented inside the GetItem call. Contacts and distribution lists are written
		    // as .vcf in this exporter.
		    int i = 0;

		    int progress = 0;
		    int itemType = 0;
		    Object newItem = null;

		    // The percentage at folder entry. Reports start only after progress passes it by more
		    // than 2. For example, with 200 items in total and 50 already exported, fixProgress is
		    // 25 and the first report comes at item 56, which is 28 %. After that every item
		    // reports.
		    int fixProgress = (m_iTotalItems > 0) ? ((m_iExportedItems*100)/m_iTotalItems) : 0;

		    string exportFilePath = "";

		    // Without the temporary Inbox nothing can be converted, so the folder is skipped
		    // silently.
		    if (m_objInboxFolder == null || p_FolderDirInfo == null || p_FolderObj == null)
		        return;

		    // Cancellation is checked before each item, so an abort stops within one item.
		    while (!exportThreadAsEML.CancellationPending
                && (p_FolderObj.TotalRecoverableEmails > 0 && i < p_FolderObj.TotalRecoverableEmails))
		    {
		        newItem = null;
		        itemType = 0;
		        // The counter advances before the read, so unreadable indexes still move progress
		        // forward.
		        m_iExportedItems++;
		        progress = ((m_iExportedItems*100)/m_iTotalItems);

		        if ((progress - fixProgress) > 2)
		            exportThreadAsEML.ReportProgress(progress);

		        // The post-increment here supplies the 1-based number used in the file name below.
		        if (!p_FolderObj.GetItem(i++, out newItem, ref itemType) || newItem == null)
		            continue;

		        //if File Name Is Not Alloted
		        exportFilePath = p_FolderDirInfo.FullName + "\\Recovered Item_" + i + m_strExportAsExtension;
		        // Exceptions from a single item are swallowed, so a bad item leaves no file but
		        // does not stop the folder.
		        try
		        {
		            // Item types are taken from the reader's own type codes; a code not listed
		            // below produces no file.
		            if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL)
		            {
		                // The RDO item exists only to be serialized. SaveAs writes it to the file,
		                // and this method never calls Save on it.
		                RDOMail rdoMailItem = m_objInboxFolder.Items.Add(rdoItemType.olMailItem);
		                if (pstReaderGenericObj.EmailItemToRDOMail((EmailItem) newItem, ref rdoMailItem))
		                {
		                    rdoMailItem.Sent = true;
		                    rdoMailItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT)
		            {
		                RDOContactItem rdoContactItem = (RDOContactItem) m_objInboxFolder.Items.Add(rdoItemType.olContactItem);
		                if (pstReaderGenericObj.ContactItemToRDOCont((ContactItem) newItem, ref rdoContactItem))
		                {
		                    rdoContactItem.Sent = true;
		                    // Contacts replace the mode's extension with .vcf and are written as
		                    // vCard, so an EML export holds .vcf files for contacts.
		                    exportFilePath = p_FolderDirInfo.FullName + "\\Recovered Item_" + i + ".vcf";
		                    // olVCard is passed explicitly here in place of m_iExportAsOption.
		                    rdoContactItem.SaveAs(exportFilePath, (int) rdoSaveAsType.olVCard);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT)
		            {
		                // Appointments, notes, tasks and journal entries use the mode's format and
		                // extension.
		                RDOAppointmentItem rdoApptItem =
		                    (RDOAppointmentItem) m_objInboxFolder.Items.Add(rdoItemType.olAppointmentItem);
		                if (pstReaderGenericObj.AppointmentItemToRDOAppt((AppointmentItem) newItem, ref rdoApptItem))
		                {
		                    rdoApptItem.Sent = true;
		                    rdoApptItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE)
		            {
		                RDONoteItem rdoNoteItem = (RDONoteItem) m_objInboxFolder.Items.Add(rdoItemType.olNoteItem);
		                if (pstReaderGenericObj.NoteItemToRDONote((NoteItem) newItem, ref rdoNoteItem))
		                {
		                    rdoNoteItem.Sent = true;
		                    rdoNoteItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK)
		            {
		                RDOTaskItem rdoTaskItem = (RDOTaskItem) m_objInboxFolder.Items.Add(rdoItemType.olTaskItem);
		                if (pstReaderGenericObj.TaskItemToRDOTask((TaskItem) newItem, ref rdoTaskItem))
		                {
		                    rdoTaskItem.Sent = true;
		                    rdoTaskItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL)
		            {
		                RDOJournalItem rdoJournalItem =
		                    (RDOJournalItem) m_objInboxFolder.Items.Add(rdoItemType.olJournalItem);
		                if (pstReaderGenericObj.JournalItemToRDOJrnl((JournalItem) newItem, ref rdoJournalItem))
		                {
		                    rdoJournalItem.Sent = true;
		                    rdoJournalItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST)
		            {
		                RDODistListItem rdoDistListItem =
		                    (RDODistListItem) m_objInboxFolder.Items.Add(rdoItemType.olDistributionListItem);
		                if (pstReaderGenericObj.DistListItemToRDODistLst((DistListItem) newItem, ref rdoDistListItem))
		                {
		                    rdoDistListItem.Sent = true;
		                    // Distribution lists also go to .vcf with the vCard format, as
		                    // contacts do.
		                    exportFilePath = p_FolderDirInfo.FullName + "\\Recovered Item_" + i + ".vcf";
		                    rdoDistListItem.SaveAs(exportFilePath, (int) rdoSaveAsType.olVCard);
		                }
		            }

		        }
		        catch (Exception)
		        {
		        }
		    }
		}


		/// <summary>
		///  Recrusively Read Single Folder And Export 
		/// </summary>
		/// <param name="parentNode">Parent Node</param>
		/// <param name="p_ParentDirInfoObj">Target Folder Information Object</param>
		/// <returns></returns>
		private Boolean ExportNodeAsMSG(TreeNode parentNode, DirectoryInfo p_ParentDirInfoObj)
		{
		    // Same directory walk as ExportNodeAsEML, including the 50-attempt name suffixing, but
		    // cancellation is read from exportThreadAsMSG.
		    try
		    {
		        if (parentNode == null || p_ParentDirInfoObj == null) return false;

		        Folder p_ParentFolderObj = (Folder) parentNode.Tag;
		        Folder subFolder;

		        TreeNode childNode = null;

		        if (p_ParentFolderObj == null) return false;

		        //Write Folder If Selected
		        if (parentNode.Checked)
		        {
		            // Items are exported into this directory before its subdirectories.
		            exportAllItemsAsMSG(p_ParentDirInfoObj, p_ParentFolderObj);
		        }

		        //Write SubFolder
		        for (int i = 0;
                    !exportThreadAsMSG.CancellationPending && (parentNode.Nodes.Count > 0 && i < parentNode.Nodes.Count); i++)
		        {
		            childNode = parentNode.Nodes[i];

		            if (childNode.Checked || checkAnySelectedNode(childNode))
		            {
		                subFolder = (Folder) childNode.Tag;

		                //Create Target Directory
		                if (subFolder != null)
		                {
		                    DirectoryInfo targetDir = null;
		                    string targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%");
		                    // Attempts use the plain name first and then "Name_1" to "Name_49"; an
		                    // existing directory is reused because CreateDirectory does not fail
		                    // on it.
		                    for (int j = 0; targetDir == null && j++ < 50;)
		                    {
		                        try
		                        {
		                            targetDir = Directory.CreateDirectory(p_ParentDirInfoObj.FullName + "/" + targetDirName);
		                        }
		                        catch (Exception)
		                        {
		                            if (targetDir == null)
		                            {
		                                targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%") +
		                                                "_" + j;
		                            }
		                        }
		                    }

		                    //Export SubFolders
		                    ExportNodeAsMSG(childNode, targetDir);
		                }
		            }
		        }

		        return true;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		}

		/// <summary>
		/// To Export All Item from provider folder to parameter folder
		/// </summary>
		/// <param name="p_FolderDirInfo">Directory Information Object</param>
		/// <param name="p_FolderObj">Folder Objout</param>
		private void exportAllItemsAsMSG(DirectoryInfo p_FolderDirInfo, Folder p_FolderObj)
		{
		    // Same read, convert and SaveAs loop as exportAllItemsAsEML, with the same progress
		    // rules. Here every item type, contacts and distribution lists included, uses
		    // m_iExportAsOption and m_strExportAsExtension, so all files come out as .msg.
		    int i = 0;

		    int progress = 0;
		    int itemType = 0;
		    Object newItem = null;

		    // Percentage at folder entry; progress is reported only once it exceeds this value by
		    // more than 2.
		    int fixProgress = (m_iTotalItems > 0) ? ((m_iExportedItems*100)/m_iTotalItems) : 0;

		    string exportFilePath = "";

		    if (m_objInboxFolder == null || p_FolderDirInfo == null || p_FolderObj == null)
		        return;

		    while (!exportThreadAsMSG.CancellationPending
                && (p_FolderObj.TotalRecoverableEmails > 0 && i < p_FolderObj.TotalRecoverableEmails))
		    {
		        newItem = null;
		        itemType = 0;
		        m_iExportedItems++;
		        progress = ((m_iExportedItems*100)/m_iTotalItems);

		        if ((progress - fixProgress) > 2)
		            exportThreadAsMSG.ReportProgress(progress);

		        // A failed read or null item is skipped, but the index and counter have already
		        // advanced.
		        if (!p_FolderObj.GetItem(i++, out newItem, ref itemType) || newItem == null)
		            continue;

		        //if File Name Is Not Alloted
		        exportFilePath = p_FolderDirInfo.FullName + "\\Recovered Item_" + i + m_strExportAsExtension;
		        try
		        {
		            if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL)
		            {
		                RDOMail rdoMailItem = m_objInboxFolder.Items.Add(rdoItemType.olMailItem);
		                if (pstReaderGenericObj.EmailItemToRDOMail((EmailItem) newItem, ref rdoMailItem))
		                {
		                    rdoMailItem.Sent = true;
		                    rdoMailItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT)
		            {
		                RDOContactItem rdoContactItem =
		                    (RDOContactItem) m_objInboxFolder.Items.Add(rdoItemType.olContactItem);
		                if (pstReaderGenericObj.ContactItemToRDOCont((ContactItem) newItem, ref rdoContactItem))
		                {
		                    rdoContactItem.Sent = true;
		                    // Unlike the EML exporter, a contact keeps the .msg path and format.
		                    rdoContactItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT)
		            {
		                RDOAppointmentItem rdoApptItem =
		                    (RDOAppointmentItem) m_objInboxFolder.Items.Add(rdoItemType.olAppointmentItem);
		                if (pstReaderGenericObj.AppointmentItemToRDOAppt((AppointmentItem) newItem, ref rdoApptItem))
		                {
		                    rdoApptItem.Sent = true;
		                    rdoApptItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE)
		            {
		                RDONoteItem rdoNoteItem = (RDONoteItem) m_objInboxFolder.Items.Add(rdoItemType.olNoteItem);
		                if (pstReaderGenericObj.NoteItemToRDONote((NoteItem) newItem, ref rdoNoteItem))
		                {
		                    rdoNoteItem.Sent = true;
		                    rdoNoteItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK)
		            {
		                RDOTaskItem rdoTaskItem = (RDOTaskItem) m_objInboxFolder.Items.Add(rdoItemType.olTaskItem);
		                if (pstReaderGenericObj.TaskItemToRDOTask((TaskItem) newItem, ref rdoTaskItem))
		                {
		                    rdoTaskItem.Sent = true;
		                    rdoTaskItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL)
		            {
		                RDOJournalItem rdoJournalItem =
		                    (RDOJournalItem) m_objInboxFolder.Items.Add(rdoItemType.olJournalItem);
		                if (pstReaderGenericObj.JournalItemToRDOJrnl((JournalItem) newItem, ref rdoJournalItem))
		                {
		                    rdoJournalItem.Sent = true;
		                    rdoJournalItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST)
		            {
		                RDODistListItem rdoDistListItem =
		                    (RDODistListItem) m_objInboxFolder.Items.Add(rdoItemType.olDistributionListItem);
		                if (pstReaderGenericObj.DistListItemToRDODistLst((DistListItem) newItem, ref rdoDistListItem))
		                {
		                    rdoDistListItem.Sent = true;
		                    // A distribution list is also written in the MSG format.
		                    rdoDistListItem.SaveAs(exportFilePath, m_iExportAsOption);
		                }
		            }

		        }
		        catch (Exception)
		        {
		        }
		    }
		}

		/// <summary>
		/// Exporter
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="p_ParentRDOFolderObj"></param>
		/// <returns></returns>
		private Boolean ExportNode(TreeNode parentNode, RDOFolder p_ParentRDOFolderObj)
		{
		    // Copies the checked tree into a PST store. For each selected child it creates a
		    // subfolder under p_ParentRDOFolderObj whose default folder kind follows the source
		    // DefaultFolderType, then recurses. Items of a checked node go straight into
		    // p_ParentRDOFolderObj.
		    try
		    {
		        if (parentNode == null || p_ParentRDOFolderObj == null) return false;

		        Folder p_ParentFolderObj = (Folder) parentNode.Tag;
		        Folder subFolder;

		        TreeNode childNode = null;

		        if (p_ParentFolderObj == null) return false;

		        //Write Folder If Selected
		        if (parentNode.Checked)
		        {
		            // This runs first, so a folder's own items are saved before its subfolders are
		            // created.
		            exportAllItems(p_ParentRDOFolderObj, p_ParentFolderObj);
		        }

		        //Write SubFolder
		        for (int i = 0;
                    !exportThread.CancellationPending && (parentNode.Nodes.Count > 0 && i < parentNode.Nodes.Count); i++)
		        {
		            childNode = parentNode.Nodes[i];

		            if (childNode.Checked || checkAnySelectedNode(childNode))
		            {
		                subFolder = (Folder) childNode.Tag;
                        
		                //Create Target Directory
		                if (subFolder != null)
		                {
		                    RDOFolder targetDir = null;
                            // The decoded display name is used as the new folder's name, for
                            // example "A%2FB" becomes "A/B".
                            String targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%");
                            // Up to 50 attempts, starting with the plain name and then trying "_1"
                            // to "_49" suffixes.
                            for (int j = 0; targetDir == null && j++ < 50; )
                            {
                                try
                                {
                                    // IPF types map to RDO default folder kinds; any other type,
                                    // mail included, creates an Inbox-kind folder.
                                    if (subFolder.DefaultFolderType == "IPF.Contact")
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderContacts);
                                    else if (subFolder.DefaultFolderType == "IPF.Appointment")
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderCalendar);
                                    else if (subFolder.DefaultFolderType == "IPF.Journal")
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderJournal);
                                    else if (subFolder.DefaultFolderType == "IPF.StickyNote")
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderNotes);
                                    else if (subFolder.DefaultFolderType == "IPF.Task")
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderTasks);
                                    else
                                        targetDir = p_ParentRDOFolderObj.Folders.Add(targetDirName, rdoDefaultFolders.olFolderInbox);
                                }
                                catch (Exception)
                                {
                                    // When Add throws, for example because the name already
                                    // exists, an existing child with the same name
                                    // (case-insensitive) is reused, so repeated exports into one
                                    // store merge folders.
                                    foreach (RDOFolder f in p_ParentRDOFolderObj.Folders)
                                    {
                                        if (f.Name.ToLower() == targetDirName.ToLower())
                                        {
                                            targetDir = f;
                                            break;
                                        }
                                    }
                                    // A suffix is tried only when no existing folder matched.
                                    if (targetDir == null)
                                    {
                                        targetDirName = subFolder.Name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%") + "_" + j;
                                    }
                                }
                            }
                            
		                    // The recovered Folder in the node's Tag keeps this final name
		                    // afterwards, decoded and possibly suffixed.
		                    subFolder.Name = targetDirName;
		                    //Export SubFolders
		                    ExportNode(childNode, targetDir);
		                }
		            }
		        }

		        // If targetDir is still null after all attempts, the recursive call has returned
		        // false and that subtree is skipped.
		        return true;
		    }
		    catch (Exception)
		    {
		        return false;
		    }
		}

		/// <summary>
		/// Export all items of a folder into the target RDO folder
		/// </summary>
		/// <param name="p_rdoFolder"></param>
		/// <param name="p_FolderObj"></param>
		private void exportAllItems(RDOFolder p_rdoFolder, Folder p_FolderObj)
		{
		    // Same item loop and progress rule as the file exporters, but each converted item is
		    // created directly in the target RDO folder and saved into the PST with Save() instead
		    // of SaveAs.
		    int i = 0;

		    int progress = 0;
		    int itemType = 0;
		    Object newItem = null;

		    // Progress reported as a percentage of m_iTotalItems, so totalSelectedItems must have
		    // run first.
		    int fixProgress = (m_iTotalItems > 0) ? ((m_iExportedItems*100)/m_iTotalItems) : 0;

		    while (!exportThread.CancellationPending
                && (p_FolderObj.TotalRecoverableEmails > 0 && i < p_FolderObj.TotalRecoverableEmails))
		    {
		        newItem = null;
		        itemType = 0;
		        m_iExportedItems++;
		        progress = ((m_iExportedItems*100)/m_iTotalItems);

		        if ((progress - fixProgress) > 2)
		            exportThread.ReportProgress(progress);

		        // i is advanced even for unreadable items, so every index is tried exactly once.
		        if (!p_FolderObj.GetItem(i++, out newItem, ref itemType) || newItem == null) 
                    continue;
		        try
		        {


		            // Each type branch creates an RDO item of the matching class in the target
		            // folder before conversion.
		            if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL)
		            {
		                RDOMail rdoMailItem = p_rdoFolder.Items.Add(rdoItemType.olMailItem);
		                if (pstReaderGenericObj.EmailItemToRDOMail((EmailItem) newItem, ref rdoMailItem))
		                {
		                    rdoMailItem.Sent = true;
		                    // Save runs only when conversion succeeded. The item was already
		                    // created by Items.Add, and what becomes of it after a failed
		                    // conversion depends on RDO.
		                    rdoMailItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT)
		            {
		                RDOContactItem rdoContactItem = (RDOContactItem) p_rdoFolder.Items.Add(rdoItemType.olContactItem);
		                if (pstReaderGenericObj.ContactItemToRDOCont((ContactItem) newItem, ref rdoContactItem))
		                {
		                    rdoContactItem.Sent = true;
		                    rdoContactItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT)
		            {
		                RDOAppointmentItem rdoApptItem =
		                    (RDOAppointmentItem) p_rdoFolder.Items.Add(rdoItemType.olAppointmentItem);
		                if (pstReaderGenericObj.AppointmentItemToRDOAppt((AppointmentItem) newItem, ref rdoApptItem))
		                {
		                    rdoApptItem.Sent = true;
		                    rdoApptItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE)
		            {
		                RDONoteItem rdoNoteItem = (RDONoteItem) p_rdoFolder.Items.Add(rdoItemType.olNoteItem);
		                if (pstReaderGenericObj.NoteItemToRDONote((NoteItem) newItem, ref rdoNoteItem))
		                {
		                    rdoNoteItem.Sent = true;
		                    rdoNoteItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK)
		            {
		                RDOTaskItem rdoTaskItem = (RDOTaskItem) p_rdoFolder.Items.Add(rdoItemType.olTaskItem);
		                if (pstReaderGenericObj.TaskItemToRDOTask((TaskItem) newItem, ref rdoTaskItem))
		                {
		                    rdoTaskItem.Sent = true;
		                    rdoTaskItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL)
		            {
		                RDOJournalItem rdoJournalItem = (RDOJournalItem) p_rdoFolder.Items.Add(rdoItemType.olJournalItem);
		                if (pstReaderGenericObj.JournalItemToRDOJrnl((JournalItem) newItem, ref rdoJournalItem))
		                {
		                    rdoJournalItem.Sent = true;
		                    rdoJournalItem.Save();
		                }
		            }
		            else if (itemType == (int) sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST)
		            {
		                RDODistListItem rdoDistListItem =
		                    (RDODistListItem) p_rdoFolder.Items.Add(rdoItemType.olDistributionListItem);
		                if (pstReaderGenericObj.DistListItemToRDODistLst((DistListItem) newItem, ref rdoDistListItem))
		                {
		                    rdoDistListItem.Sent = true;
		                    rdoDistListItem.Save();
		                }
		            }

		        }
		        catch (Exception)
		        {
		        }
		    }
		}

		/// <summary>
		/// Verify Selected Items
		/// </summary>
		/// <param name="node"></param>
		/// <returns>true: if items are selected for export , false : if items are not selected false</returns>
		private static Boolean checkAnySelectedNode(TreeNode node)
		{
		    // Reports whether any descendant of node is checked; node's own state is not counted.
		    // The search is depth-first and stops at the first checked descendant. A leaf returns
		    // false.
		    int i = 0;
		    Boolean result = false;
		    for (; i < node.Nodes.Count && !result; i++)
		    {
		        if (node.Nodes[i].Checked)
		        {
		            result = true;
		        }
		        else if (node.Nodes[i].Nodes.Count > 0)
		        {
		            // Only unchecked children with children are searched further, since a checked
		            // child already ends the search.
		            result = checkAnySelectedNode(node.Nodes[i]);
		        }
		    }
		    return result;
		}

		/// <summary>
		/// Runs on exportThread. It logs on to or creates the PST at m_StrExportFilePath, resets
		/// and fills the item counters, walks the tree into the store's IPM root, and leaves the
		/// outcome text in m_strDisplayMsg for the completed handler.
		/// </summary>
		private void exportThread_DoWork(Object sender, DoWorkEventArgs e)
		{
		    if (pstReaderGenericObj == null)
		    {
		        // Without a scanned reader there is nothing to convert, and the completed handler
		        // shows this text.
		        m_strDisplayMsg = "Failed to export, Pls Scan PST prior to export";
		        return;
		    }
		    RDOSession objRdoSession = null;
		    RDOPstStore objRdoPstStore = null;
		    RDOFolder objRdoFolder = null;

		    try
		    {
		        // A constructor never returns null, so the check below cannot fail; a failure to
		        // create the session surfaces as an exception instead.
		        objRdoSession = new RDOSession();

		        if (objRdoSession == null)
		        {
		            m_strDisplayMsg = "Failed to export, Unable to create Session";
		            return;
		        }

		        // Opens the PST at the chosen path, or creates it there; the display name given is
		        // what the store shows as its name.
		        objRdoPstStore = objRdoSession.LogonPstStore(m_StrExportFilePath, 1,
		            "PrinoVex Outlook Recovery", null, null);

		        if (objRdoPstStore == null)
		        {
		            m_strDisplayMsg = "Failed to export, Unable to create PST store";
		            return;
		        }

		        // The IPM tree is checked before its root is used as the parent of the exported
		        // top-level folders.
		        objRdoPstStore.ValidateIPMTree();
		        objRdoFolder = objRdoPstStore.IPMRootFolder;
		    }
		    catch (Exception)
		    {
		        // Any RDO failure during session or store setup ends the export with this message
		        // and no walk.
		        m_strDisplayMsg = "Failed to export, Error creating pst store";
		        return;
		    }

		    //Check Item To Recover
		    TreeNode rootNode = null;
		    // Nodes[0] is the root added by populateTree or close. An empty tree leaves rootNode
		    // null, and then ExportNode returns false.
		    if (this.folderTree.Nodes.Count > 0)
		    {
		        rootNode = this.folderTree.Nodes[0];
		    }

		    // The counters are reset and the total computed before the walk, because the item
		    // exporters divide by m_iTotalItems.
		    m_iExportedItems = 0;
		    m_iTotalItems = 0;
		    totalSelectedItems(rootNode);
		    // Success requires a true result from the walk, an empty message and no pending
		    // cancellation. A cancellation outranks a false walk result when the message is
		    // chosen.
		    if (ExportNode(rootNode, objRdoFolder) && m_strDisplayMsg == "" && !exportThread.CancellationPending)
		        m_strDisplayMsg = "Export completed successfully";
		    else if (exportThread.CancellationPending)
		        m_strDisplayMsg = "Export aborted by user";
		    else
		        m_strDisplayMsg = "Failed to export";
		    //Processing Completed
		    GC.Collect();
		    // Logging off after the walk releases the session the export created.
		    if (objRdoSession != null && objRdoSession.LoggedOn)
		    {
		        objRdoSession.Logoff();
		    }
		    objRdoFolder = null;

		    objRdoPstStore = null;
		    objRdoSession = null;
		}

		/// <summary>
		/// UI-thread progress handler for the PST export, clamping at 100 like the scan handler.
		/// </summary>
		private void exportThread_ProgressChanged(Object sender, ProgressChangedEventArgs e)
		{
		    if (e.ProgressPercentage >= 100)
		    {
		        progressBar.Value = 100;
		        progressPercentLabel.Text = "100 %";
		    }
		    else
		    {
		        progressBar.Value = e.ProgressPercentage;
		        progressPercentLabel.Text = e.ProgressPercentage.ToString() + " %";
		    }
		}


		/// <summary>
		/// Runs on the UI thread. It shows the worker's message in the status bar and an alert,
		/// resets the progress display, clears the busy flag and re-enables the controls.
		/// </summary>
		private void exportThread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
		    progressStatusLabel.Visible = true;
		    progressBar.Value = 100;
		    progressPercentLabel.Text = "100 %";
		    progressStatusLabel.Text = m_strDisplayMsg;
		    Util.ShowAlert("PrinoVex Outlook Recovery", m_strDisplayMsg);

		    progressBar.Value = 0;
		    progressPercentLabel.Text = "0 %";
		    progressStatusLabel.Text = "Ready";
		    progressBar.Visible = false;
		    progressPercentLabel.Visible = false;

		    // Enable All Controlls
		    m_bWorkInProgressFlag = false;
		    // Controls are enabled even after a failed export, because a scan is still loaded.
		    enableAllControls();
		}
		#endregion PST Export

		#region PST Reader
		/* Open button*/
		private void openPSTToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    // Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        // One job at a time: a scan cannot start while an export or another scan is
		        // running.
		        Util.ShowAlert(m_AppName, "Another work in progress, Please wait till it finish.");
		        return;
		    }

		    // The current file is closed only after the user picks a new one, so a cancelled
		    // dialog keeps the current scan.
		    if (browse())
		    {
		        // Close clears the tree and grid, cancels running workers and resets the recover
		        // flag before the new scan starts.
		        closeToolStripMenuItem_Click(sender, e);
		        // The busy flag is set before recover, so scanThread_RunWorkerCompleted re-enables
		        // the controls.
		        m_bWorkInProgressFlag = true;
		        if (recover())
		        {
		            m_bRecoverFlag = true;
		        }
		    }
		}


		/* Open Scan Button */
		private void openScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    // Loading a scan replaces the current reader, so it is refused during any running job.
		    if (m_bWorkInProgressFlag)
		    {
		        Util.ShowAlert(m_AppName, "Another work in progress, Please wait till it finish");
		        return;
		    }
		    OpenFileDialog choofdlog = new OpenFileDialog();
		    choofdlog.Title = "Open Scan";
		    choofdlog.Filter = "PrinoVex MS Outlook Recovery(*.sor)|*.sor";
		    if (choofdlog.ShowDialog() == DialogResult.OK)
		    {
		        // A null result covers every load failure; only a version mismatch shows a
		        // message.
		        PSTReaderManager loadedReader = loadScan(choofdlog.FileName);
		        if (loadedReader != null)
		        {
		            // Show the loaded scan as after a scan
		            closeToolStripMenuItem_Click(sender, e);
		            // The reader is swapped in after close, so close's cancel logic still acts on
		            // the previous reader.
		            pstReaderGenericObj = loadedReader;
		            m_bRecoverFlag = true;
		            // No worker runs here, so the tree is built and the controls enabled right
		            // away on the UI thread.
		            populateTree();
		            enableAllControls();
		        }
		    }
		    choofdlog.Dispose();
		}


		/* Load saved scan from file */
		/// <summary>
		/// Load saved scanned data from bin file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private PSTReaderManager loadScan(String fileName)
		{
		    //Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        // Repeats the busy check so the load cannot run during a job, whoever calls it.
		        Util.ShowAlert(m_AppName, "Another work in progress, Please wait till it finish");
		        return null;
		    }

		    System.IO.Stream stream = null;
		    PSTReaderManager retVal = null;

		    try
		    {
		        // The scan file holds two objects in order: the int VERSION, then the whole
		        // PSTReaderManager graph, read back with BinaryFormatter.
		        System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
		        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);

		        // If the first object is not a boxed int, this cast throws and the catch below
		        // returns null with no message.
		        int version = (int) formatter.Deserialize(stream);
		        if (version != VERSION)
		        {
		            Util.ShowAlert(m_AppName, "Data saved is not of different version, Pls scan again.");
		            return null;
		        }
		        else
		        {
		            // A cast failure or a deserialization error also ends in the empty catch,
		            // which leaves retVal null.
		            retVal = (PSTReaderManager) formatter.Deserialize(stream);
		        }
		    }
		    catch
		    {
		    }
		    finally
		    {
		        // The stream is closed on every path, the version-mismatch return included.
		        if (stream != null)
		        {
		            stream.Close();
		        }
		    }
		    // Null means failure; callers keep their current state in that case.
		    return retVal;
		}


		/* Save scan to file */
		private void saveScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    //Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        // Serializing the reader while a worker uses it is refused here, before the dialog
		        // opens.
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Another work in progress, Please wait till it finish");
		        return;
		    }

		    // Requires a completed or loaded scan, both the flag and a live reader.
		    if (!this.m_bRecoverFlag || pstReaderGenericObj == null)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Pls Scan PST file first to save scan.");
		        return;
		    }
		    // OverwritePrompt asks the user before replacing an existing .sor file.
		    SaveFileDialog choofdlog = new SaveFileDialog();
		    choofdlog.Title = "Save Scan";
		    choofdlog.Filter = "PrinoVex MS Outlook Recovery(*.sor)|*.sor";
		    choofdlog.FilterIndex = 1;
		    choofdlog.DefaultExt = "sor";
		    choofdlog.OverwritePrompt = true;
		    choofdlog.RestoreDirectory = true;
		    choofdlog.ValidateNames = true;

		    if (choofdlog.ShowDialog() == DialogResult.OK)
		    {
		        // On success the alert shows only the saved path.
		        if (saveScan(pstReaderGenericObj, choofdlog.FileName))
		            Util.ShowAlert("PrinoVex Outlook Recovery", choofdlog.FileName);
		        else
		            Util.ShowAlert("PrinoVex Outlook Recovery", "Failed to save scan " + choofdlog.FileName);
		    }
		    choofdlog.Dispose();
		    choofdlog = null;
		}

		/// <summary>
		/// Save Scanned data to binary file
		/// </summary>
		/// <param name="p_pstReaderObj"></param>
		/// <param name="fileName"></param>
		private Boolean saveScan(PSTReaderManager p_pstReaderObj, String fileName)
		{
		    // Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        // saveScan repeats the busy check on its own.
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Another work in progress, Please wait till it finish");
		        return false;
		    }


		    System.IO.Stream stream = null;

		    try
		    {
		        // The write order must match loadScan's read order: version first, then the
		        // reader.
		        System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
		        // FileMode.Create truncates an existing file, so a failed write leaves a partial
		        // file.
		        stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
		        formatter.Serialize(stream, VERSION);
		        formatter.Serialize(stream, p_pstReaderObj);
		    }
		    catch (Exception)
		    {
		        // Any exception, including one from a reader that cannot be serialized, is
		        // reported to the caller as false.
		        return false;
		    }
		    finally
		    {
		        if (stream != null)
		        {
		            stream.Close();
		        }
		    }
		    return true;
		}
		#endregion PST Reader

		#region Menu bar / Widget
		/* Export Recovered Item*/
		/// <summary>
		/// Export recovered items as pst file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void exportToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    // Three gates in order: full version, no job running, scan loaded. Only then does
		    // exportAsPST check the selection and ask for a path.
		    if (Util.IsFullVersion() == false)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Please purchase full version to recover pst file");
		        return;
		    }
		    //Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Another work in progress, Please wait till it finish");
		        return;
		    }

		    //Check For Scan File
		    if (!m_bRecoverFlag || pstReaderGenericObj == null)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Pls Scan PST file prior to export");
		        return;
		    }
		    exportAsPST();
		}
		
		/// <summary>
		/// EML export entry point, with the same three gates as the PST export.
		/// </summary>
		private void recoverAsEMLToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		    if (Util.IsFullVersion() == false)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Please purchase full version to recover pst file");
		        return;
		    }
		    //Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Another work in progress, Please wait till it finish");
		        return;
		    }

		    //Check For Scan File
		    if (!m_bRecoverFlag || pstReaderGenericObj == null)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Pls Scan PST file prior to export");
		        return;
		    }
		    exportAsEML();

		}
		/// <summary>
		/// To Export Recovered Items As EML Format
		/// </summary>
		private void exportAsEML()
		{
		    //Check Item To Recover
		    TreeNode rootNode;
		    try
		    {
		        // Same selection check as exportAsPST: the root or any descendant must be checked.
		        rootNode = folderTree.Nodes[0];
		        //Verify if Folder Is Checked 
		        if (!rootNode.Checked && !checkAnySelectedNode(rootNode))
		        {
		            Util.ShowAlert("PrinoVex Outlook Recovery", "Pls select a folder to export");
		            return;
		        }
		    }
		    catch (Exception)
		    {
		        return;
		    }

		    // Save In Format
		    FolderBrowserDialog choofdlog = new FolderBrowserDialog();
		    // Browsing starts at the computer level, and the user may create the target folder
		    // from the dialog.
		    choofdlog.RootFolder = Environment.SpecialFolder.MyComputer;
		    choofdlog.ShowNewFolderButton = true;

		    if (choofdlog.ShowDialog() == DialogResult.OK)
		    {
		        // Set Flags
		        m_bWorkInProgressFlag = true;

		        // Disable All Controls
		        disableAllControls();

		        exportThreadAsEML.ProgressChanged -= exportThreadAsEML_ProgressChanged;
		        exportThreadAsEML.ProgressChanged += exportThreadAsEML_ProgressChanged;
		        progressBar.Visible = true;
		        progressPercentLabel.Visible = true;
		        progressStatusLabel.Text = "Recovering PST file...";

		        // The chosen folder is stored before RunWorkerAsync because the worker reads it
		        // and creates the timestamped root inside.
		        m_StrExportFolderPath = choofdlog.SelectedPath;

		        //Clear Message
		        m_strDisplayMsg = "";

		        //Start Thread 
		        exportThreadAsEML.RunWorkerAsync();
		    }
		    choofdlog.Dispose();
		    choofdlog = null;
		}

		/// <summary>
		/// Exporter As EML
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void exportThreadAsEML_DoWork(Object sender, DoWorkEventArgs e)
		{
		    // Generic Object Null Check
		    if (pstReaderGenericObj == null)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Pls Scan PST prior to export";
		        return;
		    }

		    // The root directory name is a fixed prefix plus the local time formatted
		    // year_month_day_hour_minute_second, so runs in different seconds get different
		    // folders.
		    DirectoryInfo rootFolder = null;

		    //Create Root Folder
		    m_strExportRootDir = m_StrExportFolderPath + "\\PrinoVex Outlook Recovery_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
		    try
		    {
		        // Up to 50 attempts. After a failure the name gets "__i__" before the timestamp.
		        // CreateDirectory succeeds on an existing directory, so two runs in the same
		        // second share the same root.
		        for (int i = 0; rootFolder == null && i++ < 50;)
		        {
		            try
		            {
		                rootFolder = Directory.CreateDirectory(m_strExportRootDir);
		            }
		            catch (Exception)
		            {
		                m_strExportRootDir = m_StrExportFolderPath + "\\PrinoVex Outlook Recovery__" + i + "__" +
		                                     DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
		            }
		        }
		    }
		    catch (Exception)
		    {
		    }
		    // Without a root directory nothing can be written, and the export ends with this
		    // message.
		    if (rootFolder == null)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Error creating destination folder";
		        return;
		    }

		    // RDO Session Object NULL Check
		    RDOSession objRdoSession = null;
		    RDOPstStore objRdoPstStore = null;

		    try
		    {
		        // The session and temporary store exist only to build RDO items for SaveAs.
		        // Nothing is kept in the store.
		        objRdoSession = new RDOSession();

		        if (objRdoSession == null)
		        {
		            //Show Error Message
		            m_strDisplayMsg = "Failed to export, Unable to create Session";
		            return;
		        }

		        // A random file name in the temp directory gives the temporary store. After each
		        // failed logon a new random name with an "__i__" marker is tried, up to 50 times.
		        m_strTempPSTFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".pst";
		        for (int i = 0; objRdoPstStore == null && i++ < 50;)
		        {
		            try
		            {
		                objRdoPstStore = objRdoSession.LogonPstStore(m_strTempPSTFilePath
		                    , 1
		                    , "PrinoVex Outlook Recovery", null, null);
		            }
		            catch (Exception)
		            {
		                m_strTempPSTFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) +
		                                       "__" + i + "__.pst";
		            }
		        }


		        if (objRdoPstStore == null)
		        {
		            //Show Error Message
		            m_strDisplayMsg = "Failed to export, Unable to create PST store";
		            return;
		        }

		        // The store's Inbox becomes m_objInboxFolder, where the item exporters create
		        // every item before saving it to a file.
		        objRdoPstStore.ValidateIPMTree();
		        RDOFolder objRdoFolder = objRdoPstStore.IPMRootFolder;
		        m_objInboxFolder = objRdoPstStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
		    }
		    catch (Exception)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Error creating pst store";
		        return;
		    }

		    //Check Item To Recover
		    TreeNode rootNode = null;
		    if (this.folderTree.Nodes.Count > 0)
		    {
		        rootNode = this.folderTree.Nodes[0];
		    }

		    m_iExportedItems = 0;
		    m_iTotalItems = 0;
		    // The total must be computed before the walk because progress divides by it.
		    totalSelectedItems(rootNode);
		    // Format and extension are set here, just before the walk, since the shared exporters
		    // read them from fields.
		    m_iExportAsOption = (int) rdoSaveAsType.olRFC822;
		    m_strExportAsExtension = ".eml";
		    // Same outcome rules as the PST export: success needs a true walk, an empty message
		    // and no cancellation.
		    if (ExportNodeAsEML(rootNode, rootFolder) && m_strDisplayMsg == "" && !exportThreadAsEML.CancellationPending)
		        m_strDisplayMsg = "Export completed successfully";
		    else if (exportThreadAsEML.CancellationPending)
		        m_strDisplayMsg = "Export aborted by user";
		    else
		        m_strDisplayMsg = "Failed to export";
		    //Processing Completed
		    GC.Collect();
		    if (objRdoSession != null && objRdoSession.LoggedOn)
		    {
		        // Logoff comes before the delete so the session is released before its temp store
		        // is removed.
		        objRdoSession.Logoff();
		    }
		    // The temporary store is removed after the session ends; the exported files stay in
		    // the target folder.
		    File.Delete(m_strTempPSTFilePath);
		    objRdoPstStore = null;
		    objRdoSession = null;
		}

		/// <summary>
		/// UI-thread progress handler for EML export, clamped at 100.
		/// </summary>
		private void exportThreadAsEML_ProgressChanged(Object sender, ProgressChangedEventArgs e)
		{
		    if (e.ProgressPercentage >= 100)
		    {
		        progressBar.Value = 100;
		        progressPercentLabel.Text = "100 %";
		    }
		    else
		    {
		        progressBar.Value = e.ProgressPercentage;
		        progressPercentLabel.Text = e.ProgressPercentage.ToString() + " %";
		    }
		}

		/// <summary>
		/// Shows the EML outcome, resets progress, clears the busy flag and re-enables the
		/// controls.
		/// </summary>
		private void exportThreadAsEML_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
		    progressStatusLabel.Visible = true;
		    progressBar.Value = 100;
		    progressPercentLabel.Text = "100 %";
		    progressStatusLabel.Text = m_strDisplayMsg;
		    Util.ShowAlert("PrinoVex Outlook Recovery", m_strDisplayMsg);

		    progressBar.Value = 0;
		    progressPercentLabel.Text = "0 %";
		    progressStatusLabel.Text = "Ready";
		    progressBar.Visible = false;
		    progressPercentLabel.Visible = false;

		    // Enable All Controlls
		    m_bWorkInProgressFlag = false;
		    enableAllControls();

		}

		/// <summary>
		/// MSG export entry point, with the same three gates as the other exports.
		/// </summary>
		private void recoverAsMSGToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		    if (Util.IsFullVersion() == false)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Please purchase full version to recover pst file");
		        return;
		    }
		    //Check For WIP
		    if (m_bWorkInProgressFlag)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Another work in progress, Please wait till it finish");
		        return;
		    }

		    //Check For Scan File
		    if (!m_bRecoverFlag || pstReaderGenericObj == null)
		    {
		        Util.ShowAlert("PrinoVex Outlook Recovery", "Pls Scan PST file prior to export");
		        return;
		    }
		    exportAsMSG();

		}
		/// <summary>
		/// To Export Recovered Items As MSG Format
		/// </summary>
		private void exportAsMSG()
		{
		    //Check Item To Recover
		    TreeNode rootNode;
		    try
		    {
		        // Same selection check as the PST and EML exports.
		        rootNode = folderTree.Nodes[0];
		        //Verify if Folder Is Checked 
		        if (!rootNode.Checked && !checkAnySelectedNode(rootNode))
		        {
		            Util.ShowAlert("PrinoVex Outlook Recovery", "Pls select a folder to export");
		            return;
		        }
		    }
		    catch (Exception)
		    {
		        return;
		    }

		    // Save In Format
		    FolderBrowserDialog choofdlog = new FolderBrowserDialog();
		    choofdlog.RootFolder = Environment.SpecialFolder.MyComputer;
		    choofdlog.ShowNewFolderButton = true;

		    if (choofdlog.ShowDialog() == DialogResult.OK)
		    {
		        // Set Flags
		        m_bWorkInProgressFlag = true;

		        // Disable All Controls
		        disableAllControls();

		        exportThreadAsMSG.ProgressChanged -= exportThreadAsMSG_ProgressChanged;
		        exportThreadAsMSG.ProgressChanged += exportThreadAsMSG_ProgressChanged;
		        progressBar.Visible = true;
		        progressPercentLabel.Visible = true;
		        progressStatusLabel.Text = "Recovering PST file...";

		        // The folder path is stored before the worker starts; the worker creates the
		        // timestamped root inside it.
		        m_StrExportFolderPath = choofdlog.SelectedPath;

		        //Clear Message
		        m_strDisplayMsg = "";

		        //Start Thread 
		        exportThreadAsMSG.RunWorkerAsync();
		    }
		    choofdlog.Dispose();
		    choofdlog = null;
		}

		/// <summary>
		/// Exporter As MSG
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void exportThreadAsMSG_DoWork(Object sender, DoWorkEventArgs e)
		{
		    // Generic Object Null Check
		    if (pstReaderGenericObj == null)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Pls Scan PST prior to export";
		        return;
		    }

		    // Same root-directory creation as the EML worker: a timestamped name, up to 50
		    // attempts with an "__i__" marker.
		    DirectoryInfo rootFolder = null;

		    //Create Root Folder
		    m_strExportRootDir = m_StrExportFolderPath + "\\PrinoVex Outlook Recovery_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
		    try
		    {
		        for (int i = 0; rootFolder == null && i++ < 50;)
		        {
		            try
		            {
		                rootFolder = Directory.CreateDirectory(m_strExportRootDir);
		            }
		            catch (Exception)
		            {
		                m_strExportRootDir = m_StrExportFolderPath + "\\PrinoVex Outlook Recovery__" + i + "__" +
		                                     DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
		            }
		        }
		    }
		    catch (Exception)
		    {
		    }
		    if (rootFolder == null)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Error creating destination folder";
		        return;
		    }

		    // RDO Session Object NULL Check
		    RDOSession objRdoSession = null;
		    RDOPstStore objRdoPstStore = null;

		    try
		    {
		        objRdoSession = new RDOSession();

		        if (objRdoSession == null)
		        {
		            //Show Error Message
		            m_strDisplayMsg = "Failed to export, Unable to create Session";
		            return;
		        }

		        // Temporary store setup matches the EML worker: random temp names, up to 50 logon
		        // attempts.
		        m_strTempPSTFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".pst";
		        for (int i = 0; objRdoPstStore == null && i++ < 50;)
		        {
		            try
		            {
		                objRdoPstStore = objRdoSession.LogonPstStore(m_strTempPSTFilePath
		                    , 1
		                    , "PrinoVex Outlook Recovery", null, null);
		            }
		            catch (Exception)
		            {
		                m_strTempPSTFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) +
		                                       "__" + i + "__.pst";
		            }
		        }

		        if (objRdoPstStore == null)
		        {
		            //Show Error Message
		            m_strDisplayMsg = "Failed to export, Unable to create PST store";
		            return;
		        }

		        objRdoPstStore.ValidateIPMTree();
		        RDOFolder objRdoFolder = objRdoPstStore.IPMRootFolder;
		        // Items for MSG files are created in this Inbox whatever their type.
		        m_objInboxFolder = objRdoPstStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
		    }
		    catch (Exception)
		    {
		        //Show Error Message
		        m_strDisplayMsg = "Failed to export, Error creating pst store";
		        return;
		    }

		    //Check Item To Recover
		    TreeNode rootNode = null;
		    if (this.folderTree.Nodes.Count > 0)
		    {
		        rootNode = this.folderTree.Nodes[0];
		    }

		    m_iExportedItems = 0;
		    m_iTotalItems = 0;
		    totalSelectedItems(rootNode);
		    // The MSG format and extension apply to every item type, contacts included, because of
		    // exportAllItemsAsMSG.
		    m_iExportAsOption = (int) rdoSaveAsType.olMSG;
		    m_strExportAsExtension = ".msg";
		    if (ExportNodeAsMSG(rootNode, rootFolder) && m_strDisplayMsg == "" && !exportThreadAsMSG.CancellationPending)
		        m_strDisplayMsg = "Export completed successfully";
		    else if (exportThreadAsMSG.CancellationPending)
		        m_strDisplayMsg = "Export aborted by user";
		    else
		        m_strDisplayMsg = "Failed to export";
		    //Processing Completed
		    GC.Collect();
		    if (objRdoSession != null && objRdoSession.LoggedOn)
		    {
		        objRdoSession.Logoff();
		    }
		    // The temporary store is deleted after Logoff, as in the EML worker.
		    File.Delete(m_strTempPSTFilePath);
		    objRdoPstStore = null;
		    objRdoSession = null;
		}

		/// <summary>
		/// UI-thread progress handler for MSG export, clamped at 100.
		/// </summary>
		private void exportThreadAsMSG_ProgressChanged(Object sender, ProgressChangedEventArgs e)
		{
		    if (e.ProgressPercentage >= 100)
		    {
		        progressBar.Value = 100;
		        progressPercentLabel.Text = "100 %";
		    }
		    else
		    {
		        progressBar.Value = e.ProgressPercentage;
		        progressPercentLabel.Text = e.ProgressPercentage.ToString() + " %";
		    }
		}

		/// <summary>
		/// Shows the MSG outcome, then resets the progress display, clears the busy flag and
		/// re-enables the controls.
		/// </summary>
		private void exportThreadAsMSG_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
		    progressStatusLabel.Visible = true;
		    progressBar.Value = 100;
		    progressPercentLabel.Text = "100 %";
		    progressStatusLabel.Text = m_strDisplayMsg;
		    Util.ShowAlert("PrinoVex Outlook Recovery", m_strDisplayMsg);

		    progressBar.Value = 0;
		    progressPercentLabel.Text = "0 %";
		    progressStatusLabel.Text = "Ready";
		    progressBar.Visible = false;
		    progressPercentLabel.Visible = false;

		    // Enable All Controlls
		    m_bWorkInProgressFlag = false;
		    enableAllControls();

		}
		/* Close Current File */
		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
		    // Closes the current file. A running job needs a Yes to go on. A running scan is
		    // cancelled through both CancelAsync and the reader's Stop flag, and a running PST
		    // export through CancelAsync. Then flags, tree and grid are reset and a bare root node
		    // is added.
		    int spanCount = 0;

		    // Check if any WIP
		    if (m_bWorkInProgressFlag)
		    {
		        if (Util.ShowAlert(m_AppName, "Previous work in progress, Are you sure you want to cancel it?",
		            Choice.YESNO) == DialogResult.No)
		            return;
		    }

		    // User Abort
		    if (scanThread.IsBusy)
		    {
		        /* Check Number Of Retry*/
		        spanCount = 0;
		        // CancelAsync alone is not enough for the scan, because Open runs inside the
		        // reader; Stop is what the reader sees, and scanThread_DoWork reports it as a user
		        // abort.
		        scanThread.CancelAsync();
		        pstReaderGenericObj.Stop = true;
		        // Polls up to 60 times at 50 ms, about three seconds, on the UI thread, which
		        // blocks the window during the wait.
		        while (scanThread.CancellationPending && spanCount < 60)
		        {
		            spanCount++;
		            Thread.Sleep(50);
		        }
		    }
		    // The PST export walk checks CancellationPending before each item and each child
		    // folder, so it stops at the next check.
		    if (exportThread.IsBusy)
		    {
		        /* Check Number Of Retry*/
		        spanCount = 0;
		        exportThread.CancelAsync();
		        while (exportThread.CancellationPending && spanCount < 60)
		        {
		            spanCount++;
		            Thread.Sleep(50);
		        }
		    }

		    // Reset Recovery Flag
		    m_bRecoverFlag = false;
		    // The busy flag is cleared before the completed handlers of cancelled workers run, so
		    // the close does not wait for them to report.
		    m_bWorkInProgressFlag = false;
		    folderTree.Nodes.Clear();


		    // Rows and columns are both cleared, so the next populateData builds headers from
		    // scratch.
		    contentGrid.Rows.Clear();
		    contentGrid.Columns.Clear();

		    // The placeholder root has no Tag, so selecting it shows nothing and exports of it
		    // return false.
		    folderTree.Nodes.Add("Top of Personal Folders", "Top of Personal Folders", "Outlook.ico", "Outlook.ico");

		    // The controls stay disabled until the next scan completes or a scan file loads.
		    disableAllControls();
		}

		/// <summary>
		/// Close raises FrmMain_FormClosing, which asks for confirmation and may cancel.
		/// </summary>
		private void exitToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    Close();
		}
		#endregion

		#region Hints for Menu

		/// <summary>
		/// Each hover pair writes a hint to the status label on MouseEnter and sets "Ready" on
		/// MouseLeave; the toolbar buttons reuse these handlers.
		/// </summary>
		private void fileToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click file menu.";
		}

		private void fileToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void openPSTToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to open pst file";
		}

		private void openPSTToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}


		private void openScanToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    // The hint text is shown as written, independent of the dialog's filter.
		    progressStatusLabel.Text = "Click to open saved scan(*.ssf) from file";
		}

		private void openScanToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void saveScanToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to save current scan to file(*.ssf)";
		}

		private void saveScanToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void exportToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    // The hint is the same for the menu item and the toolbar Export button, because
		    // Menu_ExportPST_MouseEnter forwards here.
		    progressStatusLabel.Text = "Click to recover corrupt file and save on desired destination";
		}

		private void exportToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void recoverAsEMLToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to recover corrupt file and save on desired destination in EML format";
		}

		private void recoverAsEMLToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void recoverAsMSGToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to recover corrupt file and save on desired destination in MSG format";
		}

		private void recoverAsMSGToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void closeToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to close currently opened file";
		}

		private void closeToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void exitToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to exit program";
		}

		private void exitToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}


		/// <summary>
		/// Shows the about box with a fixed product name, version string and site address.
		/// </summary>
		private void aboutUsToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    Util.ShowAboutUs("PrinoVex Outlook Recovery", "3.0.0.0", "www.outlook-pst-viewer.example");
		}

		/// <summary>
		/// Opens the help file named Help.chm, resolved as a relative path.
		/// </summary>
		private void helpContentsToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    Help.ShowHelp(this, "Help.chm");
		}

		/// <summary>
		/// After the activation attempt, the title and the Activate item are set from
		/// IsFullVersion, so a successful activation disables the item at once.
		/// </summary>
		private void activateToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    Util.ActivateProduct("PrinoVex Outlook Recovery");

		    //Validate
		    if (Util.IsFullVersion())
		    {
		        Text = "PrinoVex Outlook Recovery 1.2 - Full Version";
		        activateToolStripMenuItem.Enabled = false;
		    }
		    else
		    {
		        Text = "PrinoVex Outlook Recovery 1.2 - Demo Version";
		        activateToolStripMenuItem.Enabled = true;
		    }
		}


		/// <summary>
		/// Starts Internet Explorer with the product site address as its argument.
		/// </summary>
		private void visitWebsiteToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    System.Diagnostics.Process.Start("IExplore.exe", "http://www.pst-recovery-home.example/");
		}

		/// <summary>
		/// Opens the support chat page in Internet Explorer; the toolbar Contact Support button
		/// forwards here.
		/// </summary>
		private void contactSupportToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    System.Diagnostics.Process.Start("IExplore.exe", "http://messenger.providesupport.com/messenger/SUPPORT_ACCOUNT_ID.html");
		}

		/// <summary>
		/// Runs the same check as at startup, but with false for checkOnce.
		/// </summary>
		private void checkPrerequisiteToolStripMenuItem_Click(Object sender, EventArgs e)
		{
		    checkPrerequisite(false);
		}

		private void helpToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click help menu.";
		}

		private void helpToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void aboutUsToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to see about us.";
		}

		private void aboutUsToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void helpContentsToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to see help file.";
		}

		private void helpContentsToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void activateToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to activate product to full version";
		}

		private void activateToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void visitWebsiteToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to visit Outlook recovery homepage";
		}

		private void visitWebsiteToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void contactToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to contact PrinoVex online support";
		}

		private void contactToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		private void checkPrerequisiteToolStripMenuItem_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click to check prerequisite";
		}

		private void checkPrerequisiteToolStripMenuItem_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		/// <summary>
		/// The toolbar Click and hover handlers below only forward to the matching menu handlers,
		/// so both paths share the same guards, dialogs and hints.
		/// </summary>
		private void Menu_OpenPST_Click(Object sender, EventArgs e)
		{
		    openPSTToolStripMenuItem_Click(sender, e);
		}

		private void Menu_OpenScan_Click(Object sender, EventArgs e)
		{
		    openScanToolStripMenuItem_Click(sender, e);
		}

		private void Menu_SaveScan_Click(Object sender, EventArgs e)
		{
		    saveScanToolStripMenuItem_Click(sender, e);
		}

		private void Menu_ExportPST_Click(Object sender, EventArgs e)
		{
		    exportToolStripMenuItem_Click(sender, e);
		}

		private void Menu_ExportAsEML_Click(Object sender, EventArgs e)
		{
		    recoverAsEMLToolStripMenuItem_Click(sender, e);
		}

		private void Menu_ExportAsMSG_Click(Object sender, EventArgs e)
		{
		    recoverAsMSGToolStripMenuItem_Click(sender, e);
		}

		private void Menu_Close_Click(Object sender, EventArgs e)
		{
		    closeToolStripMenuItem_Click(sender, e);
		}

		private void Menu_ContactSupport_Click(Object sender, EventArgs e)
		{
		    contactSupportToolStripMenuItem_Click(sender, e);
		}


		private void Menu_Help_Click(Object sender, EventArgs e)
		{
		    helpContentsToolStripMenuItem_Click(sender, e);
		}

		private void Menu_Exit_Click(Object sender, EventArgs e)
		{
		    exitToolStripMenuItem_Click(sender, e);
		}

		private void Menu_OpenPST_MouseEnter(Object sender, EventArgs e)
		{
		    openPSTToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_OpenPST_MouseLeave(Object sender, EventArgs e)
		{
		    openPSTToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_ExportPST_MouseEnter(Object sender, EventArgs e)
		{
		    exportToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_ExportPST_MouseLeave(Object sender, EventArgs e)
		{
		    exportToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_ExportAsEML_MouseEnter(Object sender, EventArgs e)
		{
		    recoverAsEMLToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_ExportAsEML_MouseLeave(Object sender, EventArgs e)
		{
		    recoverAsEMLToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_ExportAsMSG_MouseEnter(Object sender, EventArgs e)
		{
		    recoverAsMSGToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_ExportAsMSG_MouseLeave(Object sender, EventArgs e)
		{
		    recoverAsMSGToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_Close_MouseEnter(Object sender, EventArgs e)
		{
		    closeToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_Close_MouseLeave(Object sender, EventArgs e)
		{
		    closeToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_Help_MouseEnter(Object sender, EventArgs e)
		{
		    helpContentsToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_Help_MouseLeave(Object sender, EventArgs e)
		{
		    helpContentsToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_ContactSupport_MouseEnter(Object sender, EventArgs e)
		{
		    contactToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_ContactSupport_MouseLeave(Object sender, EventArgs e)
		{
		    contactToolStripMenuItem_MouseLeave(sender, e);
		}

		private void Menu_Exit_MouseEnter(Object sender, EventArgs e)
		{
		    exitToolStripMenuItem_MouseEnter(sender, e);
		}

		private void Menu_Exit_MouseLeave(Object sender, EventArgs e)
		{
		    exitToolStripMenuItem_MouseLeave(sender, e);
		}

		#endregion

		#region Form / misc Events
		/// <summary>
		/// A running job gets a cancel-work question; otherwise the user is asked to confirm exit.
		/// A No sets e.Cancel and the form stays open. A Yes clears the busy flag and closes the
		/// file, cancelling running workers.
		/// </summary>
		private void FrmMain_FormClosing(Object sender, FormClosingEventArgs e)
		{
		    if ((m_bWorkInProgressFlag)
		        ? (Util.ShowAlert(m_AppName, "Previous work in progress, Are you sure you want to cancel it?",
		            Choice.YESNO) == DialogResult.No)
		        : (Util.ShowAlert(m_AppName, "Are you sure, you want to exit ?", Choice.YESNO) == DialogResult.No))
		    {
		        e.Cancel = true;
		        return;
		    }
		    //Reset Flag
		    m_bWorkInProgressFlag = false;

		    //Close File
		    closeToolStripMenuItem_Click(sender, e);
		}

		/// <summary>
		/// Shows the splash screen before the main form exists, while no message loop is running.
		/// </summary>
		private void doSplash()
		{
		    SplashScreen ss = new SplashScreen();
		    ss.Show();
		    // Form.Opacity is a fraction between 0 and 1, and larger values are treated as fully
		    // opaque.
		    ss.Opacity = 100;
		    ss.Update();
		    // No message loop runs yet: let the splash paint (Mono draws only on pumped events)
		    Application.DoEvents();
		    // The UI thread sleeps three seconds with the splash showing, which delays
		    // construction of the main form by that long.
		    Thread.Sleep(3000);
		    ss.Close();
		}

		/// <summary>
		/// Requests all four checks: file system access, Redemption, Outlook installed and Outlook
		/// configured. The constructor passes true for checkOnce and the Help menu passes false.
		/// </summary>
		private void checkPrerequisite(Boolean checkOnce)
		{
		    Requisite requiredVal = new Requisite();
		    requiredVal.AccessToFileSystem = true;
		    requiredVal.Redemption = true;
		    requiredVal.Outlook = true;
		    requiredVal.OutlookConfigured = true;

		    Util.CheckPrerequisite(requiredVal, checkOnce);
		}

		/// <summary>
		/// The controls start disabled because nothing is scanned yet. Both branches set the same
		/// title, and the Activate item is enabled only in the demo version.
		/// </summary>
		private void FrmMain_Load(Object sender, EventArgs e)
		{
		    // Disable All Controls
		    disableAllControls();

		    if (Util.IsFullVersion())
		    {
		        Text = m_AppName;
		        activateToolStripMenuItem.Enabled = false;
		    }
		    else
		    {
		        Text = m_AppName;
		        activateToolStripMenuItem.Enabled = true;
		    }
		}

		/// <summary>
		/// The tree is disabled while populateData fills the grid on the UI thread, and the flag
		/// drops selection events that arrive during that fill.
		/// </summary>
		private void folderTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
		    // If populating Items then cancel
		    if (m_bPopulatingItems)
		        return;

            
		    // Disable Tree View, Populate Item, Enable Tree View
		    folderTree.Enabled = false;
		    m_bPopulatingItems = true;
		    
            TreeNode selectedNode = e.Node;
		    contentGrid.Columns.Clear();
		    // populateData also clears m_bPopulatingItems itself; the assignment that follows
		    // ensures it is cleared even if populateData returned early.
		    populateData(selectedNode);
		    m_bPopulatingItems = false;
		    folderTree.Enabled = true;
		}

		/// <summary>
		/// Sets each direct child to the parent's state. Setting Checked raises AfterCheck for that
		/// child, so the change runs down the whole subtree. Unchecking a child never changes its
		/// parent.
		/// </summary>
		private void folderTree_AfterCheck(object sender, TreeViewEventArgs e)
		{
		    TreeNode treeNode = e.Node;
		    if (treeNode.Nodes.Count > 0)
		    {
		        foreach (TreeNode childNode in treeNode.Nodes)
		        {
		            childNode.Checked = treeNode.Checked;
		        }
		    }
		}

		/* Populate Item in ListView */
		/// <summary>
		/// Populate Item
		/// </summary>
		/// <param name="p_SelectedNode">Selection Node</param>
		/// <returns></returns>
		private Boolean populateData(TreeNode p_SelectedNode)
		{
		    // TreeChoose Node Null Check
		    if (p_SelectedNode == null)
		    {
		        // A null node leaves the grid as it was.
		        return false;
		    }

            // The preview is reset before the grid is rebuilt, so no email from the previous
            // folder stays visible.
            MSGPreview objmsgPreview = new MSGPreview();
            initUserControl(ref objmsgPreview);

            contentGrid.Rows.Clear();
		    contentGrid.Columns.Clear();

		    // The Tag holds the recovered Folder set by addFolder; placeholder roots carry null.
		    Folder folderOb = (Folder) p_SelectedNode.Tag;
            // A placeholder root, or a top folder with no items of its own, gives an empty grid
            // with no columns.
            if ((folderOb == null) || ((folderOb.AbsolutePath == "IPMRoot\\Top of Personal Folders") && folderOb.TotalRecoverableEmails == 0))
		        return false;

		    // Headers are built before rows, and each Rows.Add below must pass values in the same
		    // order as these columns, ending with the item index for the hidden MessageID column.
		    string imageKey = printDataGridHeader(p_SelectedNode);
		    Object newItemObj = null;
		    int itemType = 0;
		    int itemSize = 0;
		    string msgFrom = "";
		    string msgSubject = "";
		    string msgSentTime = "";

		    string msgSize = "";

		    string msgFullName = "";
		    string msgType = "";

		    string msgCompanyName = "";
		    string msgEntryType = "";
		    string msgLocation = "";
		    string msgMsgClass = "";
		    string msgFileAs = "";
		    string msgCategories = "";
		    string msgStatus = "";

		    string msgStartTime = "";

		    string msgCEndTime = "";
		    string msgRecurrPattern = "";

		    string msgDueDate = "";

		    string msgPercentCompelte = "";

		    string msgCreatedTime = "";

		    string msgDuration = "";
		    string msgEndTime = "";

		    string msgBusTelNos = "";

		    string msgBusFaxNos = "";

		    string msgHomeTelNos = "";

		    string msgMobileTelNos = "";

		    int msgStatusIndex = 0;

		    int j = 0;

		    // Every index up to TotalRecoverableEmails is tried; unreadable indexes are skipped,
		    // so the grid may show fewer rows than the total.
		    for (j = 0; j < folderOb.TotalRecoverableEmails; j++)
		    {
		        try
		        {
		            if (!folderOb.GetItem(j, out newItemObj, ref itemType) || newItemObj == null)
		                continue;

		            // SelectedEmailPreview reads items from this folder. It is set only after a
		            // readable item, so a folder with none keeps the previous folder here.
		            m_SelectedFolder = folderOb;

		            // if Email
		            msgEntryType = "IPM.Note";
		            // All fields are reset for each item so values from the previous item of
		            // another type never leak into this row.
		            msgFullName = "";
		            msgCompanyName = "";
		            msgFileAs = "";
		            msgCategories = "";
		            msgBusTelNos = "";
		            msgBusFaxNos = "";
		            msgHomeTelNos = "";
		            msgMobileTelNos = "";
		            msgSize = "";
		            msgType = "";
		            msgSubject = "";
		            msgLocation = "";
		            msgStartTime = "";
		            msgDuration = "";
		            msgCEndTime = "";
		            msgStartTime = "";
		            msgEndTime = "";
		            msgRecurrPattern = "";
		            msgStatus = "";
		            msgDueDate = "";
		            msgPercentCompelte = "";
		            msgCreatedTime = "";
		            msgFrom = "";
		            msgSentTime = "";
		            msgStatusIndex = 0;

		            itemSize = 0;
		            // An email fills only the From, Subject, received time and size fields used by
		            // the default layout.
		            if (itemType == (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL)
		            {
		                msgEntryType = "IPM.Note";

		                msgFrom = ((EmailItem)newItemObj).SenderName;
		                msgSubject = ((EmailItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((EmailItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		                itemSize = ((EmailItem)newItemObj).Size;
		            }
		                // if Contact Item
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT)
		            {
		                // A contact fills the contact columns and also sender, subject and
		                // received time, in case the folder uses the default layout.
		                msgEntryType = "IPM.Contact";
		                msgFullName = ((ContactItem)newItemObj).FullName;
		                msgCompanyName = ((ContactItem)newItemObj).CompanyName;
		                msgFileAs = ((ContactItem)newItemObj).FileAs;
		                msgCategories = ((ContactItem)newItemObj).Categories;
		                msgBusTelNos = ((ContactItem)newItemObj).BusinessTelephoneNumber;
		                msgBusFaxNos = ((ContactItem)newItemObj).BusinessFaxNumber;
		                msgHomeTelNos = ((ContactItem)newItemObj).HomeTelephoneNumber;
		                msgMobileTelNos = ((ContactItem)newItemObj).MobileTelephoneNumber;

		                itemSize = ((ContactItem)newItemObj).Size;

		                msgFrom = ((ContactItem)newItemObj).SenderName;
		                msgSubject = ((ContactItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((ContactItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }
		                // if AppointmentItem
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT)
		            {
		                // An appointment fills the calendar columns: location, start, end and
		                // recurrence, plus categories.
		                msgEntryType = "IPM.Appointment";
		                msgSubject = ((AppointmentItem)newItemObj).Subject;
		                msgLocation = ((AppointmentItem)newItemObj).Location;
		                System.DateTime dtStart = ((AppointmentItem)newItemObj).Start;
		                msgStartTime = dtStart.ToString();
		                System.DateTime dtEnd = ((AppointmentItem)newItemObj).End;
		                msgEndTime = dtEnd.ToString();
		                msgRecurrPattern = ((AppointmentItem)newItemObj).RecurrencePattern;
		                msgCategories = ((AppointmentItem)newItemObj).Categories;
		                itemSize = ((AppointmentItem)newItemObj).Size;

		                msgFrom = ((AppointmentItem)newItemObj).SenderName;
		                msgSubject = ((AppointmentItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((AppointmentItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }
		                //if NoteItem
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE)
		            {
		                // A sticky note fills subject, creation time and categories for the notes
		                // layout.
		                msgEntryType = "IPM.StickyNote";
		                msgSubject = ((NoteItem)newItemObj).Subject;
		                System.DateTime dtCreated = ((NoteItem)newItemObj).CreationTime;
		                msgCreatedTime = dtCreated.ToString();
		                msgCategories = ((NoteItem)newItemObj).Categories;
		                itemSize = ((NoteItem)newItemObj).Size;

		                msgFrom = ((NoteItem)newItemObj).SenderName;
		                msgSubject = ((NoteItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((NoteItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }
		                //If TaskItem
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK)
		            {
		                // Task status codes 0 to 4 map to the listed labels; any other code leaves
		                // Status empty.
		                msgEntryType = "IPM.Task";
		                msgSubject = ((TaskItem)newItemObj).Subject;
		                msgStatusIndex = ((TaskItem)newItemObj).Status;
		                switch (msgStatusIndex)
		                {
		                    case 0:
		                        msgStatus = "Not Started";
		                        break;
		                    case 1:
		                        msgStatus = "In Progress";
		                        break;
		                    case 2:
		                        msgStatus = "Completed";
		                        break;
		                    case 3:
		                        msgStatus = "Waiting on someone else";
		                        break;
		                    case 4:
		                        msgStatus = "Deferred";
		                        break;
		                }
		                // The due date goes through DateTime.ToString, so it uses the current
		                // culture's format.
		                System.DateTime dtDueDate = ((TaskItem)newItemObj).DueDate;
		                msgDueDate = dtDueDate.ToString();
		                int iCompelte = ((TaskItem)newItemObj).PercentComplete;
		                msgPercentCompelte = iCompelte.ToString();
		                msgCategories = ((TaskItem)newItemObj).Categories;
		                itemSize = ((TaskItem)newItemObj).Size;

		                msgFrom = ((TaskItem)newItemObj).SenderName;
		                msgSubject = ((TaskItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((TaskItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }
		                // If JournalItem 
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL)
		            {

		                // A journal entry fills type, start, duration and categories for the
		                // journal layout.
		                msgEntryType = "IPM.Journal";
		                msgType = ((JournalItem)newItemObj).Type;
		                msgSubject = ((JournalItem)newItemObj).Subject;
		                System.DateTime dtStart = ((JournalItem)newItemObj).Start;
		                msgStartTime = dtStart.ToString();
		                int iDuration = ((JournalItem)newItemObj).Duration;
		                msgDuration = iDuration.ToString();
		                msgCategories = ((JournalItem)newItemObj).Categories;
		                itemSize = ((JournalItem)newItemObj).Size;

		                msgFrom = ((JournalItem)newItemObj).SenderName;
		                msgSubject = ((JournalItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((JournalItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }
		                // If DistList item
		            else if (itemType == (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST)
		            {
		                // A distribution list reuses the contact columns: its list name as Full
		                // Name and its companies as Company.
		                msgEntryType = "IPM.DistList";
		                msgFullName = ((DistListItem)newItemObj).DLName;
		                msgCompanyName = ((DistListItem)newItemObj).Companies;
		                msgFileAs = ((DistListItem)newItemObj).FileAs;
		                msgCategories = ((DistListItem)newItemObj).Categories;
		                itemSize = ((DistListItem)newItemObj).Size;

		                msgFrom = ((DistListItem)newItemObj).SenderName;
		                msgSubject = ((DistListItem)newItemObj).Subject;
		                System.DateTime dtRecieved = ((DistListItem)newItemObj).ReceivedTime;
		                msgSentTime = dtRecieved.ToString();
		            }

		            // Integer division rounds down. For example, 1,572,864 bytes shows "1 Mb",
		            // 5,000 shows "4 Kb" and 900 shows "900 b".
		            int itemSizeInLittle = 0;
		            if ((itemSizeInLittle = (itemSize/(1024*1024))) > 0)
		            {
		                msgSize = itemSizeInLittle + " Mb";
		            }
		            else if ((itemSizeInLittle = (itemSize/(1024))) > 0)
		            {
		                msgSize = itemSizeInLittle + " Kb";
		            }
		            else
		            {
		                msgSize = itemSize + " b";
		            }

		            // The row layout follows the folder's image key, not the item's type. An email
		            // inside a Tasks folder is therefore shown in the task columns, with the
		            // fields it lacks left empty.
		            switch (imageKey)  // Complex Cases
		            {
		                case "Contacts.ico":
		                    // Eleven values: entry type for the icon column, eight contact fields,
		                    // size, and j for MessageID.
		                    contentGrid.Rows.Add(msgEntryType, msgFullName,
		                        msgCompanyName, msgFileAs, msgCategories, msgBusTelNos, msgBusFaxNos, msgHomeTelNos,
		                        msgMobileTelNos, msgSize, j);
		                    break;
		                case "Journals.ico":
		                    contentGrid.Rows.Add(msgEntryType, msgType, msgSubject,
		                        msgStartTime, msgDuration, msgCategories, msgSize, j);
		                    break;
		                case "Notes.ico":
		                    contentGrid.Rows.Add(msgEntryType, msgSubject, msgCreatedTime, msgCategories, msgSize, j);
		                    break;
		                case "Tasks.ico":
		                    contentGrid.Rows.Add(msgEntryType,
		                        msgSubject, msgStatus, msgDueDate, msgPercentCompelte, msgCategories, msgSize, j);
		                    break;
		                case "Calendar.ico":
		                    contentGrid.Rows.Add(msgEntryType,
		                        msgSubject, msgLocation, msgStartTime, msgEndTime, msgRecurrPattern, msgCategories, msgSize,
		                        j);
		                    break;
		                default:
		                    // The default layout: entry type, From, Subject, received time, size
		                    // and the item index.
		                    contentGrid.Rows.Add(msgEntryType, msgFrom, msgSubject,
		                        msgSentTime, msgSize, j);
		                    break;
		            }
		        }
		        catch (Exception)
		        {}
		    }

		    // Set Status Bar Message
		    progressStatusLabel.Text = "Ready";
		    // For example, with 3 rows from a total of 5 the text reads "Showing 3 items out of
		    // 5.".
		    if (contentGrid.Rows.Count > 0)
		    {
		        progressStatusLabel.Text = "Showing " + contentGrid.Rows.Count;
		        progressStatusLabel.Text += ((contentGrid.Rows.Count == 1) ? " item" : " items");
		        progressStatusLabel.Text += " out of " + folderOb.TotalRecoverableEmails + ".";
		    }

		    m_bPopulatingItems = false;
		    // Kept so contentGrid_MouseEnter can restore this count after hover hints overwrite
		    // the status bar.
		    m_strPopulateMsg = progressStatusLabel.Text;

		    if (contentGrid.Rows.Count > 0)
		    {
		        // Previews the folder's item at index 0 straight away.
		        SelectedEmailPreview(0);
		    }
		    return true;
		}
		/* View Data */
		/// <summary>
		/// To View data
		/// </summary>
		/// <param name="p_SelectedNode">Selected Node</param>
		/// <returns></returns>
		private string printDataGridHeader(TreeNode p_SelectedNode)
		{
		    // Adds columns for the node's image key and returns that key, so populateData builds
		    // rows to match. Every layout starts with the 25-pixel "Msg" column, which
		    // contentGrid_CellPainting draws as an icon, and ends with the hidden MessageID
		    // column.
		    string imageKey = p_SelectedNode.ImageKey;
		    switch (imageKey)     // Check For Complex Case
		        {
		        // Contact layout: a fixed icon column, eight auto-filled text columns with
		        // 80-pixel minimums, and a fixed 70-pixel Size column.
		        case "Contacts.ico":
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("FullName", "Full Name");
		            contentGrid.Columns["FullName"].MinimumWidth = 80;
		            contentGrid.Columns.Add("Company", "Company");
		            contentGrid.Columns["Company"].MinimumWidth = 80;
		            contentGrid.Columns.Add("FileAs", "File As");
		            contentGrid.Columns["FileAs"].MinimumWidth = 80;
		            contentGrid.Columns.Add("Categories", "Categories");
		            contentGrid.Columns["Categories"].MinimumWidth = 80;
		            contentGrid.Columns.Add("BusinessPhone", "Business Phone");
		            contentGrid.Columns["BusinessPhone"].MinimumWidth = 80;
		            contentGrid.Columns.Add("BusinessFax", "Business Fax");
		            contentGrid.Columns["BusinessFax"].MinimumWidth = 80;
		            contentGrid.Columns.Add("HomePhone", "Home Phone");
		            contentGrid.Columns["HomePhone"].MinimumWidth = 80;
		            contentGrid.Columns.Add("MobilePhone", "Mobile Phone");
		            contentGrid.Columns["MobilePhone"].MinimumWidth = 80;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		        // Journal layout: Subject is the only column that grows with the grid; the others
		        // have fixed widths.
		        case "Journals.ico":
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("EntryType", "EntryType");
		            contentGrid.Columns["EntryType"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["EntryType"].Width = 120;
		            contentGrid.Columns["EntryType"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Subject", "Subject");
		            contentGrid.Columns["Subject"].MinimumWidth = 240;
		            contentGrid.Columns.Add("Start", "Start");
		            contentGrid.Columns["Start"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Start"].Width = 120;
		            contentGrid.Columns["Start"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Duration", "Duration");
		            contentGrid.Columns["Duration"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Duration"].Width = 120;
		            contentGrid.Columns["Duration"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Categories", "Categories");
		            contentGrid.Columns["Categories"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Categories"].Width = 120;
		            contentGrid.Columns["Categories"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		        case "Notes.ico":
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("Subject", "Subject");
		            contentGrid.Columns["Subject"].MinimumWidth = 240;
		            contentGrid.Columns.Add("Created", "Created");
		            contentGrid.Columns["Created"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Created"].Width = 120;
		            contentGrid.Columns["Created"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Categories", "Categories");
		            contentGrid.Columns["Categories"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Categories"].Width = 120;
		            contentGrid.Columns["Categories"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		        // Task layout: the "%Complete" column name contains a percent sign and is used
		        // only as a lookup key.
		        case "Tasks.ico":
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("Subject", "Subject");
		            contentGrid.Columns["Subject"].MinimumWidth = 280;
		            contentGrid.Columns.Add("Status", "Status");
		            contentGrid.Columns["Status"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Status"].Width = 170;
		            contentGrid.Columns["Status"].MinimumWidth = 170;
		            contentGrid.Columns.Add("DueDate", "Due Date");
		            contentGrid.Columns["DueDate"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["DueDate"].Width = 140;
		            contentGrid.Columns["DueDate"].MinimumWidth = 140;
		            contentGrid.Columns.Add("%Complete", "% Complete");
		            contentGrid.Columns["%Complete"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["%Complete"].Width = 90;
		            contentGrid.Columns["%Complete"].MinimumWidth = 90;
		            contentGrid.Columns.Add("Categories", "Categories");
		            contentGrid.Columns["Categories"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Categories"].Width = 120;
		            contentGrid.Columns["Categories"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		        // Calendar layout: columns for location, start, end and recurrence pattern, in the
		        // order the calendar Rows.Add passes them.
		        case "Calendar.ico":
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("Subject", "Subject");
		            contentGrid.Columns["Subject"].MinimumWidth = 240;
		            contentGrid.Columns.Add("location", "location");
		            contentGrid.Columns["location"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["location"].Width = 120;
		            contentGrid.Columns["location"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Start", "Start");
		            contentGrid.Columns["Start"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Start"].Width = 120;
		            contentGrid.Columns["Start"].MinimumWidth = 120;
		            contentGrid.Columns.Add("End", "End");
		            contentGrid.Columns["End"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["End"].Width = 120;
		            contentGrid.Columns["End"].MinimumWidth = 120;
		            contentGrid.Columns.Add("RecurrencePattern", "Recurrence Pattern");
		            contentGrid.Columns["RecurrencePattern"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["RecurrencePattern"].Width = 120;
		            contentGrid.Columns["RecurrencePattern"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Categories", "Categories");
		            contentGrid.Columns["Categories"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Categories"].Width = 120;
		            contentGrid.Columns["Categories"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		        // Mail and every other key fall through to the From, Subject and received-time
		        // layout.
		        default:
		            contentGrid.Columns.Add("Msg", " ");
		            contentGrid.Columns["Msg"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Msg"].Width = 25;
		            contentGrid.Columns["Msg"].MinimumWidth = 25;
		            contentGrid.Columns.Add("From", "From");
		            contentGrid.Columns["From"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["From"].Width = 120;
		            contentGrid.Columns["From"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Subject", "Subject");
		            contentGrid.Columns["Subject"].MinimumWidth = 240;
		            contentGrid.Columns.Add("RecievedTime", "Recieved Time");
		            contentGrid.Columns["RecievedTime"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["RecievedTime"].Width = 120;
		            contentGrid.Columns["RecievedTime"].MinimumWidth = 120;
		            contentGrid.Columns.Add("Size", "Size");
		            contentGrid.Columns["Size"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		            contentGrid.Columns["Size"].Width = 70;
		            contentGrid.Columns["Size"].MinimumWidth = 70;
		            break;
		    }

		    // Hidden, it holds the folder item index j, which contentGrid_RowStateChanged parses
		    // to preview the right item.
		    contentGrid.Columns.Add("MessageID", "MessageID");
		    contentGrid.Columns["MessageID"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
		    contentGrid.Columns["MessageID"].Width = 70;
		    contentGrid.Columns["MessageID"].MinimumWidth = 70;
		    contentGrid.Columns["MessageID"].Visible = false;
		    return imageKey;
		}

		private void folderTree_MouseEnter(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Click folder to view data";
		}

		private void folderTree_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		/*
		 * @method function Disables all controls
		 * param void
		 * return boolean true 
		 */
		/// <summary>
		/// Disable all controls
		/// </summary>
		/// <returns>True</returns>
		private bool disableAllControls()
		{
		    // Disables only Close, the tree and the grid, and resets the preview; the save and
		    // export items keep their state and rely on their own guards.
		    closeToolStripMenuItem.Enabled = false;

		    Menu_Close.Enabled = false;

		    folderTree.Enabled = false;
		    contentGrid.Enabled = false;

            // An empty preview replaces whatever email was shown.
            MSGPreview objmsgPreview = new MSGPreview();
            initUserControl(ref objmsgPreview);

		    return true;
		}

		/*
		 * @method function Enables all controls
		 * param void
		 * return boolean true 
		 */
		/// <summary>
		/// Enable all controls
		/// </summary>
		/// <returns>True</returns>
		private bool enableAllControls()
		{
		    // Enables every save, export and close command in both the menu and the toolbar, plus
		    // the tree and the grid, and resets the preview.
		    saveScanToolStripMenuItem.Enabled = true;
		    exportToolStripMenuItem.Enabled = true;
		    recoverAsEMLToolStripMenuItem.Enabled = true;
		    recoverAsMSGToolStripMenuItem.Enabled = true;
		    closeToolStripMenuItem.Enabled = true;

		    Menu_SaveScan.Enabled = true;
		    Menu_ExportPST.Enabled = true;
		    Menu_ExportAsEML.Enabled = true;
		    Menu_ExportAsMSG.Enabled = true;

		    Menu_Close.Enabled = true;

		    folderTree.Enabled = true;
		    contentGrid.Enabled = true;

            MSGPreview objmsgPreview = new MSGPreview();
            initUserControl(ref objmsgPreview);

		    return true;
		}

		/// <summary>
		/// Draws Type of Items in dgItems
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void contentGrid_CellPainting(Object sender, DataGridViewCellPaintingEventArgs e)
		{
		    // Custom painting for column 0 of data rows (header cells have RowIndex -1). The cell
		    // value is the entry type string, and it is drawn as an icon instead of text.
		    if (e.ColumnIndex == 0 && e.RowIndex >= 0)
		    {
		        e.PaintBackground(e.ClipBounds, false);

		        Point pt;
		        pt = e.CellBounds.Location;

		        // Centres the 16-pixel image horizontally. For a 25-pixel cell, (25-16)/2 is 4 in
		        // integer division, so the icon starts 4 pixels in.
		        int horzcentering = (e.CellBounds.Width - mainImages.ImageSize.Width)/2;
		        pt.X += horzcentering;
		        pt.Y += 1;

		        //Display Specific Icons
		        String strValue = (string) e.Value;

		        // IPM.Note and any unlisted type fall to icon2.ico in the final else.
		        if (strValue == "IPM.Contact")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Contacts.ico"));
		        }
		            //if Calendar Type
		        else if (strValue == "IPM.Appointment")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Calendar.ico"));
		        }
		            //if Sticky Note Type
		        else if (strValue == "IPM.StickyNote")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Notes.ico"));
		        }
		            //if Task Type
		        else if (strValue == "IPM.Task")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Tasks.ico"));
		        }
		            //if Journal Type
		        else if (strValue == "IPM.Journal")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Journals.ico"));
		        }
		            //if Distribution List Type
		        else if (strValue == "IPM.DistList")
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("Groups.ico"));
		        }
		        else
		        {
		            mainImages.Draw(e.Graphics, pt, mainImages.Images.IndexOfKey("icon2.ico"));
		        }
		        // Marking the event handled stops the grid from also painting the type text over
		        // the icon.
		        e.Handled = true;
		    }
		}

		#endregion

		#region Position

		private void imagePanel_MouseEnter(Object sender, EventArgs e)
		{
		    // Hover hint for the banner panel.
		    progressStatusLabel.Text = m_AppName + " : " + "One click view of MS Outlook pst file";
		}

		private void imagePanel_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		/* Data list view mouse enter*/
		private void contentGrid_MouseEnter(Object sender, EventArgs e)
		{
		    // Restores the item count text that populateData saved, instead of a fixed hint.
		    progressStatusLabel.Text = m_strPopulateMsg;
		}

		/* Data list view mouse leave*/
		private void contentGrid_MouseLeave(Object sender, EventArgs e)
		{
		    progressStatusLabel.Text = "Ready";
		}

		#endregion

		#region Preview
		/// <summary>
		/// Creates a fresh MSGPreview, hides the attachment list and Open button, makes the body
		/// read-only, and swaps it into MsgPrevPanel. Because of the ref parameter, the caller's
		/// variable ends up pointing at the control now shown.
		/// </summary>
		private void initUserControl(ref MSGPreview p_objmsgPreview)
		{
		    p_objmsgPreview = new MSGPreview();
		    p_objmsgPreview.Dock = DockStyle.Fill;
		    p_objmsgPreview.AttachmentsComboBox.Visible = false;
		    p_objmsgPreview.btnOpen.Visible = false;
		    p_objmsgPreview.rchTxtBxforBody.ReadOnly = true;
		    // Clearing first ensures the panel only ever holds the newest preview control.
		    if (this.MsgPrevPanel.Controls.Count != 0)
		        this.MsgPrevPanel.Controls.Clear();

            this.MsgPrevPanel.Controls.Add(p_objmsgPreview);
		}

		/// <summary>
		/// Shows the item at f_intRowId of m_SelectedFolder. Only email items fill the preview;
		/// other types leave it empty. Header values are appended to each label's existing text,
		/// and long values are cut.
		/// </summary>
		private void SelectedEmailPreview(int f_intRowId)
		{
			EmailItem objEmailItem = null;
			MSGPreview objMsgPreview = null;
			Object itemToDisplay = null;
			int count = 0;
			int itemType = 0;
			int i = 0;

			string displayMsgFrom = "";
			string displayMsgSentOn = "";
			string displayMsgTo = "";
			string displayMsgCc = "";
			string displayMsgSubject = "";
			string displayMsgBody = "";
			string displayMsgHTMLBody = "";
			string displayMsgRTFBody = "";

			// A failed read or null item leaves the current preview untouched.
			if (m_SelectedFolder.GetItem(f_intRowId, out itemToDisplay, ref itemType) && itemToDisplay != null)
			{
			    // A new control replaces the preview before filling, so fields from the previous
			    // email never mix with this one.
			    initUserControl(ref objMsgPreview);
			    if (itemType == (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL)
			    {
			        objEmailItem = (EmailItem)itemToDisplay;
			        displayMsgFrom = objEmailItem.SenderName;
			        System.DateTime dtmSentOn = objEmailItem.SentOn;
			        displayMsgSentOn = dtmSentOn.ToString();

			        displayMsgTo = objEmailItem.To;
			        displayMsgCc = objEmailItem.CC;
			        displayMsgSubject = objEmailItem.Subject;
			        displayMsgBody = objEmailItem.Body;
			        displayMsgHTMLBody = objEmailItem.HTMLBody;
			        displayMsgRTFBody = objEmailItem.RTFBody;

			        // The attachment list is shown only if at least one attachment has a file
			        // name; the first name is selected.
			        if (objEmailItem.Attachments != null)
			        {
			            objMsgPreview.AttachmentsComboBox.Visible = true;
			            count = objEmailItem.Attachments.Count;
			            for (i = 0; i < count; i++)
			            {
			                // Attachments without a file name are left out of the list.
			                if (((PrinoVex.Recovery.Email.Attachment)objEmailItem.Attachments[i]).FileName != null)
			                {
			                    objMsgPreview.AttachmentsComboBox.Items.Add(((PrinoVex.Recovery.Email.Attachment)objEmailItem.Attachments[i]).FileName);
			                }
			            }
			            if (objMsgPreview.AttachmentsComboBox.Items.Count > 0)
			            {
			                objMsgPreview.AttachmentsComboBox.SelectedIndex = 0;
			            }
			            else
			            {
			                objMsgPreview.AttachmentsComboBox.Visible = false;
			            }
			        }
			        else
			        {
			            objMsgPreview.AttachmentsComboBox.Visible = false;
			        }
			        // From, sent time and Cc are cut to 35 characters, To and Subject to 65. For
			        // example, a 50-character sender shows its first 35 characters.
			        if (displayMsgFrom != null)
			        {
			            if (displayMsgFrom.Length > 35)
			                objMsgPreview.lblFrom.Text = objMsgPreview.lblFrom.Text + " " + displayMsgFrom.Substring(0, 35);
			            else
			                objMsgPreview.lblFrom.Text = objMsgPreview.lblFrom.Text + " " + displayMsgFrom;
			        }

			        if (displayMsgSentOn != null)
			        {
			            if (displayMsgSentOn.Length > 35)
			                objMsgPreview.lblSentOn.Text = objMsgPreview.lblSentOn.Text + " " + displayMsgSentOn.Substring(0, 35);
			            else
			                objMsgPreview.lblSentOn.Text = objMsgPreview.lblSentOn.Text + " " + displayMsgSentOn;
			        }

			        if (displayMsgTo != null)
			        {
			            if (displayMsgTo.Length > 65)
			                objMsgPreview.lblTo.Text = objMsgPreview.lblTo.Text + " " + displayMsgTo.Substring(0, 65);
			            else
			                objMsgPreview.lblTo.Text = objMsgPreview.lblTo.Text + " " + displayMsgTo;
			        }
			        
			        if (displayMsgCc != null)
			        {
			            if (displayMsgCc.Length > 35)
			                objMsgPreview.lblCc.Text = objMsgPreview.lblCc.Text + " " + displayMsgCc.Substring(0, 35);
			            else
			                objMsgPreview.lblCc.Text = objMsgPreview.lblCc.Text + " " + displayMsgCc;
			        }

			        if (displayMsgSubject != null)
			        {
			            if (displayMsgSubject.Length > 65)
			                objMsgPreview.lblSubject.Text = objMsgPreview.lblSubject.Text + " " + displayMsgSubject.Substring(0, 65);
			            else
			                objMsgPreview.lblSubject.Text = objMsgPreview.lblSubject.Text + " " + displayMsgSubject;
			        }

			        // An RTF body is shown with formatting; otherwise the plain-text body is
			        // shown.
			        if (displayMsgRTFBody != null)
			            objMsgPreview.rchTxtBxforBody.Rtf = displayMsgRTFBody;
			        else if (displayMsgBody != null)
			            objMsgPreview.rchTxtBxforBody.Text = displayMsgBody;
			    }
			}
		}
		#endregion

		/// <summary>
		/// Previews the item behind a newly selected row. The hidden MessageID cell gives the
		/// folder index, so the right item is read even when unreadable items left gaps in the
		/// rows.
		/// </summary>
		private void contentGrid_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
		{
		    if (e.Row.Index < 0)
		        return;

		    // Only a change into the selected state counts; deselection events are ignored.
		    if ((e.StateChanged & DataGridViewElementStates.Selected) != 0 && e.Row.Selected)
		    {
		        // Preview is skipped while any background job runs, and the same flag keeps this
		        // handler from re-entering while it loads an item.
		        if (m_bWorkInProgressFlag) return;

		        try
		        {
		            m_bWorkInProgressFlag = true;
		            int index = 0;

		            // A missing or non-numeric MessageID value throws here, and the catch simply
		            // leaves the preview unchanged.
		            index = int.Parse(contentGrid.Rows[e.Row.Index].Cells["MessageID"].Value.ToString());
		            SelectedEmailPreview(index);
		        }
		        catch
		        {
		        }
		        finally
		        {
		            // The flag is cleared in finally only on this path, where this handler set it,
		            // so a busy flag from a running job is never cleared here.
		            m_bWorkInProgressFlag = false;
		        }
		    }
		}
	}
}
