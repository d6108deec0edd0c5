/*
 * Recovers items from a mail store file into DataTables. It walks the shared descriptor dictionary
 * and resolves each entry's descriptor and list IDs through the shared index dictionary. It then
 * reads the referenced blocks into a MessageItem and turns that item into a row. Bulk recovery
 * reads the name-to-ID mapping node first when it is present, adds one row per entry, and only
 * after the loop renames the table's hex property-ID columns to readable names and reorders them.
 * Single-item recovery falls back to child nodes, from the last to the first, when a block cannot
 * be read. Progress goes out through ItemFound as a percentage from 35 to 100.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;

#pragma warning disable 660 
#pragma warning disable 661

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public partial class PSTReader32Bit : PSTReaderManager
    {
        private bool m_bNameToIDMappingFound;
        private string m_StrFileName;
        [NonSerialized]
        private FileStream m_fileStream;
        [NonSerialized]
        private BinaryReader m_BinaryReader;
        private AdvSettings m_AdvSettingsObj;
        private bool m_bNameToIDSuccess;
        private Folder[] m_FolderObj;
        private ArrayList m_Temparlist;
        private int m_iNoOfThreads;
        private int m_iThreadProgressBar;
        private long m_iThreadBytesRead;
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
        /// Shared by all instances. Each caught exception below is logged through it at Fatal
        /// level, so it must be assigned before recovery runs, or the catch blocks themselves would
        /// throw.
        /// </summary>
        public static log4net.ILog m_objLogFile;

        private static byte[] m_arrCompressibleEncryption;
        private static byte[] m_arrHighEncryption1;
        private static byte[] m_arrHighEncryption2;
        [field: NonSerialized]
        public override event OnItemFound ItemFound;
        [field: NonSerialized]
        public override event OnExportProgress ExportProgress;
        public AdvSettings AdvSettingsObj
        {
            get { return m_AdvSettingsObj; }
            set { m_AdvSettingsObj = value; }
        }
        #region Private Member functions

        /// <summary>
        /// Appends each byte as two uppercase hex digits. p_iLen acts as an exclusive end position,
        /// not a count, and the loop also stops at the array end. For example, with start 2 and
        /// p_iLen 5 on a 10-byte page, bytes 2, 3 and 4 give six characters. A start at or past
        /// p_iLen yields an empty builder, and the result is always true.
        /// </summary>
        private bool hexBytesToString(byte[] p_Page, int p_iStartPos, int p_iLen, out StringBuilder p_strBuilder)
        {
            p_strBuilder = new StringBuilder();
            for (int i = p_iStartPos; i < p_iLen && i < p_Page.Length; i++)
            {
                p_strBuilder.Append(p_Page[i].ToString("X2"));
            }
            return true;
        }

        
        /// <summary>
        /// Splits a 32-bit reference into two parts. The map page number comes from the high 16
        /// bits, and the record number comes from the low 16 bits with their lowest 5 bits dropped.
        /// For example, 0x00030060 gives page 3 and record 0x60 &gt;&gt; 5 = 3. Both outputs are
        /// set to -1 first, so they read -1 if the method returns false.
        /// </summary>
        private bool readRefValue(int p_iRefValue, ref int p_iMapPageNo, ref int p_iMapRecordNo)
        {
            p_iMapPageNo = -1;
            p_iMapRecordNo = -1;
            try
            {
                int iMask = unchecked((int)0xffff0000);
                int iMapPageNo = (p_iRefValue & iMask);
                // Shifting as uint makes the shift logical, so a reference with its top bit set
                // still yields a page from 0 to 65535. For example, 0xFFFF0000 gives 65535 rather
                // than -1.
                iMapPageNo = (int)((uint)iMapPageNo >> 16);
                p_iMapPageNo = iMapPageNo;
                iMask = 0x0000ffff;
                int iMapRecordNo = p_iRefValue & iMask;
                iMapRecordNo >>= 5;
                p_iMapRecordNo = iMapRecordNo;
                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("readRefValue : Exception reading ref value(refValue)=" + p_iRefValue + "; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills the email table with one row per descriptor entry. It returns false at once if the
        /// table step fails, and also when any single item throws, which abandons the rest of the
        /// loop. Items whose descriptor block fails to read are skipped without a row.
        /// </summary>
        private bool recoverMails()
        {
            BTreeDescLeafNode p_mailObj;
            BTreeIndexLeafNode iNode, iLNode;
            MessageItem p_mailItemObj;
            int iExpPer = 0;
            int iProgPer = 0;
            int lEncryptionType = 0;
            int iMailItemType = 0;
            long descID = 0;
            long listNodeID = 0;
            string outputFile = string.Empty;
            try
            {
                // Runs before anything else; a false result ends recovery before any progress is
                // reported.
                if (!initMailTable())
                {
                    return false;
                }
                /*
                * Read the NameToID Mapping dict node
                * */
                if (m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out p_mailObj))
                    readNameToIDMapping(ref p_mailObj);

                // Reports a fixed 35 once the mapping step is done; the per-item reports below
                // spread the remaining 65 points over the entries.
                if (this.ItemFound != null)
                    ItemFound(35, 0);

                foreach (KeyValuePair<long, BTreeDescLeafNode> kvp in PSTReaderManager.m_uniqueDescDictList)
                {
                    p_mailObj = kvp.Value;
                    try
                    {
                        iMailItemType = 0;
                        descID = p_mailObj.DescID;
                        listNodeID = p_mailObj.ListID;
                        p_mailItemObj = new MessageItem();

                        // The descriptor block is read only for a positive ID that is found in the
                        // index and whose block lies inside the file. Otherwise the item still
                        // goes on to the list block and gets a row.
                        if (descID > 0 && m_uniqueIndexDictList.TryGetValue(descID, out iNode) &&
                            iNode.Offset + iNode.Size <= m_fileStream.Length)
                        {
                            if (!readDescBlock(ref iMailItemType, ref lEncryptionType, ref iNode, ref p_mailItemObj))
                            {
                                continue;
                            }
                        }

                        if (listNodeID > 0 && m_uniqueIndexDictList.TryGetValue(listNodeID, out iLNode) &&
                            iLNode.Offset + iLNode.Size <= m_fileStream.Length)
                        {
                            p_mailItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            // lEncryptionType is declared outside the loop and is not reset per
                            // item. When no descriptor block is read for this item, it holds
                            // whatever the previous iteration left. The result of readListBlock is
                            // not checked, so a failed list read still produces a row.
                            readListBlock(ref lEncryptionType, ref iLNode, ref p_mailItemObj);
                        }

                        addRowToTable(ref p_mailItemObj, iMailItemType, m_dTblEmail);
                        /*
                         * Byte array of this item is now not required.
                         * free the memory
                         * */
                        p_mailItemObj.ByteArrPages = null;

                        if (this.ItemFound != null)
                        {
                            iExpPer++;
                            // Multiplying before dividing keeps integer precision: with 200
                            // entries, the 50th counted item gives 35 + 3250 / 200 = 51. Skipped
                            // items do not count, so the last per-item report can stay below 100,
                            // which the explicit 100 after the loop covers.
                            iProgPer = 35 + (iExpPer * 65 / m_uniqueDescDictList.Count);
                            this.ItemFound(iProgPer, 0);
                        }
                    }
                    catch (Exception e1)
                    {
                        m_objLogFile.Fatal("recoverMails : Exception recovering item(offset)=" + p_mailObj.FileOffset + "; Exception : " + e1.Message);
                        // Returning here abandons all remaining entries; rows added so far stay in
                        // the email table.
                        return false;
                    }
                }

                if (this.ItemFound != null)
                {
                    iProgPer = 100;
                    this.ItemFound(iProgPer, 0);
                }
                // Renaming runs once, after every item has added its columns, so columns added by
                // any item are translated before the columns are reordered.
                getEmailTblActualName();
                reorderEmailTblColumn(m_dTblEmail);
                m_objLogFile.Info("recoverMails : contact recovered successfully; Emails found = " + 0);
                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("recoverMails : Exception recovering contacts; Exception : " + e.Message);
                return false;
            }
        }

        
        /// <summary>
        /// Follows the same per-entry flow as recoverMails, with three differences. Each call
        /// starts a new DataTable named Contact, replacing any table previously held in
        /// m_dTblMailObj. No table initialisation step runs first. Column renaming and reordering
        /// happen before the final 100% report.
        /// </summary>
        private bool recoverContacts()
        {
            BTreeDescLeafNode p_contactObj;
            BTreeIndexLeafNode iNode, iLNode;
            MessageItem p_contactItemObj;
            int iExpPer = 0;
            int iProgPer = 0;
            int lEncryptionType = 0;
            int iMailItemType = 0;
            long descID = 0;
            long listNodeID = 0;
            string outputFile = string.Empty;
            try
            {
                /*
                * Read the NameToID Mapping dict node
                * */
                m_dTblMailObj = new DataTable("Contact");
                if (m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out p_contactObj))
                    readNameToIDMapping(ref p_contactObj);

                if (this.ItemFound != null)
                    ItemFound(35, 0);


                foreach (KeyValuePair<long, BTreeDescLeafNode> kvp in PSTReaderManager.m_uniqueDescDictList)
                {
                    p_contactObj = kvp.Value;
                    try
                    {
                        p_contactObj = kvp.Value;
                        iMailItemType = 0;
                        descID = p_contactObj.DescID;
                        listNodeID = p_contactObj.ListID;
                        p_contactItemObj = new MessageItem();

                        if (descID > 0 && m_uniqueIndexDictList.TryGetValue(descID, out iNode) &&
                            iNode.Offset + iNode.Size <= m_fileStream.Length)
                        {
                            if (!readDescBlock(ref iMailItemType, ref lEncryptionType, ref iNode, ref p_contactItemObj))
                                continue;

                        }

                        if (listNodeID > 0 && m_uniqueIndexDictList.TryGetValue(listNodeID, out iLNode) &&
                            iLNode.Offset + iLNode.Size <= m_fileStream.Length)
                        {
                            p_contactItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            readListBlock(ref lEncryptionType, ref iLNode, ref p_contactItemObj);
                        }

                        // Rows go into this call's own Contact table rather than the shared email
                        // table.
                        addRowToTable(ref p_contactItemObj, iMailItemType, m_dTblMailObj);
                        /*
                         * Byte array of this item is now not required.
                         * free the memory
                         * */
                        p_contactItemObj.ByteArrPages = null;

                        if (this.ItemFound != null)
                        {
                            iExpPer++;
                            iProgPer = 35 + (iExpPer * 65 / m_uniqueDescDictList.Count);
                            this.ItemFound(iProgPer, 0);
                        }
                    }
                    catch (Exception e1)
                    {
                        m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + p_contactObj.FileOffset + "; Exception : " + e1.Message);
                        return false;
                    }
                }
                // Column names are translated on this method's own table, with the placeholder
                // numbering starting again at 1.
                getContTblActualName(m_dTblMailObj);
                reorderContactTblColumn(m_dTblMailObj);
                if (this.ItemFound != null)
                {
                    iProgPer = 100;
                    this.ItemFound(iProgPer, 0);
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

        
        //return true only if message is recovered successfully
        internal override bool recoverItem(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType)
        {
            // Tries the entry itself first, then each of its child descriptor nodes from the last
            // to the first, stopping at the first success. For example, with three children the
            // order is index 2, then 1, then 0. A null or empty ChildNodes list means no fallback
            // attempts, and the result is false when every attempt fails.
            bool bRecovered = false;
            p_allAttachments = null;
            p_allRecipient = null;

            if (recoverItemBase(p_contactObj, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType))
            {
                bRecovered = true;
            }
            else
            {
                int iTempCount = p_contactObj.ChildNodes != null ? p_contactObj.ChildNodes.Count : 0;
                while (!bRecovered && iTempCount > 0)
                {
                    // Only six identifying fields are copied into a fresh node; recoverItemBase
                    // reads just the DescID, ListID and FileOffset of the node it is given.
                    BTreeDescLeafNode p_tempContactObj = new BTreeDescLeafNode();
                    p_tempContactObj.Id = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).Id;
                    p_tempContactObj.DescID = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).DescID;
                    p_tempContactObj.ListID = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).ListID;
                    p_tempContactObj.ParentID = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).ParentID;
                    p_tempContactObj.FileOffset = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).FileOffset;
                    p_tempContactObj.Unknown2 = ((BTreeDescLeafNode)p_contactObj.ChildNodes[iTempCount - 1]).Unknown2;

                    iTempCount = iTempCount - 1;

                    if (recoverItemBase(p_tempContactObj, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType))
                    {
                        bRecovered = true;
                    }
                }
            }

            return bRecovered;
        }

        
        //return true only if message is recovered successfully
        internal bool recoverItemBase(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType)
        {
            // Builds one row from a single descriptor entry. If either block fails to read, it is
            // retried from that index node's children, last to first. The method returns false
            // only if no child succeeds or an exception is caught. An entry whose descriptor and
            // list IDs are both missing from the index still returns true, with a row built from
            // an empty MessageItem.
            BTreeIndexLeafNode iNode, iLNode;
            MessageItem p_contactItemObj;
            int lEncryptionType = 0;
            long descID = 0;
            long listNodeID = 0;
            string outputFile = string.Empty;
            bool bRetStatus = false;

            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                p_iMailItemType = 0;
                // The mask keeps only bits 1 through 31, so bit 0 is cleared before lookup: a
                // DescID of 0x2D is looked up as 0x2C. The bulk loops in recoverMails and
                // recoverContacts look IDs up unmasked.
                descID = p_contactObj.DescID & 0xFFFFFFFE;
                listNodeID = p_contactObj.ListID & 0xFFFFFFFE;
                p_contactItemObj = new MessageItem();

                if (descID > 0 && m_uniqueIndexDictList.TryGetValue(descID, out iNode) &&
                    iNode.Offset + iNode.Size <= m_fileStream.Length)
                {
                    if (!readDescBlock(ref p_iMailItemType, ref lEncryptionType, ref iNode, ref p_contactItemObj))
                    {
                        bRetStatus = false;

                        int iTempCount1 = iNode.ChildNodes != null ? iNode.ChildNodes.Count : 0;
                        while (!bRetStatus && iTempCount1 > 0)
                        {
                            BTreeIndexLeafNode iTempNode = new BTreeIndexLeafNode();
                            iTempNode.FileOffset = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).FileOffset;
                            iTempNode.Id = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).Id;
                            iTempNode.Unknown = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).Unknown;
                            iTempNode.Offset = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).Offset;
                            iTempNode.Size = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).Size;
                            iTempNode.AllocTableOffset = ((BTreeIndexLeafNode)iNode.ChildNodes[iTempCount1 - 1]).AllocTableOffset;

                            iTempCount1 = iTempCount1 - 1;

                            // Each retry starts from -1 type and encryption values and a new
                            // MessageItem, so nothing read by a failed attempt carries into the
                            // next one.
                            p_iMailItemType = -1;
                            lEncryptionType = -1;
                            p_contactItemObj = new MessageItem();
                            if (readDescBlock(ref p_iMailItemType, ref lEncryptionType, ref iTempNode, ref p_contactItemObj))
                            {
                                bRetStatus = true;
                            }
                        }
                        if(!bRetStatus)
                            return false;
                    }
                    // Stored only when a descriptor node was found. When none was, lEncryptionType
                    // stays 0 for the list read below.
                    p_contactItemObj.EnryptionType = lEncryptionType;
                }

                if (listNodeID > 0 && m_uniqueIndexDictList.TryGetValue(listNodeID, out iLNode) &&
                    iLNode.Offset + iLNode.Size <= m_fileStream.Length)
                {
                    p_contactItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                    if (!readListBlock(ref lEncryptionType, ref iLNode, ref p_contactItemObj))
                    {
                        bRetStatus = false;

                        int iTempCount1 = iLNode.ChildNodes != null ? iLNode.ChildNodes.Count : 0;
                        while (!bRetStatus && iTempCount1 > 0)
                        {
                            BTreeIndexLeafNode iTempNode = new BTreeIndexLeafNode();
                            iTempNode.FileOffset = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).FileOffset;
                            iTempNode.Id = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).Id;
                            iTempNode.Unknown = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).Unknown;
                            iTempNode.Offset = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).Offset;
                            iTempNode.Size = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).Size;
                            iTempNode.AllocTableOffset = ((BTreeIndexLeafNode)iLNode.ChildNodes[iTempCount1 - 1]).AllocTableOffset;

                            iTempCount1 = iTempCount1 - 1;

                            // A fresh dictionary per retry drops any list entries collected by the
                            // failed attempt.
                            p_contactItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            
                            if (readListBlock(ref lEncryptionType,ref iTempNode, ref p_contactItemObj))
                            {
                                bRetStatus = true;
                            }
                        }
                        if (!bRetStatus)
                            return false;
                    }
                    
                }

                // Reached only when each block that is present has been read, either directly or
                // through a child. The row is filled once from the final MessageItem, and the
                // attachment and recipient tables are handed out only when the item built them.
                ReadDataRowFromMessageItem(ref p_contactItemObj, ref p_dataRowObj);
                if (p_contactItemObj.attachmentObjectTable != null)
                    p_allAttachments = p_contactItemObj.attachmentObjectTable;
                if (p_contactItemObj.recipientTable != null)
                    p_allRecipient = p_contactItemObj.recipientTable;

                /*
                 * Byte array of this item is now not required.
                 * free the memory
                 * */
                p_contactItemObj.ByteArrPages = null;
                return true;
            }
            catch (Exception e1)
            {
                m_objLogFile.Fatal("recoverContacts : Exception recovering item(offset)=" + p_contactObj.FileOffset + "; Exception : " + e1.Message);
                return false;
            }
        }

        /// <summary>
        /// Renames each email-table column whose name parses as hex. A mapping entry with a numeric
        /// ID redirects the lookup to that ID. An entry whose iValue is -1 supplies its stored name
        /// directly. Anything still unnamed gets a numbered placeholder. Returns false only when
        /// the table is null.
        /// </summary>
        private bool getEmailTblActualName()
        {
            int iUnKnownFields = 0;

            if (PSTReaderManager.m_dTblEmail != null)
            {
                for (int l = 0; l < PSTReaderManager.m_dTblEmail.Columns.Count; l++)
                {
                    string MessageProps;
                    DataColumn currLocColumn = m_dTblEmail.Columns[l];
                    int iTmpColName = 0;

                    try
                    {
                        // Column names are expected to be hexadecimal property IDs such as "3001".
                        // A name that does not parse, such as one already given, is left as it is.
                        iTmpColName = int.Parse(currLocColumn.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    NameToIDEntry iValue;
                    MessageProps = string.Empty;
                    if (PSTReaderManager.m_IDToNameDictList.TryGetValue(iTmpColName, out iValue))
                    {
                        // For example, a column named 8005 whose entry holds iValue 0x3001 is
                        // named from property 0x3001 through getItemNameFrmItemType. If a
                        // placeholder is still needed, it then ends in 3001 rather than 8005.
                        if (iValue.iValue != -1)
                            iTmpColName = iValue.iValue;
                        else
                            MessageProps = iValue.data;
                    }
                    // A property without a known name gets a numbered placeholder that ends in its
                    // hex ID. For example, the second unknown field with ID 0x8005 becomes
                    // "#PrinoVex_Recovered_Field_#2-8005".
                    if (MessageProps == string.Empty && !getItemNameFrmItemType(iTmpColName, ref MessageProps))
                    {
                        iUnKnownFields++;
                        MessageProps = "#PrinoVex_Recovered_Field_#" + iUnKnownFields.ToString() + "-" + iTmpColName.ToString("x");
                    }

                    // A name already used by another column is not applied, because
                    // DataColumnCollection rejects duplicate names with an exception. The column
                    // then keeps its hex name, although the placeholder counter has already
                    // advanced.
                    if (PSTReaderManager.m_dTblEmail.Columns.IndexOf(MessageProps) == -1)
                        currLocColumn.ColumnName = MessageProps;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same renaming as getEmailTblActualName to the table passed in. Its
        /// placeholder numbering starts again at 1 on each call, independent of the email table.
        /// </summary>
        private bool getContTblActualName(DataTable p_dTblObj)
        {
            int iUnKnownFields = 0;

            if (p_dTblObj != null)
            {
                for (int l = 0; l < p_dTblObj.Columns.Count; l++)
                {
                    string MessageProps;
                    DataColumn currLocColumn = p_dTblObj.Columns[l];
                    int iTmpColName = 0;

                    try
                    {
                        iTmpColName = int.Parse(currLocColumn.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    NameToIDEntry iValue;
                    MessageProps = string.Empty;
                    if (PSTReaderManager.m_IDToNameDictList.TryGetValue(iTmpColName, out iValue))
                    {
                        if (iValue.iValue != -1)
                            iTmpColName = iValue.iValue;
                        else
                            MessageProps = iValue.data;
                    }
                    if (MessageProps == string.Empty && !getItemNameFrmItemType(iTmpColName, ref MessageProps))
                    {
                        iUnKnownFields++;
                        MessageProps = "#PrinoVex_Recovered_Field_#" + iUnKnownFields.ToString() + "-" + iTmpColName.ToString("x");
                    }

                    // Skipping an existing name keeps the rename from throwing on a duplicate
                    // column name, as with the email table.
                    if (p_dTblObj.Columns.IndexOf(MessageProps) == -1)
                        currLocColumn.ColumnName = MessageProps;
                }
                return true;
            }
            return false;
        }
        #endregion
    }    
}
