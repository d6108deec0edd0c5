/*
 * Opens a mail store file for recovery and builds folder rows from its nodes. Open chains the scan
 * stages, sets RecoveryError when one fails and sends ItemFound 100 only on success.
 * readNormalFolderBlock reads a folder's properties, then fills the shared hierarchy and contents
 * tables from the table nodes derived from the folder id. The block readers decrypt a node's pages
 * and read the page maps from page 0.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Runs once, before the class is first used, and sets the logger and the three
        /// encryption-table fields from this class's tables.
        /// </summary>
        static PSTReader64Bit()
        {
            m_objLogFile = log4net.LogManager.GetLogger("PST Reader 64 Bit");
            m_arrCompressibleEncryption = m_arrCryptI;
            m_arrHighEncryption1 = m_arrCryptR;
            m_arrHighEncryption2 = m_arrCryptS;
        }

        /// <summary>
        /// Scans the file: finds and validates the page and block markers, reads the folders and
        /// builds the Folder objects. Progress goes to ItemFound up to 100; on failure
        /// RecoveryError tells why.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            // Reset so that only a message set during this call is reported; the fallback texts
            // apply when no step set one.
            m_RecoveryError = "";
            if (!openFile(strFileName))
            {
                if (m_RecoveryError == "")
                    m_RecoveryError = "Unable to open " + strFileName;
                return false;
            }
            m_bThoroughScan = bThoroughScan;
            m_bRecoverDeletedItems = bRecoverDeletedItems;

            // Each stage runs only if all earlier ones passed. thoroughScan is skipped unless
            // requested, and fastScan runs whenever the earlier stages succeed.
            if (!findObjectsMarker() || !validateObjectMarker() || !checkOffsetErrorsNSearchObjects()
                || (m_bThoroughScan && !thoroughScan()) || !fastScan())
            {
                if (m_RecoveryError == "")
                    m_RecoveryError = m_StopFlag ? "Opening aborted by user" : "No recoverable data found in " + strFileName;
                return false;
            }
            if (ItemFound != null) ItemFound(100, m_fileSize);
            return true;
        }

        /// <summary>
        /// Reopens the scanned file for reading the items of a scan loaded from a saved scan.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void reopenFile(System.Runtime.Serialization.StreamingContext p_Context)
        {
            // Invoked after deserialization. It throws, and loading fails, if the file is no
            // longer at m_StrFileName.
            m_fileStream = new System.IO.FileStream(m_StrFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            m_BinaryReader = new System.IO.BinaryReader(m_fileStream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GetIPMRoot(out Folder p_IPMRootObj)
        {
            p_IPMRootObj = null;
            if (m_FolderObj == null)
                return false;
            // Returns the first non-null folder with the fixed root-folder id; false if there is
            // none or no folder list yet.
            foreach (Folder folderObj in m_FolderObj)
            {
                if (folderObj != null && folderObj.FolderID == MAPI.NID.NID_ROOT_FOLDER)
                {
                    p_IPMRootObj = folderObj;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a folder's properties into the folders table, and its hierarchy and contents
        /// tables; a folder that can't be read gets a placeholder row instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalFolderBlock(long p_lFolderID, ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode folderNode;
            BTreeIndexLeafNode blockNode;
            MessageItem folderItem = new MessageItem();
            int itemType = 0, encryption = 0;
            // Keeps the folder id without its five type bits: 0x122 becomes 0x120, and OR-ing 0x0D
            // or 0x0E then gives 0x12D or 0x12E for the two tables.
            long tableID = p_lFolderID & ~0x1FL;

            // folderNode is used only after the first lookup succeeded. The index key clears the
            // lowest bit and the top bit of DescID.
            if (!m_uniqueDescDictList.TryGetValue(p_lFolderID, out folderNode)
                || !m_uniqueIndexDictList.TryGetValue(folderNode.DescID & 0x7FFFFFFFFFFFFFFE, out blockNode)
                || !readDescBlock(ref itemType, ref encryption, ref blockNode, ref folderItem))
            {
                // On any lookup or read failure the folder gets a placeholder row and no tables
                // are read.
                addDefaultFolderObject(p_lFolderID, ref p_dTblFolders);
                return false;
            }
            addFolderRow(p_lFolderID, folderItem, ref p_dTblFolders);
            readHiearachyFolderBlock(p_lFolderID, tableID | (long)MAPI.NodeIDTypes.NID_TYPE_HIERARCHY_TABLE, ref m_dTblHierarchy);
            readContentFolderBlock(p_lFolderID, tableID | (long)MAPI.NodeIDTypes.NID_TYPE_CONTENTS_TABLE, ref m_dTblEmail);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressibleBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                // Fresh page lists drop anything left from a previous read; the page maps are then
                // read from the decrypted pages, starting at page 0.
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                if (!decryptNodePage(0x01, p_IndexNodeObj, ref p_contItemObj))
                    return false;
                p_contItemObj.PDataPages = new System.Collections.ArrayList();
                if (!readPageMetaData(0, ref p_contItemObj))
                    return false;
                // Sets p_iMailItemType; it is reached only when decryption and the page maps
                // succeeded.
                return readMappingRecord(ref p_iMailItemType, ref p_contItemObj);
            }
            catch (Exception exc)
            {
                // The exception is logged with the block offset and reported as false instead of
                // propagating.
                m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exc.Message);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormal7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                // Mode 0x08 and no mapping record, so p_iMailItemType is not changed.
                if (!decryptNodePage(0x08, p_IndexNodeObj, ref p_contItemObj))
                    return false;
                p_contItemObj.PDataPages = new System.Collections.ArrayList();
                return readPageMetaData(0, ref p_contItemObj);
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("readNormal7CBlock : Exception recovering Normal 7C block(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exc.Message);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addRowToTable(ref MessageItem p_ItemObj, int p_iMailItemType, DataTable p_dTblObj)
        {
            // The row is built in a throwaway table and must be added to it before the merge.
            DataRow row = new DataTable().NewRow();
            ReadDataRowFromMessageItem(ref p_ItemObj, ref row);
            row.Table.Rows.Add(row);
            // Columns missing from the target are added, so rows with differing columns can share
            // one table.
            p_dTblObj.Merge(row.Table, false, MissingSchemaAction.Add);
        }
    }
}
