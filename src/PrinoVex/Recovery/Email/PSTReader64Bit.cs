/*
 * Recovers mail and contact items from a 64-bit mail data file into DataTables, working from
 * descriptor and index dictionaries shared through PSTReaderManager. The scan loops walk every
 * descriptor node and look its descriptor and list ids up in m_uniqueIndexDictList. Only blocks
 * whose end lies within m_fileStream are read, through readDescBlock and then readListBlock,
 * before the item becomes a table row. Progress goes out through ItemFound, from 35 up to 100.
 * After the scan, columns named by hex property ids are renamed through m_IDToNameDictList or
 * getItemNameFrmItemType, and recoverItem rebuilds one item into a caller's row, trying child
 * nodes when the node itself fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

using log4net;

using PrinoVex.Recovery.Email;

namespace PrinoVex.Recovery.Email
{
    [Serializable()]    
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region PSTReader platform specific members
        private bool m_bNameToIDMappingFound;
        private string m_StrFileName;
        [NonSerialized]
        private FileStream m_fileStream;
        [NonSerialized]
        private BinaryReader m_BinaryReader;
        private AdvSettings m_AdvSettingsObj;

        private bool m_bNameToIDSuccess;
        Folder[] m_FolderObj;
        private ArrayList m_Temparlist;
        private int m_iNoOfThreads;

        int m_iThreadProgressBar;
        Int64 m_iThreadBytesRead;
        private ArrayList m_arrDescMarkLst;
        private ArrayList m_arrIndexMarkLst;
        private ArrayList m_arrAMapMarkLst;
        private ArrayList m_arrPMapMarkLst;
        private ArrayList m_arrBCTabNormalMarkLst;
        private ArrayList m_arrBCTabCompMarkLst;
        private ArrayList m_arrBCTabHighMarkLst;
        private ArrayList m_arr7CTabNormalMarkLst;
        private ArrayList m_arr7CTabCompMarkLst;
        private ArrayList m_arr7CTabHighMarkLst;
        private ArrayList m_arrXBlockMarkLst;
        private ArrayList m_arrXXBlockMarkLst;
        private ArrayList m_arrSLBlockMarkLst;
        private ArrayList m_arrSIBlockMarkLst;
        private ArrayList m_allFolderIDList;
        private ArrayList m_allMessageList;
        /// <summary>
        /// Event for sending progress of searching a 64bit outlook data file
        /// </summary>
        [method: MethodImpl(MethodImplOptions.NoInlining)]
        [field: NonSerialized]
        public override event OnItemFound ItemFound;
        /// <summary>
        /// Event for sending progress while exporting 32bit/64bit outlook data file
        /// </summary>
        [method: MethodImpl(MethodImplOptions.NoInlining)]
        [field: NonSerialized]
        public override event OnExportProgress ExportProgress;
        /// <summary>
        /// Variable for logging for outlook data file reader
        /// </summary>
        public static ILog m_objLogFile;
        /// <summary>
        /// Static table, so all instances of the reader share one copy.
        /// </summary>
        private static byte[] m_arrCompressibleEncryption; //Compressible encryption table

        /// <summary>
        /// Static like the compressible table, and shared by all instances.
        /// </summary>
        private static byte[] m_arrHighEncryption1;
        private static byte[] m_arrHighEncryption2;  // High encryption table
            #endregion

        /// <summary>
        /// Advanced settings used by the reader
        /// </summary>
        public AdvSettings AdvSettingsObj
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_AdvSettingsObj;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_AdvSettingsObj = value;
            }
        }

        #region "Private methods of this class"
        /// <summary>
        /// Converts the bytes of the page into a hex string
        /// </summary>
        /// <param name="p_Page">Buffer (any memory location filled with some predefined value for the block)</param>
        /// <param name="p_iStartPos">Start position</param>
        /// <param name="p_iLen">Position to stop at</param>
        /// <param name="p_strBuilder">Resulting hex string</param>
        /// <returns>boolean - true/false</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool hexBytesToString(byte[] p_Page , int p_iStartPos,int p_iLen,out StringBuilder p_strBuilder)
        {
            // The builder is always created, so callers get an empty string rather than null when
            // no byte is in range.
            p_strBuilder = new StringBuilder();

            // p_iLen acts as an exclusive end index, not as a count, and the loop also stops at
            // the end of the buffer. For example, start 2 and end 4 over bytes 0A 1B 2C 3D 4E give
            // "2C3D".
            for (int hex = p_iStartPos; (hex < p_iLen) && (hex < p_Page.Length); ++hex)
            {
                p_strBuilder.Append(p_Page[hex].ToString("X2"));
            }
            // The result is always true, so callers cannot tell an empty range from a filled one
            // by the return value.
            return true;
        }

        /// <summary>
        /// Read the Ref value (This is always of 32 bits) 
        /// </summary>
        /// <param name="p_iRefValue">Pass value</param>
        /// <param name="p_iMapPageNo">Mapped Page no</param>
        /// <param name="p_iMapRecordNo">Mapped Record no</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readRefValue(int p_iRefValue, ref int p_iMapPageNo, ref int p_iMapRecordNo)
        {
            // Both outputs start at -1, which is what a caller sees when the catch path returns
            // false.
            p_iMapPageNo = -1;
            p_iMapRecordNo = -1;
            try
            {
                // The high 16 bits give the page number. The uint cast makes the shift logical, so
                // a value with the top bit set gives a page from 0x8000 upward instead of a
                // negative one. For example, 0x00030040 gives page 3.
                int pageNum = (int)(p_iRefValue & 0xFFFF0000); pageNum = (int)((uint)pageNum >> 16); p_iMapPageNo = pageNum;
                // The low 16 bits shifted right by 5 give the record number. For example,
                // 0x00030040 keeps 0x40, and 0x40 >> 5 is record 2.
                int recordNo = p_iRefValue & 0x0000FFFF; recordNo >>= 5; p_iMapRecordNo = recordNo;
                return true;

            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("readRefValue : Exception reading ref value(refValue)=" + p_iRefValue.ToString() + "; Exception : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Main logic to start the mail scan. This provide list view (as read from BTree) through the UI
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool recoverMails()
        {           
            BTreeDescLeafNode l_BTreeDescLeafNodeObj;
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_Desc;
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_List;
            
            MessageItem l_msgItemObj;
            int l_iRecoveredItems = 0;
            int l_iMailItemType = 0;
            int l_iEnryptionType = 0;

            int percentCompleted = 0;
            Int64 descID = 0;
            Int64 listID = 0;

            {
                try
                {
                    // The mail table must be set up before any row is added; if that fails the
                    // whole scan stops with false.
                    if(!initMailTable())
                    {
                        return false;
                    }

                    // The name-to-ID node is read once, before the item loop, and only when a node
                    // with that NID exists. If it is absent the scan still goes on.
                    if (PSTReaderManager.m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out l_BTreeDescLeafNodeObj))
                    {
                        readNameToIDMapping(ref l_BTreeDescLeafNodeObj);
                    }
                    // 35 marks the start of the item phase; the loop below spreads the remaining
                    // 65 points over the descriptor nodes.
                    if (ItemFound != null) ItemFound(35, 0);

                    foreach (KeyValuePair<Int64, BTreeDescLeafNode> pair in PSTReaderManager.m_uniqueDescDictList)
                    {
                        l_BTreeDescLeafNodeObj = pair.Value;
                        try
                        {
                            // The item type is reset for each node, so a node whose descriptor
                            // block is skipped is added with type 0.
                            l_iMailItemType = 0;
                            descID = l_BTreeDescLeafNodeObj.DescID;
                            listID = l_BTreeDescLeafNodeObj.ListID;

                            l_msgItemObj = new MessageItem();

                            // The descriptor id must be positive and present in the index, and
                            // offset plus size must not pass the file end. Otherwise the
                            // descriptor part is skipped, but the row is still added.
                            if (descID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(descID, out l_BTreeIndexLeafNodeObj_Desc))
                            {
                                if (((l_BTreeIndexLeafNodeObj_Desc.Offset) + (l_BTreeIndexLeafNodeObj_Desc.Size)) <= m_fileStream.Length)
                                {
                                    // The result of readDescBlock is not checked here, so an item
                                    // is added to the table even when its descriptor block could
                                    // not be read.
                                    readDescBlock(ref l_iMailItemType, ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_Desc, ref l_msgItemObj);
                                }
                            }

                            // The list block goes through the same checks, using the encryption
                            // type that readDescBlock produced through its ref parameter.
                            if (listID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(listID, out l_BTreeIndexLeafNodeObj_List))
                            {
                                if (((l_BTreeIndexLeafNodeObj_List.Offset) + (l_BTreeIndexLeafNodeObj_List.Size)) <= m_fileStream.Length)
                                {
                                    // A fresh dictionary for each item keeps list nodes of earlier
                                    // items out of this one.
                                    l_msgItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                                    readListBlock(ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_List, ref l_msgItemObj);
                                }
                            }
                            addRowToTable(ref l_msgItemObj, l_iMailItemType, PSTReaderManager.m_dTblEmail);
                            // The page buffers are dropped as soon as the row is built, so they
                            // are not held on to for the rest of the scan.
                            l_msgItemObj.ByteArrPages = null;
                            if (ItemFound != null)
                            {
                                // The counter only advances while a listener is attached, since it
                                // is used for nothing but the progress value.
                                l_iRecoveredItems++;
                                // For example, with 200 descriptor nodes, the 100th item reports
                                // 35 + 100*65/200 = 67. Integer division rounds down. The count is
                                // never zero here, because the loop runs over the same dictionary.
                                percentCompleted = 35 +
                                    (l_iRecoveredItems * 65 / PSTReaderManager.m_uniqueDescDictList.Count);
                                ItemFound(percentCompleted, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception in any single item ends the entire scan with false. The
                            // items after it are not tried.
                            m_objLogFile.Fatal("recoverMails : Exception recovering item(offset)=" + l_BTreeDescLeafNodeObj.FileOffset.ToString() + "; Exception : " + e.Message);
                            return false;
                        }
                    }


                    if (ItemFound != null)
                    {
                        // A final 100 is sent once the loop ends, before the columns are renamed
                        // and reordered.
                        percentCompleted = 100;
                        ItemFound(percentCompleted, 0);
                    }

                    //renaming of columns
                    getEmailTblActualName();

                    //Reordering of the coloumns in the data table
                    reorderEmailTblColumn(PSTReaderManager.m_dTblEmail);


                    m_objLogFile.Info("recoverMails : contact recovered successfully; Emails found = " + 0);

                    return true;
                }
                catch (Exception e)
                {
                    m_objLogFile.Fatal("recoverMails : Exception recovering contacts; Exception : " + e.Message);
                    return false;
                }
            }
        }
        /// <summary>
        /// Main logic to start the contact scan. This provide list view (as read from BTree) through the UI
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool recoverContacts()
        {
            BTreeDescLeafNode l_BTreeDescLeafNodeObj;
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_Desc;
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_List;
            
            MessageItem l_msgItemObj;
            int l_iRecoveredItems = 0;
            int l_iMailItemType = 0;            
            int l_iEnryptionType = 0;

            int percentCompleted =0;
            Int64 descID = 0;
            Int64 listID = 0;

            {
                try
                {
                    // Every call replaces the shared contact table with a new, empty table named
                    // "Contact".
                    PSTReaderManager.m_dTblMailObj = new DataTable("Contact");
                    if (PSTReaderManager.m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out l_BTreeDescLeafNodeObj))
                    {
                        readNameToIDMapping(ref l_BTreeDescLeafNodeObj);
                    }
                    // Same progress scale as the mail scan: 35 at the start, plus each item's
                    // share of the remaining 65.
                    if (ItemFound != null) ItemFound(35, 0);

                    foreach (KeyValuePair<Int64, BTreeDescLeafNode> pair in PSTReaderManager.m_uniqueDescDictList)
                    {
                        l_BTreeDescLeafNodeObj = pair.Value;
                        try
                        {
                            l_BTreeDescLeafNodeObj = pair.Value;

                            l_iMailItemType = 0;
                            descID = l_BTreeDescLeafNodeObj.DescID;
                            listID = l_BTreeDescLeafNodeObj.ListID;

                            l_msgItemObj = new MessageItem();

                            if (descID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(descID, out l_BTreeIndexLeafNodeObj_Desc))
                            {
                                if (((l_BTreeIndexLeafNodeObj_Desc.Offset) + (l_BTreeIndexLeafNodeObj_Desc.Size)) <= m_fileStream.Length)
                                {
                                    // Unlike the mail scan, a failed descriptor read skips the
                                    // node entirely. It adds no row and does not advance the
                                    // progress counter.
                                    if (!readDescBlock(ref l_iMailItemType, ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_Desc, ref l_msgItemObj))
                                    {
                                        continue;
                                    }
                                }
                            }

                            // The list block is read with the encryption type left by
                            // readDescBlock, under the same id and file-length checks.
                            if (listID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(listID, out l_BTreeIndexLeafNodeObj_List))
                            {
                                if (((l_BTreeIndexLeafNodeObj_List.Offset) + (l_BTreeIndexLeafNodeObj_List.Size)) <= m_fileStream.Length)
                                {
                                    l_msgItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                                    readListBlock(ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_List, ref l_msgItemObj);
                                }
                            }
                            // Contacts go into m_dTblMailObj, not into the email table.
                            addRowToTable(ref l_msgItemObj, l_iMailItemType, PSTReaderManager.m_dTblMailObj);
                            l_msgItemObj.ByteArrPages = null;
                            if (ItemFound != null)
                            {
                                l_iRecoveredItems++;
                                percentCompleted = 35 +
                                    (l_iRecoveredItems * 65 / PSTReaderManager.m_uniqueDescDictList.Count);
                                ItemFound(percentCompleted, 0);
                            }
                        }
                        catch (Exception e)
                        {
                            // As in the mail scan, one failing item aborts the whole contact scan.
                            m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + l_BTreeDescLeafNodeObj.FileOffset.ToString() + "; Exception : " + e.Message);
                            return false;
                        }
                    }
                    //renaming of columns
                    getContTblActualName(PSTReaderManager.m_dTblMailObj);

                    //Reordering of the coloumns in the data table
                    reorderContactTblColumn(PSTReaderManager.m_dTblMailObj);

                    // Here the final 100 is sent after renaming and reordering, not before as in
                    // the mail scan.
                    if (ItemFound != null)
                    {
                        percentCompleted = 100;
                        ItemFound(percentCompleted, 0);
                    }

                    m_objLogFile.Info("recoverContacts : contact recovered successfully; Contacts found = " + 0);
                    return true;
                }
                catch (Exception e)
                {
                    m_objLogFile.Fatal("recoverContacts : Exception recovering contacts; Exception : " + e.Message);
                    return false;
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool recoverItem(BTreeDescLeafNode p_contactObj,ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient,ref int p_iMailItemType)
        {
            // The outputs start as null and false, so a node with no children that fails returns
            // false with no tables.
            bool bReturn = false;
            p_allAttachments = null;
            p_allRecipient = null;

            // The node itself is tried first; children are only tried if it fails.
            if (recoverItemBase(p_contactObj,ref p_dataRowObj,out p_allAttachments,out p_allRecipient,ref p_iMailItemType))
            {
                bReturn = true;
            }
            else
            {
                // Children are tried from the last to the first, stopping at the first one that
                // recovers. The row type and tables from that attempt are what the caller gets.
                int iChildCount = (p_contactObj.ChildNodes == null) ? 0 : p_contactObj.ChildNodes.Count;

                while (!bReturn && iChildCount > 0)
                {
                    BTreeDescLeafNode l_BTreeDescLeafNodeObj = new BTreeDescLeafNode();
                    // Each child's fields are copied onto a new node, so the caller's child
                    // objects are never passed to recoverItemBase or changed by it.
                    l_BTreeDescLeafNodeObj.Id = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).Id;
                    l_BTreeDescLeafNodeObj.DescID = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).DescID;
                    l_BTreeDescLeafNodeObj.ListID = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).ListID;
                    l_BTreeDescLeafNodeObj.ParentID = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).ParentID;
                    l_BTreeDescLeafNodeObj.FileOffset = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).FileOffset;
                    l_BTreeDescLeafNodeObj.Unknown2 = ((BTreeDescLeafNode)(p_contactObj.ChildNodes[iChildCount - 1])).Unknown2;
                    iChildCount--;

                    if (recoverItemBase(l_BTreeDescLeafNodeObj, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType))
                    {
                        bReturn = true;
                    }
                }
            }

            // True means the node or one of its children was recovered into p_dataRowObj.
            return bReturn;
        }
        /// <summary>
        /// Recovers a single item into the given data row, along with its attachments and recipients
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool recoverItemBase(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType)
        {
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_Desc;
            BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_List;
            
            MessageItem l_msgItemObj;
            int l_iEnryptionType = 0;
            Int64 descID = 0;
            Int64 listID = 0;
            p_allAttachments = null;
            p_allRecipient = null;
            

            {
                try
                {
                    // The type is reset first, so a failed attempt does not pass on the type from
                    // an earlier one.
                    p_iMailItemType = 0;
                    
                    // Unlike the scan loops, both ids are masked here, clearing the top bit and
                    // the lowest bit before lookup. For example, 0x8000000000000025 becomes 0x24.
                    descID = p_contactObj.DescID & 0x7FFFFFFFFFFFFFFE;
                    listID = p_contactObj.ListID & 0x7FFFFFFFFFFFFFFE;

                    l_msgItemObj = new MessageItem();

                    if (descID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(descID, out l_BTreeIndexLeafNodeObj_Desc))
                    {
                        if (((l_BTreeIndexLeafNodeObj_Desc.Offset) + (l_BTreeIndexLeafNodeObj_Desc.Size)) <= m_fileStream.Length)
                        {
                            // If the descriptor block fails, the index node's own children are
                            // tried from last to first until one reads. If none does, the item is
                            // not recovered.
                            if (!readDescBlock(ref p_iMailItemType, ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_Desc, ref l_msgItemObj))
                            {
                                //Some time child objects have the context so tracking it...
                                bool bReturned_TracingContext = false;
                                int iChildCount = (l_BTreeIndexLeafNodeObj_Desc.ChildNodes == null) ? 0 : l_BTreeIndexLeafNodeObj_Desc.ChildNodes.Count;

                                while (!bReturned_TracingContext && iChildCount > 0)
                                {
                                    BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_Level2_Desc = new BTreeIndexLeafNode();
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.FileOffset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).FileOffset;
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.Id = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).Id;
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.Unknown = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).Unknown;
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.Offset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).Offset;
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.Size = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).Size;
                                    l_BTreeIndexLeafNodeObj_Level2_Desc.AllocTableOffset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_Desc.ChildNodes[iChildCount - 1])).AllocTableOffset;
                                    iChildCount--;

                                    // The type and encryption type are set to -1 before each child
                                    // attempt, so values left by the failed read above are not
                                    // passed in.
                                    p_iMailItemType = 0 - 1;
                                    l_iEnryptionType = 0 - 1;

                                    // Each attempt uses a new MessageItem, so data from a failed
                                    // read is not mixed into the next one.
                                    l_msgItemObj = new MessageItem();
                                    if (readDescBlock(ref p_iMailItemType, ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_Level2_Desc, ref l_msgItemObj))
                                    {
                                        bReturned_TracingContext = true;
                                    }
                                }

                                if (!bReturned_TracingContext) return false;
                            }

                            // The encryption type is stored on the item only when the descriptor
                            // block was in range. It comes from whichever read succeeded.
                            l_msgItemObj.EnryptionType = l_iEnryptionType;
                        }
                    }

                    if (listID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(listID, out l_BTreeIndexLeafNodeObj_List))
                    {
                        if (((l_BTreeIndexLeafNodeObj_List.Offset) + (l_BTreeIndexLeafNodeObj_List.Size)) <= m_fileStream.Length)
                        {
                            // The list block follows the same pattern: on failure, the index
                            // node's children are tried from last to first, and the item fails if
                            // none reads.
                            l_msgItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            if (!readListBlock(ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_List, ref l_msgItemObj))
                            {
                                //Some time child objects have the context so tracking it...
                                bool bReturned_TracingContext = false;
                                int iChildCount = (l_BTreeIndexLeafNodeObj_List.ChildNodes == null) ? 0 : l_BTreeIndexLeafNodeObj_List.ChildNodes.Count;

                                while (!bReturned_TracingContext && iChildCount > 0)
                                {
                                    BTreeIndexLeafNode l_BTreeIndexLeafNodeObj_Level2_List = new BTreeIndexLeafNode();
                                    l_BTreeIndexLeafNodeObj_Level2_List.FileOffset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).FileOffset;
                                    l_BTreeIndexLeafNodeObj_Level2_List.Id = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).Id;
                                    l_BTreeIndexLeafNodeObj_Level2_List.Unknown = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).Unknown;
                                    l_BTreeIndexLeafNodeObj_Level2_List.Offset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).Offset;
                                    l_BTreeIndexLeafNodeObj_Level2_List.Size = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).Size;
                                    l_BTreeIndexLeafNodeObj_Level2_List.AllocTableOffset = ((BTreeIndexLeafNode)(l_BTreeIndexLeafNodeObj_List.ChildNodes[iChildCount - 1])).AllocTableOffset;
                                    iChildCount--;

                                    // The list dictionary is reset before each child attempt, so
                                    // entries from a failed child are dropped.
                                    l_msgItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                                    if (readListBlock(ref l_iEnryptionType, ref l_BTreeIndexLeafNodeObj_Level2_List, ref l_msgItemObj))
                                    {
                                        bReturned_TracingContext = true;
                                    }
                                }

                                if (!bReturned_TracingContext) return false;
                            }
                        }
                    }

                    // The caller's row is filled only after both stages have passed, so a false
                    // return before this point leaves the row untouched.
                    ReadDataRowFromMessageItem(ref l_msgItemObj, ref p_dataRowObj);
                    
                    // The attachment and recipient tables are handed out only when the item built
                    // them; otherwise the outputs stay null.
                    if(l_msgItemObj.attachmentObjectTable != null)
                    {
                        p_allAttachments = l_msgItemObj.attachmentObjectTable;
                    }
                    if(l_msgItemObj.recipientTable != null)
                    {
                        p_allRecipient = l_msgItemObj.recipientTable;
                    }
                    l_msgItemObj.ByteArrPages = null;
                }
                catch (Exception e)
                {
                    m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + p_contactObj.FileOffset.ToString() + "; Exception : " + e.Message);
                    return false;
                }
                // Reaching this line means success even when both blocks were skipped by the id or
                // length checks, so the row is then filled from an empty MessageItem.
                return true;
            }
        }
        
        /// <summary>
        /// renaming of columns for Email system items
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getEmailTblActualName()
        {
            int l_iColumnCount = 0;
            int l_iPropertyID = 0;
            string l_sPropertyName = string.Empty;

            // False only when the email table does not exist; otherwise the columns are renamed in
            // place and the result is true.
            if (PSTReaderManager.m_dTblEmail != null)
            {
                // Renaming does not change the column count, so indexing by position stays valid
                // throughout the loop.
                for (int i = 0; i < PSTReaderManager.m_dTblEmail.Columns.Count; i++)
                {
                    l_sPropertyName = string.Empty;
                    DataColumn l_ColumnObj = PSTReaderManager.m_dTblEmail.Columns[i];

                    l_iPropertyID = 0;

                    try
                    {
                        // Column names are expected to be hexadecimal property ids. Any other name,
                        // such as one already given to the column, is left as it is.
                        l_iPropertyID = int.Parse(l_ColumnObj.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception e)
                    {
                        continue;
                    }

                    NameToIDEntry l_objNameToIDEntry;
                    if (PSTReaderManager.m_IDToNameDictList.TryGetValue(l_iPropertyID, out l_objNameToIDEntry))
                    {
                        // A mapping entry either points to another numeric id (iValue), which is
                        // then looked up as a known property, or, when iValue is -1, carries the
                        // name itself in data.
                        if (l_objNameToIDEntry.iValue != -1)
                        {
                            l_iPropertyID = l_objNameToIDEntry.iValue;
                        }
                        else
                        {
                            l_sPropertyName = l_objNameToIDEntry.data;
                        }
                    }

                    if (l_sPropertyName == string.Empty)
                    {
                        // If no mapping named the column, getItemNameFrmItemType is asked for a
                        // known name for the id. A generated name is used only when that also
                        // fails.
                        if (!getItemNameFrmItemType(l_iPropertyID, ref l_sPropertyName))
                        {
                            l_iColumnCount++;
                            // For an id with no known name, the generated name includes a running
                            // counter and the hex id. For example, the second such column with id
                            // 0x8005 becomes "#PrinoVex_Recovered_Field_#2-8005".
                            l_sPropertyName = "#PrinoVex_Recovered_Field_#" + l_iColumnCount + "-" + l_iPropertyID.ToString("x");
                        }
                    }

                    // The rename is skipped when another column already has that name, since names
                    // in a DataColumnCollection must be unique. The counter above has still
                    // advanced in that case.
                    if (PSTReaderManager.m_dTblEmail.Columns.IndexOf(l_sPropertyName) == -1)
                    {
                        l_ColumnObj.ColumnName = l_sPropertyName;
                    }
                }
                return true;
            }
            // Nothing is renamed when the email table is null.
            return false;
        }
        /// <summary>
        /// renaming of columns for contact system items
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getContTblActualName(DataTable p_dTblObj)
        {
            // The counter for generated names starts again at each call, so generated names can
            // repeat across tables.
            int l_iColumnCount = 0;
            int l_iPropertyID = 0;
            string l_sPropertyName = string.Empty;

            // Same steps as the email renaming, but applied to the table passed in, which lets
            // recoverContacts rename m_dTblMailObj.
            if (p_dTblObj != null)
            {
                for (int i = 0; i < p_dTblObj.Columns.Count; i++)
                {
                    l_sPropertyName = string.Empty;
                    DataColumn l_ColumnObj = p_dTblObj.Columns[i];

                    l_iPropertyID = 0;

                    try
                    {
                        // Same parsing as for the email table: a name that is not hexadecimal
                        // is left as it is.
                        l_iPropertyID = int.Parse(l_ColumnObj.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception e)
                    {
                        continue;
                    }

                    NameToIDEntry l_objNameToIDEntry;
                    // The mapping works as in the email case: a numeric iValue replaces the id,
                    // and -1 means data holds the name.
                    if (PSTReaderManager.m_IDToNameDictList.TryGetValue(l_iPropertyID, out l_objNameToIDEntry))
                    {
                        if (l_objNameToIDEntry.iValue != -1)
                        {
                            l_iPropertyID = l_objNameToIDEntry.iValue;
                        }
                        else
                        {
                            l_sPropertyName = l_objNameToIDEntry.data;
                        }
                    }

                    if (l_sPropertyName == string.Empty)
                    {
                        // When no known name exists, the generated name pairs the running counter
                        // with the hex id. For example, the first unknown column with id 0x8010
                        // becomes "#PrinoVex_Recovered_Field_#1-8010".
                        if (!getItemNameFrmItemType(l_iPropertyID, ref l_sPropertyName))
                        {
                            l_iColumnCount++;
                            l_sPropertyName = "#PrinoVex_Recovered_Field_#" + l_iColumnCount + "-" + l_iPropertyID.ToString("x");
                        }
                    }

                    // A generated or mapped name that another column already uses leaves this
                    // column with its hex name.
                    if (p_dTblObj.Columns.IndexOf(l_sPropertyName) == -1)
                    {
                        l_ColumnObj.ColumnName = l_sPropertyName;
                    }
                }
                return true;
            }
            // False only for a null table argument.
            return false;
        }
        #endregion
    }//CLASS
}
