// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. No served package writes a PST, so the "PST store" is a
// plain-text listing at the given path: its folders and the items saved into them.
using System;
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
    public class RDOSession
    {
        private RDOPstStore m_PstStore;

        public RDOSession()
        {
        }

        /// <summary>
        /// The MAPI host: this stand-in plays Outlook itself, with one profile of its own.
        /// </summary>
        public string OutlookVersion
        {
            get { return "Redemption stand-in"; }
        }

        public string ProfileName
        {
            get { return "Redemption stand-in"; }
        }

        public bool LoggedOn
        {
            get { return m_PstStore != null; }
        }

        /// <summary>
        /// Creates the listing at p_Path, or opens it when it is already one (an existing file of
        /// any other kind is refused, never overwritten).
        /// </summary>
        public RDOPstStore LogonPstStore(string p_Path, int p_Format, string p_DisplayName, object p_Password, object p_Encryption)
        {
            m_PstStore = new RDOPstStore(p_Path, p_Format, p_DisplayName);
            return m_PstStore;
        }

        public void Logoff()
        {
            m_PstStore = null;
        }
    }

    public class RDOPstStore
    {
        internal const string ListingHeader = "Redemption stand-in listing (not a PST file)";
        private const string RootFolderName = "Top of Personal Folders";

        // Default folders of a new store: kind and name.
        private static readonly KeyValuePair<rdoDefaultFolders, string>[] m_arrDefaultFolders =
        {
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderInbox, "Inbox"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderSentMail, "Sent Items"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderDeletedItems, "Deleted Items"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderContacts, "Contacts"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderCalendar, "Calendar"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderTasks, "Tasks"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderNotes, "Notes"),
            new KeyValuePair<rdoDefaultFolders, string>(rdoDefaultFolders.olFolderJournal, "Journal")
        };

        private readonly string m_strListingPath;
        private readonly RDOFolder m_IPMRootFolder;

        internal RDOPstStore(string p_Path, int p_Format, string p_DisplayName)
        {
            m_strListingPath = p_Path;
            if (File.Exists(p_Path))
            {
                string[] arrLines = File.ReadAllLines(p_Path);
                if (arrLines.Length < 2 || arrLines[0] != ListingHeader || !arrLines[1].StartsWith("Store\t"))
                    throw new IOException(p_Path + " exists and is not a Redemption stand-in listing");

                // Rebuild the folder tree from the listing; parents are listed before children.
                m_IPMRootFolder = new RDOFolder(this, RootFolderName, arrLines[1].Split('\t')[1], "IPF.Note");
                List<RDOFolder> lstKnown = new List<RDOFolder>();
                lstKnown.Add(m_IPMRootFolder);
                foreach (string strLine in arrLines)
                {
                    string[] arrFields = strLine.Split('\t');
                    if (arrFields.Length < 3 || arrFields[0] != "Folder")
                        continue;
                    RDOFolder parent = null;
                    foreach (RDOFolder known in lstKnown)
                    {
                        if (arrFields[1].StartsWith(known.m_strFolderPath + "\\")
                            && (parent == null || known.m_strFolderPath.Length > parent.m_strFolderPath.Length))
                            parent = known;
                    }
                    if (parent == null)
                        continue;
                    lstKnown.Add(parent.Folders.attach(arrFields[1].Substring(parent.m_strFolderPath.Length + 1), arrFields[2]));
                }
            }
            else
            {
                m_IPMRootFolder = new RDOFolder(this, RootFolderName, "\\\\" + p_DisplayName, "IPF.Note");
                File.WriteAllText(p_Path, ListingHeader + Environment.NewLine);
                writeLine("Store", m_IPMRootFolder.m_strFolderPath, "format " + p_Format);
            }
        }

        public RDOFolder IPMRootFolder
        {
            get { return m_IPMRootFolder; }
        }

        /// <summary>
        /// Creates under the IPM root each default folder that is missing.
        /// </summary>
        public void ValidateIPMTree()
        {
            foreach (KeyValuePair<rdoDefaultFolders, string> kv in m_arrDefaultFolders)
            {
                if (m_IPMRootFolder.Folders.find(kv.Value) == null)
                    m_IPMRootFolder.Folders.Add(kv.Value, kv.Key);
            }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders p_FolderType)
        {
            foreach (KeyValuePair<rdoDefaultFolders, string> kv in m_arrDefaultFolders)
            {
                if (kv.Key != p_FolderType)
                    continue;
                RDOFolder folder = m_IPMRootFolder.Folders.find(kv.Value);
                if (folder != null)
                    return folder;
            }
            throw new System.Runtime.InteropServices.COMException("Default folder " + p_FolderType + " not found", unchecked((int)0x8004010F));
        }

        /// <summary>
        /// Appends one tab-separated line to the listing (opened, written and closed each time).
        /// </summary>
        internal void writeLine(params string[] p_arrFields)
        {
            string[] arrClean = new string[p_arrFields.Length];
            for (int i = 0; i < p_arrFields.Length; i++)
                arrClean[i] = (p_arrFields[i] ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            File.AppendAllText(m_strListingPath, string.Join("\t", arrClean) + Environment.NewLine);
        }
    }
}
