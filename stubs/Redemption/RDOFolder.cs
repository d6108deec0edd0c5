// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. Folders of the stand-in store and their collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Redemption
{
    public class RDOFolder
    {
        internal readonly RDOPstStore m_Store;
        internal readonly string m_strFolderPath;
        internal readonly string m_strContainerClass;
        private readonly string m_strName;
        private readonly RDOFolders m_Folders;
        private readonly RDOItems m_Items;

        internal RDOFolder(RDOPstStore p_Store, string p_Name, string p_FolderPath, string p_ContainerClass)
        {
            m_Store = p_Store;
            m_strName = p_Name;
            m_strFolderPath = p_FolderPath;
            m_strContainerClass = p_ContainerClass;
            m_Folders = new RDOFolders(this);
            m_Items = new RDOItems(this);
        }

        public string Name
        {
            get { return m_strName; }
        }

        public RDOFolders Folders
        {
            get { return m_Folders; }
        }

        public RDOItems Items
        {
            get { return m_Items; }
        }

        internal static string containerClassOf(rdoDefaultFolders p_FolderType)
        {
            switch (p_FolderType)
            {
                case rdoDefaultFolders.olFolderContacts: return "IPF.Contact";
                case rdoDefaultFolders.olFolderCalendar: return "IPF.Appointment";
                case rdoDefaultFolders.olFolderJournal: return "IPF.Journal";
                case rdoDefaultFolders.olFolderNotes: return "IPF.StickyNote";
                case rdoDefaultFolders.olFolderTasks: return "IPF.Task";
                default: return "IPF.Note";
            }
        }
    }

    public class RDOFolders : IEnumerable
    {
        private readonly RDOFolder m_ParentFolder;
        private readonly List<RDOFolder> m_lstFolders = new List<RDOFolder>();

        internal RDOFolders(RDOFolder p_ParentFolder)
        {
            m_ParentFolder = p_ParentFolder;
        }

        /// <summary>
        /// Creates a subfolder of the given kind (an rdoDefaultFolders value) and writes it to the
        /// listing; a name already present (case-insensitive) throws, as MAPI's collision error.
        /// </summary>
        public RDOFolder Add(string p_Name, object p_Type)
        {
            if (find(p_Name) != null)
                throw new System.Runtime.InteropServices.COMException("A folder named \"" + p_Name + "\" already exists", unchecked((int)0x80040604));
            rdoDefaultFolders folderType = p_Type == null ? rdoDefaultFolders.olFolderInbox : (rdoDefaultFolders)Convert.ToInt32(p_Type);
            RDOFolder folder = attach(p_Name, RDOFolder.containerClassOf(folderType));
            // Unlike Redemption, which creates the folder in the store itself, the new folder here
            // lives only in this collection's in-memory list plus the single line handed to the
            // store's writeLine.
            m_ParentFolder.m_Store.writeLine("Folder", folder.m_strFolderPath, folder.m_strContainerClass);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstFolders.GetEnumerator();
        }

        internal RDOFolder attach(string p_Name, string p_ContainerClass)
        {
            RDOFolder folder = new RDOFolder(m_ParentFolder.m_Store, p_Name, m_ParentFolder.m_strFolderPath + "\\" + p_Name, p_ContainerClass);
            m_lstFolders.Add(folder);
            return folder;
        }

        internal RDOFolder find(string p_Name)
        {
            foreach (RDOFolder folder in m_lstFolders)
            {
                if (string.Equals(folder.Name, p_Name, StringComparison.OrdinalIgnoreCase))
                    return folder;
            }
            return null;
        }
    }

    public class RDOItems
    {
        private readonly RDOFolder m_ParentFolder;

        internal RDOItems(RDOFolder p_ParentFolder)
        {
            m_ParentFolder = p_ParentFolder;
        }

        /// <summary>
        /// Creates an unsaved item of the given rdoItemType bound to this folder.
        /// </summary>
        public RDOMail Add(object p_Type)
        {
            // Redemption's Items.Add also takes a message class string such as "IPM.Note"; in this
            // stub a non-numeric string makes Convert.ToInt32 throw FormatException, and a number
            // outside the seven handled kinds throws ArgumentException.
            rdoItemType itemType = p_Type == null ? rdoItemType.olMailItem : (rdoItemType)Convert.ToInt32(p_Type);
            RDOMail item;
            switch (itemType)
            {
                case rdoItemType.olMailItem: item = new RDOMail(); break;
                case rdoItemType.olContactItem: item = new RDOContactItem(); break;
                case rdoItemType.olAppointmentItem: item = new RDOAppointmentItem(); break;
                case rdoItemType.olNoteItem: item = new RDONoteItem(); break;
                case rdoItemType.olTaskItem: item = new RDOTaskItem(); break;
                case rdoItemType.olJournalItem: item = new RDOJournalItem(); break;
                case rdoItemType.olDistributionListItem: item = new RDODistListItem(); break;
                default: throw new ArgumentException("Unsupported item type " + itemType, "p_Type");
            }
            item.m_ParentFolder = m_ParentFolder;
            return item;
        }
    }
}
