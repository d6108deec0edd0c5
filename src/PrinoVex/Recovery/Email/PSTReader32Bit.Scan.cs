/*
 * Rebuilds folder and message tables from the index and descriptor dictionaries of an open 32-bit
 * file, and opens, scans and resets that file. fastScan is the main path: it makes sure certain
 * folder IDs are listed, reads each folder block, sets folder paths, builds and links Folder
 * objects, then loads the name-to-ID map while reporting progress through ItemFound.
 * addDefaultFolderObject fills gaps with invented descriptor nodes and named rows.
 * checkOffsetErrorsNSearchObjects and findObjectsWithID compare index nodes with generic items and
 * search raw bytes for index IDs, writing CSV reports only when a fixed local directory exists.
 * The tables and dictionaries are static fields of PSTReaderManager, so Close, which openFile
 * calls first, clears them for every reader instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Reader for 32-bit PST files
    /// </summary>
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Adds one row to the folder table for folderID and names it from the descriptor
        /// dictionary. If no descriptor exists, it also invents a descriptor node with a chosen
        /// parent. The "Folder ID" and "3001" columns are created on first use, so an empty table
        /// gets its schema here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addDefaultFolderObject(long folderID, ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode descBaseBlock;
            var newFolderRow = p_dTblFolders.NewRow();

            if (!p_dTblFolders.Columns.Contains("Folder ID"))
                p_dTblFolders.Columns.Add("Folder ID", typeof(string));
            if (p_dTblFolders.Columns.Contains("Folder ID"))
                newFolderRow["Folder ID"] = folderID.ToString();

            if (!p_dTblFolders.Columns.Contains("3001"))
                p_dTblFolders.Columns.Add("3001", typeof(string));
            // A folder with a real descriptor is only named; its parent comes from the descriptor
            // itself.
            if (m_uniqueDescDictList.TryGetValue(folderID, out descBaseBlock))
            {
                // A parent ID outside the range from NID_ROOT_FOLDER to 2097188 ends the call
                // before the row is added, and the recovered counter is not advanced.
                if (descBaseBlock.ParentID < MAPI.NID.NID_ROOT_FOLDER || descBaseBlock.ParentID > 2097188)
                    return;
                if (p_dTblFolders.Columns.Contains("3001"))
                    newFolderRow["3001"] = "Recovered folder " + m_RecoveredFolderCount++;
            }
            else
            {
                // Every folder without a descriptor first takes the next orphan number. The
                // special IDs below then overwrite this name.
                if (p_dTblFolders.Columns.Contains("3001"))
                    newFolderRow["3001"] = "Orphan folder " + m_OrphanFolderCount++;

                // assign a default parent folder
                int defaultParent = 32802;

                if (folderID == MAPI.NID.NID_ROOT_FOLDER)
                {
                    defaultParent = (int)MAPI.NID.NID_ROOT_FOLDER;
                    // The decrement cancels the increment made for the orphan name above. For
                    // example, with the counter at 2 it becomes 3 and then 2 again, so the next
                    // real orphan still gets "Orphan folder 2".
                    m_OrphanFolderCount--;
                    if (p_dTblFolders.Columns.Contains("3001"))
                        newFolderRow["3001"] = "IPMRoot";
                }
                else
                    if (folderID == 8354)
                    {
                        defaultParent = (int)MAPI.NID.NID_ROOT_FOLDER;
                        m_OrphanFolderCount--;

                        if (p_dTblFolders.Columns.Contains("3001"))
                            newFolderRow["3001"] = "Root - Mailbox";
                    }
                    else
                        if (folderID == 8514)
                        {
                            defaultParent = 8354;
                            m_OrphanFolderCount--;
                            if (p_dTblFolders.Columns.Contains("3001"))
                                newFolderRow["3001"] = "IPM_SUBTREE";
                        }
                        else
                            if (folderID == 32802)
                            {
                                // Reusing descBaseBlock as the out target here is harmless because
                                // the node is rebuilt below. If 8514 or 8354 has a descriptor,
                                // folder 32802 hangs under 8514 and keeps its orphan name.
                                // Otherwise it goes under the root and is named "Top of Personal
                                // Folders".
                                if (m_uniqueDescDictList.TryGetValue(8514L, out descBaseBlock) || m_uniqueDescDictList.TryGetValue(8354L, out descBaseBlock))
                                    defaultParent = 8514;
                                else
                                {
                                    defaultParent = (int)MAPI.NID.NID_ROOT_FOLDER;
                                    m_OrphanFolderCount--;
                                    if (p_dTblFolders.Columns.Contains("3001"))
                                        newFolderRow["3001"] = "Top of Personal Folders";
                                }
                            }
                            else
                                if (m_uniqueDescDictList.TryGetValue(8514L, out descBaseBlock) && descBaseBlock.ParentID == 8354)
                                    defaultParent = 8514;
                                else
                                    if (m_uniqueDescDictList.TryGetValue(32802L, out descBaseBlock) && descBaseBlock.ParentID == MAPI.NID.NID_ROOT_FOLDER)
                                        defaultParent = 32802;

                // The invented node has zero offset, DescID, ListID and Unknown2, so only Id and
                // ParentID carry meaning. Storing it means a later call for the same ID takes the
                // found branch. Add cannot hit a duplicate here because this branch runs only when
                // TryGetValue failed.
                var folderBase = new BTreeDescLeafNode();
                folderBase.FileOffset = 0;
                folderBase.Id = folderID;
                folderBase.DescID = 0;
                folderBase.ListID = 0;
                folderBase.Unknown2 = 0;
                folderBase.ParentID = defaultParent;

                m_uniqueDescDictList.Add(folderID, folderBase);
            }

            // Reached on every path except the early return for an out-of-range parent.
            p_dTblFolders.Rows.Add(newFolderRow);
        }

        /// <summary>
        /// Looks up the contents descriptor conFID, reads its table context, and appends one email
        /// row per context row, tagged with the owning folder fID. Returns false when the
        /// descriptor is missing or the table context cannot be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readContentFolderBlock(long fID, long conFID, ref DataTable p_dTblEmail)
        {
            BTreeDescLeafNode conBaseBlock;
            DataTable conTableContext = new DataTable();

            // A null table is replaced even if the call later returns false, so the caller's ref
            // variable is never left null.
            if (p_dTblEmail == null)
                p_dTblEmail = new DataTable();
            if (m_uniqueDescDictList.TryGetValue(conFID, out conBaseBlock))
            {
                // On a failed read nothing has been added to p_dTblEmail; only its possible
                // creation above has taken effect.
                if (!readFolderTableContext(conBaseBlock, ref conTableContext))
                    return false;
                if (!p_dTblEmail.Columns.Contains("Folder ID"))
                        p_dTblEmail.Columns.Add("Folder ID");
                if (!p_dTblEmail.Columns.Contains("67f2"))
                    p_dTblEmail.Columns.Add("67f2");
                // Only column 67f2 is copied. If the context has three rows but no 67f2 column,
                // three rows are still added that hold only "Folder ID".
                for (int tableCtr = 0; tableCtr < conTableContext.Rows.Count; tableCtr++)
                {
                    DataRow newEmailRow = p_dTblEmail.NewRow();
                    newEmailRow["Folder ID"] = fID.ToString();
                    if (conTableContext.Columns.Contains("67f2"))
                        newEmailRow["67f2"] = conTableContext.Rows[tableCtr]["67f2"];
                    p_dTblEmail.Rows.Add(newEmailRow);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like readContentFolderBlock on the hierarchy descriptor hierFID. Each row also
        /// records hierFID and copies 3001 as well as 67f2 when the context has them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readHiearachyFolderBlock(long fID, long hierFID, ref DataTable p_dTblHierarchy)
        {
            BTreeDescLeafNode hierBaseBlock;
            DataTable hierTableContext = new DataTable();

            if (p_dTblHierarchy == null)
                p_dTblHierarchy = new DataTable();
            if (m_uniqueDescDictList.TryGetValue(hierFID, out hierBaseBlock))
            {
                if (!readFolderTableContext(hierBaseBlock, ref hierTableContext))
                    return false;
                if (!p_dTblHierarchy.Columns.Contains("Folder ID"))
                    p_dTblHierarchy.Columns.Add("Folder ID");
                if (!p_dTblHierarchy.Columns.Contains("3001"))
                    p_dTblHierarchy.Columns.Add("3001");
                if (!p_dTblHierarchy.Columns.Contains("Hierarchy Folder ID"))
                    p_dTblHierarchy.Columns.Add("Hierarchy Folder ID");
                if (!p_dTblHierarchy.Columns.Contains("67f2"))
                    p_dTblHierarchy.Columns.Add("67f2");

                // Every row carries both the folder ID and the hierarchy descriptor ID, so rows
                // from different hierarchy blocks of the same folder remain distinguishable.
                for (int tableCtr = 0; tableCtr < hierTableContext.Rows.Count; tableCtr++)
                {
                    DataRow newFolderRow = p_dTblHierarchy.NewRow();
                    newFolderRow["Folder ID"] = fID.ToString();
                    newFolderRow["Hierarchy Folder ID"] = hierFID.ToString();
                    if (hierTableContext.Columns.Contains("67f2"))
                        newFolderRow["67f2"] = hierTableContext.Rows[tableCtr]["67f2"];
                    if (hierTableContext.Columns.Contains("3001"))
                        newFolderRow["3001"] = hierTableContext.Rows[tableCtr]["3001"];
                    p_dTblHierarchy.Rows.Add(newFolderRow);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks each index node against the generic item stored under the same key. It adopts the
        /// generic item's offset when the item has no children, and records conflicts and unmatched
        /// IDs. Returns false only if the main loop throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool checkOffsetErrorsNSearchObjects()
        {
            long Key;
            try
            {
                bool bExists = false;
                bool bChildOffsetFound = false;
                ulong minID = 0;
                ulong maxID = 0;
                ArrayList arrBlockIndexMemberNotFound = new ArrayList();
                ArrayList arrIDNotFound = new ArrayList();
                int cntr = 0;

                // The keys are copied first because the loop removes and re-adds entries in
                // m_uniqueIndexDictList; changing a dictionary while enumerating it directly
                // throws InvalidOperationException.
                List<long> keysList = new List<long>(m_uniqueIndexDictList.Keys);
                foreach (long key in keysList)
                {
                    Key = key;
                    BTreeIndexLeafNode indexBaseBlock = m_uniqueIndexDictList[key];

                    cntr++;
                    // Keys come from a dictionary, so each key is seen once in this loop.
                    if (m_genericItemsDictList.ContainsKey(Key))
                    {
                        bExists = false;
                        bChildOffsetFound = false;
                        GenericItem blockIndex = m_genericItemsDictList[Key];
                        // A direct offset match needs no further checks: the children are not
                        // searched and the offset is left unchanged.
                        if (indexBaseBlock.Offset == blockIndex.FileOffset)
                            bExists = true;
                        // When the offsets differ, a matching offset on any child of the generic
                        // item also counts as consistent.
                        if (blockIndex.ChildNodes != null && !bExists)
                        {
                            foreach (GenericItem tempIndex in blockIndex.ChildNodes)
                            {
                                if (indexBaseBlock.Offset == tempIndex.FileOffset)
                                {
                                    bChildOffsetFound = true;
                                    break;
                                }
                            }

                            // The item goes into the conflict list only when it has children and
                            // none of their offsets match. The index node's own offset is left
                            // unchanged in that case.
                            if (!bChildOffsetFound)
                                m_genericConflictItemsDictList.Add(Key, blockIndex);
                        }

                        // When the generic item has no children, the index node takes its file
                        // offset instead of being marked as a conflict.
                        if (!bExists && blockIndex.ChildNodes == null)
                        {
                            indexBaseBlock.Offset = blockIndex.FileOffset;
                            // The updated node is stored back under the same key. This is why the
                            // loop runs over a copy of the keys.
                            m_uniqueIndexDictList.Remove(Key);
                            m_uniqueIndexDictList.Add(Key, indexBaseBlock);
                        }
                    }
                    else
                    {
                        // Index nodes with no generic item are collected for the report, with
                        // their IDs tracked separately.
                        arrBlockIndexMemberNotFound.Add(indexBaseBlock);
                        arrIDNotFound.Add(indexBaseBlock.Id);

                        // The first unmatched ID sets both bounds. For IDs 40, 20 and 60 in that
                        // order, the bounds go from 40/40 to 20/40 to 20/60.
                        if (arrIDNotFound.Count == 1)
                            minID = maxID = (ulong)indexBaseBlock.Id;

                        if ((ulong)indexBaseBlock.Id < minID)
                            minID = (ulong)indexBaseBlock.Id;
                        else
                            if ((ulong)indexBaseBlock.Id > maxID)
                            maxID = (ulong)indexBaseBlock.Id;
                    }
                }

                // The three CSV reports are written only when this fixed local directory exists;
                // otherwise the method simply returns true.
                if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
                {
                    // Each report has its own try block, so a failure writing one report does not
                    // stop the others or change the result.
                    try
                    {
                        FileInfo fInf = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Not found Indexs.csv");
                        using (StreamWriter objWriter = fInf.CreateText())
                        {
                            objWriter.WriteLine("ID,file offset,ItemType,Size,No of Childs");
                            foreach (BTreeIndexLeafNode notFoundLeaf in arrBlockIndexMemberNotFound)
                            {
                                objWriter.WriteLine("{0},{1},{2},{3}", notFoundLeaf.Id, notFoundLeaf.Offset, notFoundLeaf.Size, notFoundLeaf.ChildNodes != null ? notFoundLeaf.ChildNodes.Count : 0);
                                if (notFoundLeaf.ChildNodes != null)
                                {
                                    foreach (object childNode in notFoundLeaf.ChildNodes)
                                    {
                                        // Children of an index node are cast to
                                        // BTreeIndexLeafNode, so a child of any other type throws
                                        // here and only this report is abandoned.
                                        BTreeIndexLeafNode tempBlockIndex = (BTreeIndexLeafNode)childNode;
                                        objWriter.WriteLine("{0},{1},{2},{3}", tempBlockIndex.Id, tempBlockIndex.Offset, tempBlockIndex.Size, tempBlockIndex.ChildNodes != null ? tempBlockIndex.ChildNodes.Count : 0);
                                    }

                                }
                            }
                            objWriter.Close();
                        }
                        fInf = null;
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        FileInfo fInf = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Not found Indexs ID.csv");
                        using (StreamWriter objWriter = fInf.CreateText())
                        {
                            objWriter.WriteLine("ID");
                            // ArrayList.Sort orders the boxed long IDs ascending before they are
                            // written.
                            arrIDNotFound.Sort();
                            foreach (long myID in arrIDNotFound)
                            {
                                objWriter.WriteLine("{0}", myID);
                            }
                            objWriter.Close();
                        }
                        fInf = null;
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        FileInfo fInf = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\generic Conflict Items.csv");
                        using (StreamWriter objWriter = fInf.CreateText())
                        {
                            objWriter.WriteLine("ID,file offset,ItemType,Size,No of Childs");
                            foreach (KeyValuePair<long, GenericItem> kvp in m_genericConflictItemsDictList)
                            {
                                // Each conflict takes one line with just its key, then a line for
                                // the item and one line for each of its children.
                                objWriter.WriteLine("{0}", kvp.Key);

                                GenericItem tempBlockIndex = kvp.Value;
                                objWriter.WriteLine("{0},{1},{2},{3},{4}", tempBlockIndex.Id, tempBlockIndex.FileOffset, tempBlockIndex.itemType, tempBlockIndex.size, tempBlockIndex.ChildNodes != null ? tempBlockIndex.ChildNodes.Count : 0);

                                if (tempBlockIndex.ChildNodes != null)
                                {
                                    foreach (GenericItem childItem in tempBlockIndex.ChildNodes)
                                    {
                                        objWriter.WriteLine("{0},{1},{2},{3},{4}", childItem.Id, childItem.FileOffset, childItem.itemType, childItem.size, 0);
                                    }
                                }
                            }
                            objWriter.Close();
                        }
                        fInf = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                // Reaching this catch means the loop stopped partway, so some index offsets may
                // already have been updated.
                m_objLogFile.Fatal("checkOffsetErrorsNSearchObjects : Exception : " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Scans the whole file for 8-byte values equal to any ID in p_AlistObj within
        /// p_MinID..p_MaxID. A hit counts only when the 2-byte value 8 bytes earlier is at most
        /// 8180 and equals that index node's Size. Offsets of hits are collected per ID and written
        /// to a report when the report directory exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool findObjectsWithID(ArrayList p_AlistObj, ulong p_MinID, ulong p_MaxID)
        {
            Dictionary<long, lostObj> foundObjects = new Dictionary<long, lostObj>();

            // to test if there are objects which structures and all exist in file but not in internal Index tree
            // for each object in the arraylist we search it's ID in the file in a byte by byte scan by stages

            lostObj tempLost;
            // sanity check, since we search for exact ID, we cannot have a possibility to find it multiple times
            ushort possibleSize = 0;
            ulong possibleID = 0;
            byte[] bufferBytes = null;
            Stream fileBuffer = null;
            BinaryReader fileBufferReader = null;
            // The descriptor mark list is reset at the start of every scan.
            m_arrDescMarkLst = new ArrayList();
            try
            {
                int pointer = 0;
                // Because reading uses the shared stream, this scan leaves m_fileStream at its end
                // position for any later reader.
                m_fileStream.Position = 0; // ensure we start from the beginning
                // Chunks are 100000 bytes. The loop ends when ReadBytes returns nothing at end of
                // file, or through the break in the catch below.
                while (m_fileStream.Position <= PSTReaderManager.m_fileSize && (bufferBytes = m_BinaryReader.ReadBytes(100000)).Length > 0)
                {
                    // read bytes sufficient to cover maximum block size from internal Index tree
                    try
                    {
                        // Each chunk gets its own in-memory reader, so seeking for every candidate
                        // offset does not move the file stream.
                        fileBuffer = new MemoryStream(bufferBytes);
                        fileBufferReader = new BinaryReader(fileBuffer);

                        int tempPointer = 0;
                        pointer = 0;
                        // The bound keeps the 8-byte read inside the chunk. In a 100000-byte chunk
                        // the last start is 99992, which reads bytes 99992 to 99999.
                        for (; pointer < bufferBytes.Length - 7; pointer++)
                        {
                            fileBuffer.Position = pointer;
                            possibleID = fileBufferReader.ReadUInt64();

                            // pointer - 8 >= 0 ensures the size read sits inside the current
                            // buffer. Hits in the first 8 bytes of a chunk are skipped. With the
                            // 15-byte overlap, those bytes were already scanned near the end of
                            // the previous chunk.
                            if (possibleID >= p_MinID && possibleID <= p_MaxID && pointer - 8 >= 0)
                            {
                                // position one more behind for a possible size value
                                fileBuffer.Position = pointer - 8;
                                // BinaryReader reads little-endian, so the size is the 2 bytes
                                // starting 8 bytes before the ID.
                                possibleSize = fileBufferReader.ReadUInt16();

                                // validate entry
                                if (possibleSize >= 0 && possibleSize <= 8180)
                                {
                                    // compare with lost ID's
                                    for (tempPointer = p_AlistObj.Count - 1; tempPointer >= 0; tempPointer--)
                                    {
                                        if ((long)possibleID == (long)p_AlistObj[tempPointer] && pointer - 8 >= 0)
                                        {
                                            BTreeIndexLeafNode blockIndex = new BTreeIndexLeafNode();

                                            // The size compared below comes from the index entry
                                            // stored for this ID.
                                            m_uniqueIndexDictList.TryGetValue((long)p_AlistObj[tempPointer], out blockIndex);

                                            if (possibleSize == blockIndex.Size)
                                            {
                                                tempLost = new lostObj();

                                                // sanity check that there are no repetitions of ID found twice in the remaining file
                                                if (foundObjects.TryGetValue((long)p_AlistObj[tempPointer], out tempLost))
                                                {
                                                    if (tempLost.childOffsets == null)
                                                        tempLost.childOffsets = new ArrayList();

                                                    // The absolute offset is the stream position after
                                                    // the read, minus the chunk length, plus the index
                                                    // in the chunk. If a chunk was read from 199985 and
                                                    // the stream is now at 299985, a hit at index 500 is
                                                    // at 299985 - 100000 + 500 = 200485.
                                                    tempLost.childOffsets.Add(m_fileStream.Position - bufferBytes.Length + pointer);
                                                    break;
                                                }

                                                tempLost = new lostObj();
                                                tempLost.offset = m_fileStream.Position - bufferBytes.Length + pointer;
                                                foundObjects.Add((long)p_AlistObj[tempPointer], tempLost);

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stepping back 15 bytes makes the next chunk overlap this one. With a
                        // 100000-byte file and the stream at 100000 no step back happens, and the
                        // next ReadBytes returns nothing, which ends the loop.
                        if (PSTReaderManager.m_fileSize - m_fileStream.Position > 15)
                        {
                            m_fileStream.Position = m_fileStream.Position - 15;
                            // move backwards to ensure we do not miss any ID we find because the read stops partially in the middle of the ID at the end of the segment

                        }
                    }
                    catch (Exception exc)
                    {
                        // A failing chunk is logged. The scan goes on only when the position is
                        // past the recorded size; otherwise it stops and keeps what was found.
                        m_objLogFile.Fatal("findObjectsWithID: Exception at file offset : " + m_fileStream.Position + "file size : " + PSTReaderManager.m_fileSize + "; Exception 1: " + exc.Message);
                        if (PSTReaderManager.m_fileSize < m_fileStream.Position)
                            continue;
                        else
                            break;
                    }
                }
                // This is also logged after the loop was left through the break above.
                m_objLogFile.Info("findObjectsWithID: File scanned successfully");
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("findObjectsWithID: Exception scanning file; Exception 2: " + exc.Message);
            }

            // debug
            if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
            {
                // Each found ID writes its first offset and then any repeat offsets, one number
                // per line, without the ID itself.
                try
                {
                    FileInfo fInf = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\findObjectsWithID.csv");
                    using (StreamWriter objWriter = fInf.CreateText())
                    {
                        objWriter.WriteLine("offset");
                        foreach (KeyValuePair<long, lostObj> kvp in foundObjects)
                        {
                            objWriter.WriteLine("{0}", kvp.Value.offset);
                            if (kvp.Value.childOffsets != null)
                            {
                                foreach (long myOffset in kvp.Value.childOffsets)
                                {
                                    objWriter.WriteLine("{0}", myOffset);
                                }
                            }
                        }
                        objWriter.Close();
                    }
                    fInf = null;
                }
                catch (Exception)
                {
                }
            }

            // The found offsets are dropped here, and true is returned however the scan went.
            foundObjects.Clear();
            return true;
        }

        #region Masters
        /// <summary>
        /// Serialize an Object to XML file
        /// </summary>
        /// 
        /// <typeparam name="T">Object Type to serialize</typeparam>
        /// 
        /// <param name="obj">Object to serialize</param>
        /// <param name="fileName">XML File name</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SerializeToXml<T>(T obj, string fileName)
        {
            //  
            //  This function serializes a supplied .NET object. 
            //  This function has two paramters: 
            //      * The first is the object to be serialized. 
            //      * The second is the name of the file to which the serialized output is written. 

            XmlSerializer ser = new XmlSerializer(typeof(T));
            // FileMode.Create overwrites an existing file. Serializer or IO exceptions go to the
            // caller.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                ser.Serialize(stream, obj);
                stream.Close();
            }
        }
        #endregion

        #region Masters
        /// <summary>
        /// Reads an object of type T from an XML file. A missing file or XML that does not fit T
        /// throws to the caller, and the result of Deserialize is cast to T.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T DeserializeFromXml<T>(string xmlFileName)
        {
            T t;
            var ser = new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (TextReader tr = new StreamReader(xmlFileName))
            {
                t = (T)ser.Deserialize(tr);
                tr.Close();
            }
            return t;
        }
        #endregion

        #region Masters
        /// <summary>
        /// Writes the settings to one fixed path and reads them back from it. Returns false when
        /// either step fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool serializeAdvanceSetting(AdvSettings tempAdvSet)
        {
            try
            {
                SerializeToXml(tempAdvSet, "d:\\list.xml");
                var readBackSettings = DeserializeFromXml<AdvSettings>("d:\\list.xml");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Masters
        /// <summary>
        /// Writes the tables and dictionaries in a fixed order to a single stream. Anything reading
        /// the file back must deserialize them in exactly this order. An error returns false, and
        /// the stream is closed in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool serializeAll()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create replaces any earlier file at this fixed path.
                fs = new FileStream(@"D:\abc.sor", FileMode.Create);
                // BinaryFormatter writes each object graph one after another on the same stream. A
                // reader needs seven Deserialize calls in the same order to get them back.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(fs, PSTReaderManager.m_dTblEmail);
                bf.Serialize(fs, PSTReaderManager.m_dTblFolders);
                bf.Serialize(fs, PSTReaderManager.m_dTblHierarchy);
                // The dictionaries are written with their node objects. A type that is not
                // serializable raises a SerializationException, which this method turns into
                // false.
                bf.Serialize(fs, PSTReaderManager.m_uniqueIndexDictList);
                bf.Serialize(fs, PSTReaderManager.m_uniqueDescDictList);
                bf.Serialize(fs, PSTReaderManager.m_genericItemsDictList);
                bf.Serialize(fs, PSTReaderManager.m_IDToNameDictList);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return true;
        }
        #endregion

        #region Masters
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool thoroughScan()
        {
            return true;
        }
        #endregion


        /// <summary>
        /// Appends, when absent, the root folder ID and 32802. It adds both 8354 and 8514 when
        /// either one is already listed, so the two are always present together or not at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addMissingRootFolder()
        {
            if (!m_allFolderIDList.Contains(MAPI.NID.NID_ROOT_FOLDER))
                m_allFolderIDList.Add(MAPI.NID.NID_ROOT_FOLDER);

            if (!m_allFolderIDList.Contains(32802L))
                m_allFolderIDList.Add(32802L);

            if (m_allFolderIDList.Contains(8354L) || m_allFolderIDList.Contains(8514L))
            {
                if (!m_allFolderIDList.Contains(8354L))
                    m_allFolderIDList.Add(8354L);

                if (!m_allFolderIDList.Contains(8514L))
                    m_allFolderIDList.Add(8514L);
            }
        }

        /// <summary>
        /// Default Recovery method
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool fastScan()
        {
            ArrayList myTempFolderIDList = (ArrayList)m_allMessageList.Clone();

            int tFailedCtr = 0, tTotalCount = 0;

            // Both counters restart at 1 on each scan, so numbering of recovered and orphan folder
            // names begins at 1 again.
            PSTReaderManager.m_RecoveredFolderCount = 1;
            PSTReaderManager.m_OrphanFolderCount = 1;
            // Close replaces this list with a new empty list, so null here means the list was
            // cleared elsewhere.
            if (m_allFolderIDList == null)
                return false;

            // Must run before the loop so these IDs are read as folders even when the file did not
            // list them.
            addMissingRootFolder();

            // A failed folder block is counted but does not stop the loop. Exceptions are
            // logged and counted for each folder so that the remaining folders are still read.
            foreach (long fID in m_allFolderIDList)
            {
                // m_StopFlag is polled between folders and between Folder objects, and a stop
                // returns false with the tables partly filled.
                if (PSTReaderManager.m_StopFlag)
                    return false;
                try
                {
                    // Each block is read into the shared static folder table.
                    if (!readNormalFolderBlock(fID, ref PSTReaderManager.m_dTblFolders))
                        tFailedCtr++;

                    // A folder that throws is counted as failed but not in tTotalCount.
                    tTotalCount++;
                }
                catch (Exception exc)
                {
                    tFailedCtr++;
                    m_objLogFile.Fatal("fastScan : Exception reading folder " + fID.ToString() + "; Exception : " + exc.Message);
                }
            }
            // The ItemFound event receives the progress percentage. These steps report 75, 80, 85, 90
            // and 95 as the scan goes on.
            if (ItemFound != null)
                ItemFound(75, 0);

            // Paths are set only after every folder block has been read, and before Folder objects
            // are built from the rows.
            setFolderPath();
            if (ItemFound != null)
                ItemFound(80, 0);

            if (PSTReaderManager.m_dTblFolders != null)
            {
                // One Folder per folder-table row, in row order.
                m_FolderObj = new Folder[PSTReaderManager.m_dTblFolders.Rows.Count];
                for (int i = 0; i < PSTReaderManager.m_dTblFolders.Rows.Count; i++)
                {
                    if (PSTReaderManager.m_StopFlag)
                        return false;
                    m_FolderObj[i] = new Folder(PSTReaderManager.m_dTblFolders.Rows[i], this);
                    m_FolderObj[i].GetSubFoldersList(ref PSTReaderManager.m_dTblFolders);
                    m_FolderObj[i].GetEmailList(ref PSTReaderManager.m_uniqueDescDictList, m_allMessageList);
                }

                if (ItemFound != null)
                    ItemFound(85, 0);

                // Links are made in a second pass because GetObjectLinks receives the whole
                // m_FolderObj array, which is complete only after the first loop.
                for (int i = 0; i < PSTReaderManager.m_dTblFolders.Rows.Count; i++)
                {
                    m_FolderObj[i].GetObjectLinks(ref m_FolderObj);
                }
            }

            if (ItemFound != null)
                ItemFound(90, 0);

            if (PSTReaderManager.m_StopFlag)
                return false;
            // The flag is cleared first so a result from an earlier scan cannot carry over.
            m_bNameToIDSuccess = false;
            BTreeDescLeafNode nameToIDdescBLearNodeObj;
            if (m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out nameToIDdescBLearNodeObj))
            {
                if (readNameToIDMapping(ref nameToIDdescBLearNodeObj))
                    m_bNameToIDSuccess = true;
                else
                {
                    // If the main name-to-ID node fails, its children are tried from last to first
                    // until one reads successfully. With three children, ChildNodes[2] is tried
                    // first and ChildNodes[0] last.
                    int tCounter = nameToIDdescBLearNodeObj.ChildNodes != null ? nameToIDdescBLearNodeObj.ChildNodes.Count : 0;
                    while (!m_bNameToIDSuccess && tCounter > 0)
                    {
                        // A new node is filled field by field from the child, and that copy is
                        // passed by ref to readNameToIDMapping.
                        BTreeDescLeafNode tempDescBlockBaseObj = new BTreeDescLeafNode();
                        tempDescBlockBaseObj.Id = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).Id;
                        tempDescBlockBaseObj.DescID = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).DescID;
                        tempDescBlockBaseObj.ListID = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).ListID;
                        tempDescBlockBaseObj.ParentID = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).ParentID;
                        tempDescBlockBaseObj.FileOffset = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).FileOffset;
                        tempDescBlockBaseObj.Unknown2 = ((BTreeDescLeafNode)nameToIDdescBLearNodeObj.ChildNodes[tCounter - 1]).Unknown2;
                        tCounter--;
                        if (readNameToIDMapping(ref tempDescBlockBaseObj))
                            m_bNameToIDSuccess = true;
                    }
                }
            }
            // This also happens when the name-to-ID node has no descriptor at all. The message box
            // is modal and holds the calling thread until it is dismissed.
            if (!m_bNameToIDSuccess)
            {
                PSTReaderManager.m_RecoveryError = "Critical data corruption encountered, recovery may not be 100%.";
                System.Windows.Forms.MessageBox.Show("Critical data corruption encountered, recovery may not be 100%.");
            }
            // Runs whether or not the name-to-ID map loaded, and the method still returns true.
            PrintFolderNEmailDetails();
            if (ItemFound != null)
                ItemFound(95, 0);
            return true;
        }

        /// <summary>
        /// Opens strFileName for reading and caches its length in the static m_fileSize. Closing
        /// first wipes every table and dictionary left from an earlier file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool openFile(string strFileName)
        {
            try
            {
                // strFileName is null or empty in this branch, so the log entry names no file.
                if (strFileName == null || strFileName.Length == 0)
                {
                    m_objLogFile.Fatal("Error Open file : " + strFileName);
                    return false;
                }

                // If Close fails, the new file is not opened and the earlier state is left as
                // Close's catch leaves it.
                if (!Close())
                {
                    m_objLogFile.Fatal("Error Closing file : " + strFileName);
                    return false;
                }

                m_StrFileName = strFileName;
                // FileShare.Read still allows other processes to open the file for reading, but
                // not for writing.
                m_fileStream = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                m_BinaryReader = new BinaryReader(m_fileStream);
                // The byte scan in findObjectsWithID uses this cached length for its bounds.
                PSTReaderManager.m_fileSize = m_fileStream.Length;
                m_objLogFile.Info("Open: File " + strFileName + " opened successfully");
                return true;
            }
            catch (FileNotFoundException file)
            {
                // Each catch records the message as the recovery error and clears the name,
                // stream, reader and size. These four branches handle the failure the same way.
                PSTReaderManager.m_RecoveryError = file.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + file.Message);
                m_StrFileName = string.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                PSTReaderManager.m_fileSize = 0;
                return false;
            }
            catch (FieldAccessException file)
            {
                PSTReaderManager.m_RecoveryError = file.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + file.Message);
                m_StrFileName = string.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                PSTReaderManager.m_fileSize = 0;
                return false;
            }
            catch (FileLoadException file)
            {
                PSTReaderManager.m_RecoveryError = file.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + file.Message);
                m_StrFileName = string.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                PSTReaderManager.m_fileSize = 0;
                return false;
            }
            catch (Exception file)
            {
                PSTReaderManager.m_RecoveryError = file.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + file.Message);
                m_StrFileName = string.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                PSTReaderManager.m_fileSize = 0;
                return false;
            }
        }

        /// <summary>
        /// Constructor (default)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit()
            : base()
        {
            // Configure with no arguments reads the log4net setup from the application's config
            // file.
            log4net.Config.XmlConfigurator.Configure();
            // Close is used here to create every list, table and dictionary in its empty state.
            this.Close();
            PSTReaderManager.m_fileSize = 0;
            m_StrFileName = "";
            m_fileStream = null;
            m_BinaryReader = null;

            m_AdvSettingsObj = new AdvSettings();
            m_FolderObj = null;
            PSTReaderManager.m_StopFlag = false;
        }

        /// <summary>
        /// Constructor (parameterized)
        /// </summary>
        /// <param name="strFileName">target PST file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit(string strFileName)
            : base()
        {
            log4net.Config.XmlConfigurator.Configure();
            this.Close();
            Open(strFileName, false, false);
        }

        /// <summary>
        /// Function to close the open PST file
        /// </summary>
        /// <returns>true, if PST file closed successfully</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Close()
        {
            try
            {
                // Closing the BinaryReader also closes the stream it wraps. Calling Close on that
                // stream again afterwards is allowed.
                if (m_BinaryReader != null)
                    m_BinaryReader.Close();
                if (m_fileStream != null)
                    m_fileStream.Close();

                m_BinaryReader = null;
                m_fileStream = null;
                PSTReaderManager.m_fileSize = 0;

                // Settings, folders and the stop flag go back to their defaults, so a stop
                // requested earlier does not carry into the next scan.
                m_AdvSettingsObj = new AdvSettings();
                m_FolderObj = null;
                PSTReaderManager.m_StopFlag = false;

                m_arrDescMarkLst = new ArrayList();
                m_arrIndexMarkLst = new ArrayList();
                m_arrAMapMarkLst = new ArrayList();
                m_arrPMapMarkLst = new ArrayList();
                m_arrBCTabNormalMarkLst = new ArrayList();
                m_arrBCTabCompMarkLst = new ArrayList();
                m_arrBCTabHighMarkLst = new ArrayList();
                m_arr7CTabNormalMarkLst = new ArrayList();
                m_arr7CTabCompMarkLst = new ArrayList();
                m_arr7CTabHighMarkLst = new ArrayList();
                m_arrXBlockMarkLst = new ArrayList();
                m_arrXXBlockMarkLst = new ArrayList();
                m_arrSLBlockMarkLst = new ArrayList();
                m_arrSIBlockMarkLst = new ArrayList();
                m_allFolderIDList = new ArrayList();
                m_allMessageList = new ArrayList();

                // The thorough-scan and deleted-items options are also turned off here, so they
                // must be set again after each Close.
                PSTReaderManager.m_dTblEmail = new DataTable();
                PSTReaderManager.m_dTblFolders = new DataTable();
                PSTReaderManager.m_dTblHierarchy = new DataTable();
                PSTReaderManager.m_bThoroughScan = false;
                PSTReaderManager.m_bRecoverDeletedItems = false;
                PSTReaderManager.m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNode>();
                PSTReaderManager.m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
                PSTReaderManager.m_genericItemsDictList = new Dictionary<long, GenericItem>();
                PSTReaderManager.m_genericConflictItemsDictList = new Dictionary<long, GenericItem>();
                PSTReaderManager.m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();
                PSTReaderManager.m_dTblMailObj = new DataTable();
                // The log entry is written before the name is cleared, so it still shows which
                // file was closed.
                m_objLogFile.Info("Close: File " + m_StrFileName + " closed successfully");
                m_StrFileName = string.Empty;
                return true;
            }
            catch (Exception exc)
            {
                // On failure only the stream fields and the name are cleared; lists and tables
                // already replaced before the exception keep their new empty values.
                m_BinaryReader = null;
                m_fileStream = null;
                m_StrFileName = string.Empty;
                m_objLogFile.Fatal("Close: Exception Closing file; Exception : " + exc.Message);
                return false;
            }
        }
    }
}
