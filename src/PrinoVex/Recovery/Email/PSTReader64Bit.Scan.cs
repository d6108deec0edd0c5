using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using System.IO;

using System.Xml.Serialization;


namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region Private Functions

        /// <summary>
        /// Adds one row to p_dTblFolders for folderID, creating the "Folder ID" and "3001" string
        /// columns the first time they are needed. If the descriptor dictionary already holds the
        /// folder, the row is labelled "Recovered folder N". Otherwise the row is labelled "Orphan
        /// folder N", or a fixed name for a few known IDs. In that case a synthetic descriptor is
        /// also stored, so later lookups find the folder and its chosen parent. The counters are
        /// post-incremented, so with m_RecoveredFolderCount at 1 the first label is "Recovered
        /// folder 1" and the counter becomes 2.
        /// </summary>
        private void addDefaultFolderObject(long folderID, ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode descNode;

            DataRow dataRowObj = p_dTblFolders.NewRow();
            if (!p_dTblFolders.Columns.Contains("Folder ID"))
                p_dTblFolders.Columns.Add("Folder ID", typeof(string));

            if (p_dTblFolders.Columns.Contains("Folder ID"))
                dataRowObj["Folder ID"] = folderID.ToString();

            if (!p_dTblFolders.Columns.Contains("3001"))
                p_dTblFolders.Columns.Add("3001", typeof(string));


            // A hit here means the folder already has a real descriptor, so nothing is synthesized
            // and only its label is set.
            if (m_uniqueDescDictList.TryGetValue(folderID, out descNode))
            {
                // A parent ID below NID_ROOT_FOLDER or above 2 * 1048594 ends the method early. No
                // row is added and the recovered counter is not advanced, so that folder is left
                // out of the table entirely.
                if (descNode.ParentID < MAPI.NID.NID_ROOT_FOLDER || descNode.ParentID > 2 * 1048594)
                {
                    return;
                }

                if (p_dTblFolders.Columns.Contains("3001"))
                    dataRowObj["3001"] = "Recovered folder " + m_RecoveredFolderCount++;
            }
            else
            {
                // The orphan counter is advanced here, and the named-folder branches below
                // decrement it again. A folder that gets a fixed name therefore does not use up an
                // orphan number; for example, after "Orphan folder 1" is overwritten by "IPMRoot",
                // the next orphan is still numbered 1.
                if (p_dTblFolders.Columns.Contains("3001"))
                    dataRowObj["3001"] = "Orphan folder " + m_OrphanFolderCount++;

                #region Add custom BTreeDescLeafObject

                // The default parent is 32802, the ID that this method names "Top of Personal
                // Folders" when it has to create that folder itself.
                int parentID = 32802;

                // The root folder is made its own parent, so walking up parents from any synthetic
                // folder ends at the root.
                if (folderID == MAPI.NID.NID_ROOT_FOLDER)
                {
                    parentID = (int)MAPI.NID.NID_ROOT_FOLDER;
                    --m_OrphanFolderCount;

                    if (p_dTblFolders.Columns.Contains("3001"))
                        dataRowObj["3001"] = "IPMRoot";
                }
                else if (folderID == 8354)
                {
                    parentID = (int)MAPI.NID.NID_ROOT_FOLDER;
                    --m_OrphanFolderCount;

                    if (p_dTblFolders.Columns.Contains("3001"))
                        dataRowObj["3001"] = "Root - Mailbox";
                }
                else if (folderID == 8514)
                {
                    parentID = 8354;
                    --m_OrphanFolderCount;

                    if (p_dTblFolders.Columns.Contains("3001"))
                        dataRowObj["3001"] = "IPM_SUBTREE";
                }
                else if (folderID == 32802)
                {
                    bool isSubtree = m_uniqueDescDictList.TryGetValue(8514, out descNode);

                    if (!isSubtree)
                        isSubtree = m_uniqueDescDictList.TryGetValue(8354, out descNode);

                    if (isSubtree)
                    {
                        parentID = 8514;
                    }
                    else
                    {
                        parentID = (int)MAPI.NID.NID_ROOT_FOLDER;
                        --m_OrphanFolderCount;

                        if (p_dTblFolders.Columns.Contains("3001"))
                            dataRowObj["3001"] = "Top of Personal Folders";
                    }
                }
                else
                {
                    // Any other orphan goes under 8514 if 8514 has a real descriptor whose parent
                    // is 8354. Otherwise it goes under 32802, either because 32802's descriptor
                    // has the root as parent or because of the default. The result is therefore
                    // always 8514 or 32802.
                    bool isSubtree = m_uniqueDescDictList.TryGetValue(8514, out descNode);

                    if (isSubtree && descNode.ParentID == 8354)
                        parentID = 8514;
                    else
                    {
                        bool isTopPersonalFolder = m_uniqueDescDictList.TryGetValue(32802, out descNode);

                        if (isTopPersonalFolder && descNode.ParentID == MAPI.NID.NID_ROOT_FOLDER)
                            parentID = 32802;
                    }
                }

                // Only Id and ParentID carry meaning in the synthetic descriptor; the offsets and
                // list IDs are zero. Dictionary.Add cannot hit a duplicate here, because the
                // TryGetValue above has just failed for this key. A later call for the same
                // folderID takes the "Recovered folder" branch instead.
                BTreeDescLeafNode scanDescNode = new BTreeDescLeafNode();
                scanDescNode.FileOffset = 0;
                scanDescNode.Id = folderID;
                scanDescNode.DescID = 0;
                scanDescNode.ListID = 0;
                scanDescNode.Unknown2 = 0;
                scanDescNode.ParentID = parentID;

                m_uniqueDescDictList.Add(folderID, scanDescNode);
                #endregion Add custom BTreeDescLeafObject
            }

            // The row is added on every path except the out-of-range-parent return above.
            p_dTblFolders.Rows.Add(dataRowObj);
        }

        /// <summary>
        /// Looks up the descriptor for conFID and reads its table context into a local table
        /// through readFolderTableContext. It then appends one row per entry to p_dTblEmail,
        /// stamped with fID and carrying only the "67f2" value. It returns false when the
        /// descriptor is missing or the read fails.
        /// </summary>
        private bool readContentFolderBlock(long fID, long conFID, ref DataTable p_dTblEmail)
        {
            BTreeDescLeafNode contentsNode;
            DataTable contentsTable = new DataTable();
            // The caller receives the newly created table through ref even when the method later
            // returns false.
            if (p_dTblEmail == null)
                p_dTblEmail = new DataTable();

            if (m_uniqueDescDictList.TryGetValue(conFID, out contentsNode))
            {
                if (!readFolderTableContext(contentsNode, ref contentsTable))
                    return false;

                if (!p_dTblEmail.Columns.Contains("Folder ID"))
                    p_dTblEmail.Columns.Add("Folder ID");

                if (!p_dTblEmail.Columns.Contains("67f2"))
                    p_dTblEmail.Columns.Add("67f2");

                // If the contents table has no "67f2" column, rows are still appended with only
                // "Folder ID" filled, so the row count always equals the contents entry count.
                for (int iCnt = 0; iCnt < contentsTable.Rows.Count; iCnt++)
                {
                    DataRow tempRow = contentsTable.Rows[iCnt];
                    DataRow newRow = p_dTblEmail.NewRow();

                    newRow["Folder ID"] = fID.ToString();

                    if (contentsTable.Columns.Contains("67f2"))
                        newRow["67f2"] = contentsTable.Rows[iCnt]["67f2"];

                    p_dTblEmail.Rows.Add(newRow);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like readContentFolderBlock but for a hierarchy table. Each row also records
        /// hierFID under "Hierarchy Folder ID" and copies "3001" alongside "67f2" when the source
        /// table has those columns.
        /// </summary>
        private bool readHiearachyFolderBlock(long fID, long hierFID, ref DataTable p_dTblHierarchy)
        {
            BTreeDescLeafNode hierarchyNode;
            DataTable hierarchyTable = new DataTable();
            if (p_dTblHierarchy == null)
                p_dTblHierarchy = new DataTable();

            if (m_uniqueDescDictList.TryGetValue(hierFID, out hierarchyNode))
            {
                if (!readFolderTableContext(hierarchyNode, ref hierarchyTable))
                    return false;

                if (!p_dTblHierarchy.Columns.Contains("Folder ID"))
                    p_dTblHierarchy.Columns.Add("Folder ID");

                if (!p_dTblHierarchy.Columns.Contains("3001"))
                    p_dTblHierarchy.Columns.Add("3001");

                if (!p_dTblHierarchy.Columns.Contains("Hierarchy Folder ID"))
                    p_dTblHierarchy.Columns.Add("Hierarchy Folder ID");

                if (!p_dTblHierarchy.Columns.Contains("67f2"))
                    p_dTblHierarchy.Columns.Add("67f2");

                for (int iCnt = 0; iCnt < hierarchyTable.Rows.Count; iCnt++)
                {
                    DataRow newRow = p_dTblHierarchy.NewRow();

                    newRow["Folder ID"] = fID.ToString();
                    newRow["Hierarchy Folder ID"] = hierFID.ToString();

                    if (hierarchyTable.Columns.Contains("67f2"))
                        newRow["67f2"] = hierarchyTable.Rows[iCnt]["67f2"];

                    if (hierarchyTable.Columns.Contains("3001"))
                        newRow["3001"] = hierarchyTable.Rows[iCnt]["3001"];

                    p_dTblHierarchy.Rows.Add(newRow);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks every index leaf against the generic item with the same ID. A leaf whose Offset
        /// equals the item's FileOffset, or one of its children's, is left as it is. An item with
        /// children but no matching offset is copied into m_genericConflictItemsDictList. An item
        /// without children has its offset written into the leaf. Leaves with no generic item are
        /// collected, and the collected lists can be written to CSV reports. The method returns
        /// false only when an exception escapes the main body.
        /// </summary>
        private bool checkOffsetErrorsNSearchObjects()
        {
            try
            {
                bool bindexTableMatch = false;
                bool bchildTableMatch = false;

                ulong minID = 0;
                ulong maxID = 0;

                ArrayList listIndxTemp = new ArrayList();
                ArrayList listIDsTemp = new ArrayList();
                int indLstCnt = 0;

                // The keys are copied first because the loop removes and re-adds entries in
                // m_uniqueIndexDictList. Enumerating Keys directly while changing the dictionary
                // would throw InvalidOperationException.
                List<long> indexObjKeys = new List<long>(m_uniqueIndexDictList.Keys);

                foreach (long key in indexObjKeys)
                {

                    long IndexID = key;
                    BTreeIndexLeafNode IndexLeaf = m_uniqueIndexDictList[key];

                    GenericItem item;
                    indLstCnt++;


                    if (m_genericItemsDictList.ContainsKey(IndexID))
                    {
                        // Both flags are reset for each matched key, so a match on one leaf cannot
                        // carry over to the next.
                        bindexTableMatch = false;
                        bchildTableMatch = false;
                        item = m_genericItemsDictList[IndexID];

                        if (IndexLeaf.Offset == item.FileOffset)
                            bindexTableMatch = true;

                        // Children are searched only when the item's own offset did not match. In
                        // that case a child match is enough to count as consistent.
                        if (item.ChildNodes != null && !bindexTableMatch)
                        {
                            foreach (GenericItem childItem in item.ChildNodes)
                            {
                                if (IndexLeaf.Offset == childItem.FileOffset)
                                {
                                    bchildTableMatch = true;
                                    break;
                                }
                            }

                            if (!bchildTableMatch)
                            {
                                //Add to a different list
                                m_genericConflictItemsDictList.Add(IndexID, item);
                            }

                        }
                        // A childless item whose offset differs is taken as the correct location.
                        // The leaf's Offset is replaced, and Remove followed by Add stores the
                        // updated leaf under the same key.
                        if (!bindexTableMatch && item.ChildNodes == null)
                        {
                            IndexLeaf.Offset = item.FileOffset;
                            m_uniqueIndexDictList.Remove(IndexID);
                            m_uniqueIndexDictList.Add(IndexID, IndexLeaf);
                        }

                    }
                    else
                    {
                        // Index leaves with no generic item are kept for the report, and their IDs
                        // are tracked as unsigned values. The first ID seeds both bounds; for
                        // example, IDs 40, 12 and 90 end with minID 12 and maxID 90. A negative ID
                        // cast to ulong becomes a very large value and so raises maxID.
                        listIndxTemp.Add(IndexLeaf);

                        listIDsTemp.Add(IndexLeaf.Id);
                        if (listIDsTemp.Count == 1)
                        {
                            long firstID = IndexLeaf.Id;
                            minID = (ulong)firstID;
                            maxID = (ulong)firstID;
                        }
                        if ((ulong)IndexLeaf.Id < minID)
                            minID = (ulong)IndexLeaf.Id;
                        else if ((ulong)IndexLeaf.Id > maxID)
                            maxID = (ulong)IndexLeaf.Id;
                    }

                }

                // The reports are written only when that directory exists. Each report has its own
                // try/catch, so a failure writing one still lets the others run and does not
                // change the true result.
                if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
                {

                    #region Indexs not found

                    try
                    {

                        FileInfo reportFile = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Not found Indexs.csv");
                        using (StreamWriter sw = reportFile.CreateText())
                        {
                            sw.WriteLine("ID,file offset,ItemType,Size,No of Childs");

                            // Each unmatched leaf gets one line, followed by one line per child
                            // leaf it holds.
                            foreach (BTreeIndexLeafNode notFoundLeaf in listIndxTemp)
                            {
                                sw.WriteLine("{0},{1},{2},{3}", notFoundLeaf.Id, notFoundLeaf.Offset, notFoundLeaf.Size, notFoundLeaf.ChildNodes != null ? notFoundLeaf.ChildNodes.Count : 0);

                                if (notFoundLeaf.ChildNodes != null)
                                {
                                    foreach (BTreeIndexLeafNode childLeaf in notFoundLeaf.ChildNodes)
                                    {
                                        sw.WriteLine("{0},{1},{2},{3}", childLeaf.Id, childLeaf.Offset, childLeaf.Size, childLeaf.ChildNodes != null ? childLeaf.ChildNodes.Count : 0);
                                    }
                                }
                            }

                            sw.Close();
                        }
                        reportFile = null;
                    }
                    catch (Exception ex)
                    {
                    }
                    #endregion Indexs not found

                    #region Indexs ID not found
                    try
                    {
                        FileInfo reportFile = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Not found Indexs ID.csv");
                        using (StreamWriter sw = reportFile.CreateText())
                        {
                            sw.WriteLine("ID");
                            // ArrayList.Sort compares the boxed longs with the default comparer,
                            // so the IDs are written in ascending order.
                            listIDsTemp.Sort();

                            foreach (long ids in listIDsTemp)
                            {
                                sw.WriteLine("{0}", ids);
                            }

                            sw.Close();
                        }
                        reportFile = null;
                    }
                    catch (Exception ex)
                    {
                    }
                    #endregion Indexs ID not found

                    #region generic Conflict Items
                    try
                    {
                        FileInfo reportFile = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\generic Conflict Items.csv");
                        using (StreamWriter sw = reportFile.CreateText())
                        {
                            sw.WriteLine("ID,file offset,ItemType,Size,No of Childs");

                            // Each conflict is written as its key on a line of its own, then the
                            // item's line, then one line per child with the child count written as
                            // 0.
                            foreach (KeyValuePair<long, GenericItem> kvp in m_genericConflictItemsDictList)
                            {
                                sw.WriteLine("{0}", kvp.Key);

                                sw.WriteLine("{0},{1},{2},{3},{4}", kvp.Value.Id, kvp.Value.FileOffset, kvp.Value.itemType, kvp.Value.size, kvp.Value.ChildNodes != null ? kvp.Value.ChildNodes.Count : 0);

                                if (kvp.Value.ChildNodes != null)
                                {
                                    foreach (GenericItem item in kvp.Value.ChildNodes)
                                    {
                                        sw.WriteLine("{0},{1},{2},{3},{4}", item.Id, item.FileOffset, item.itemType, item.size, 0);
                                    }
                                }
                            }

                            sw.Close();
                        }
                        reportFile = null;
                    }
                    catch (Exception ex)
                    {
                    }
                    #endregion generic Conflict Items
                }

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("checkOffsetErrorsNSearchObjects : Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scans the whole file in 100000-byte chunks for 64-bit values that fall inside [p_MinID,
        /// p_MaxID]. A hit counts only when the 16-bit value 8 bytes earlier is at most 0x1ff0 and
        /// equals the Size of the index leaf for a matching ID in p_AlistObj. The first hit for an
        /// ID is recorded as its offset and later hits as childOffsets. The results leave the
        /// method only through the optional CSV report, and the method always returns true.
        /// p_AlistObj must hold boxed long values for the unboxing casts to succeed.
        /// </summary>
        private bool findObjectsWithID(ArrayList p_AlistObj, ulong p_MinID, ulong p_MaxID)
        {
            Dictionary<long, lostObj> foundLostObj = new Dictionary<long, lostObj>();

            ushort possibleSize = 0;
            ulong  tempID = 0;
            byte[] bArr = null;
            Stream streamFile = null;
            BinaryReader memBinaryReader = null;

            // The descriptor mark list is replaced with an empty one at the start of every scan.
            m_arrDescMarkLst = new ArrayList();

            try
            {
                m_fileStream.Position = 0;

                int i = 0;
                while (m_fileStream.Position <= m_fileSize)
                {
                    // At the end of the file ReadBytes returns fewer bytes, and past the end it
                    // returns an empty array, which ends the loop.
                    bArr = m_BinaryReader.ReadBytes(100000);
                    if (bArr.Length <= 0)
                        break;

                    try
                    {
                        streamFile = new MemoryStream(bArr);
                        memBinaryReader = new BinaryReader(streamFile);

                        i = 0;
                        // Stopping at Length - 8 leaves room for the 8-byte read at i. For a full
                        // 100000-byte chunk the last position tried is 99992.
                        for (; i < (bArr.Length - 7); i++)
                        {
                            streamFile.Position = i;
                            tempID = memBinaryReader.ReadUInt64();

                            // Requiring i - 8 >= 0 keeps the size read at i - 8 inside the chunk,
                            // so a match in the first 8 bytes of a chunk is ignored.
                            if ((tempID >= p_MinID) && (tempID <= p_MaxID) && ((i - 8) >= 0))
                            {
                                streamFile.Position = i - 8;
                                possibleSize = memBinaryReader.ReadUInt16();

                                // A ushort cannot be negative, so only the 0x1ff0 upper bound
                                // filters candidates here.
                                if (possibleSize >= 0x0000 && possibleSize <= 0x1ff0)
                                {
                                    // The candidate list is walked from its last element to its
                                    // first. The break below stops at the first matching ID whose
                                    // size also matches.
                                    for (int j = p_AlistObj.Count - 1; j >= 0; j--)
                                    {
                                        if ((long)tempID == (long)p_AlistObj[j] && (i - 8) >= 0)
                                        {
                                            var indexLeaf = new BTreeIndexLeafNode();
                                            m_uniqueIndexDictList.TryGetValue((long)p_AlistObj[j], out indexLeaf);
                                            // TryGetValue sets indexLeaf to null when the ID is missing
                                            // from the index dictionary, so this access then
                                            // throws and the chunk's catch handles it.
                                            if (possibleSize == indexLeaf.Size)
                                            {
                                                lostObj objTemp = new lostObj();
                                                if (foundLostObj.TryGetValue((long)p_AlistObj[j], out objTemp))
                                                {
                                                    if (objTemp.childOffsets == null)
                                                        objTemp.childOffsets = new ArrayList();

                                                    // After ReadBytes the file position is at the end of
                                                    // the chunk, so Position minus bArr.Length is where
                                                    // the chunk starts. For example, a chunk read from
                                                    // 99985 ending at 199985 with i = 20 gives 100005.
                                                    // This is the offset of the ID itself, not of the
                                                    // size 8 bytes before it.
                                                    objTemp.childOffsets.Add(m_fileStream.Position - bArr.Length + i);
                                                }
                                                else
                                                {
                                                    objTemp = new lostObj();
                                                    objTemp.offset = (m_fileStream.Position - bArr.Length + i);
                                                    foundLostObj.Add((long)p_AlistObj[j], objTemp);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // Stepping back 15 bytes makes consecutive chunks cover every position. A
                        // chunk starting at S checks IDs from S + 8 through S + L - 8. The next
                        // chunk then starts at S + L - 15, and its first checked position is S + L
                        // - 7. When 15 bytes or fewer remain, no step back is made.
                        if (m_fileSize - m_fileStream.Position > 15)
                            m_fileStream.Position = (m_fileStream.Position - 15);
                    }
                    catch (Exception ex)
                    {
                        // After a read the position is normally within the file, so this handler
                        // usually breaks out of the loop. An exception in one chunk therefore ends
                        // the scan and leaves later chunks unread.
                        m_objLogFile.Fatal("findObjectsWithID: Exception at file offset : " + m_fileStream.Position + "file size : " + m_fileSize + "; Exception 1: " + ex.Message);

                        if (m_fileSize < m_fileStream.Position)
                            continue;
                        else
                            break;
                    }
                }

                // This is logged whenever the loop exits without an exception reaching the outer
                // handler, including after the inner handler breaks.
                m_objLogFile.Info("findObjectsWithID: File scanned successfully");
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("findObjectsWithID: Exception scanning file; Exception 2: " + ex.Message);
            }

            #region findObjectsWithID.csv
            if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook")) //check existence
            {
                try
                {
                    FileInfo reportFile = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\findObjectsWithID.csv");
                    using (StreamWriter sw = reportFile.CreateText())
                    {
                        sw.WriteLine("offset");

                        foreach (KeyValuePair<long, lostObj> kvp in foundLostObj)
                        {
                            sw.WriteLine("{0}", kvp.Value.offset);

                            if (kvp.Value.childOffsets != null)
                            {
                                foreach (long offset in kvp.Value.childOffsets)
                                {
                                    sw.WriteLine("{0}", offset);
                                }
                            }
                        }

                        sw.Close();
                    }
                    reportFile = null;
                }
                catch (Exception ex)
                {
                }
            }
            #endregion findObjectsWithID.csv

            // The dictionary is local, so the found offsets go no further than the report file.
            foundLostObj.Clear();

            return true;
        }

        /// <summary>
        /// Writes obj as XML with XmlSerializer. FileMode.Create creates the file or truncates an
        /// existing one before writing.
        /// </summary>
        private static void SerializeToXml<T>(T obj, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(fs, obj);
                fs.Close();
            }
        }

        /// <summary>
        /// Reads a T back from an XML file written in the format XmlSerializer produces for
        /// typeof(T).
        /// </summary>
        private static T DeserializeFromXml<T>(string xmlFileName)
        {
            T result;


            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StreamReader(xmlFileName))
            {
                result = (T)ser.Deserialize(tr);

                tr.Close();
            }
            return result;
        }

        /// <summary>
        /// Writes the settings to an XML file and reads them back. It returns false if either step
        /// throws and true once both have finished.
        /// </summary>
        private bool serializeAdvanceSetting(AdvSettings tempAdvSet)
        {
            try
            {
                SerializeToXml<AdvSettings>(tempAdvSet, @"d:\list.xml");


                DeserializeFromXml<AdvSettings>(@"d:\list.xml");
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Writes seven objects one after another into a single file with BinaryFormatter. Reading
        /// them back needs seven Deserialize calls in the same order: email, folders, hierarchy,
        /// index, descriptor, generic items, then the name map. Any exception returns false, and
        /// the finally block closes the stream, so a file partly written before the failure stays
        /// on disk.
        /// </summary>
        public bool serializeAll()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(@"D:\abc.sor", FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, m_dTblEmail);
                formatter.Serialize(fs, m_dTblFolders);
                formatter.Serialize(fs, m_dTblHierarchy);
                formatter.Serialize(fs, m_uniqueIndexDictList);
                formatter.Serialize(fs, m_uniqueDescDictList);
                formatter.Serialize(fs, m_genericItemsDictList);
                formatter.Serialize(fs, m_IDToNameDictList);
            }
            catch (Exception ex)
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

        /// <summary>
        /// Returns true without reading or changing any state.
        /// </summary>
        private bool thoroughScan()
        {
            return true;
        }

        /// <summary>
        /// Makes sure the root folder and 32802 are in the folder ID list. 8354 and 8514 are added
        /// as a pair, but only when at least one of them is already present. The L suffix boxes the
        /// literals as long, which matters because ArrayList.Contains uses Equals, and a boxed int
        /// never equals a boxed long.
        /// </summary>
        private void addMissingRootFolder()
        {
            if (!m_allFolderIDList.Contains(MAPI.NID.NID_ROOT_FOLDER))
                m_allFolderIDList.Add(MAPI.NID.NID_ROOT_FOLDER);

            if (!m_allFolderIDList.Contains(32802L))
                m_allFolderIDList.Add(32802L);

            if ((m_allFolderIDList.Contains(8354L)) || (m_allFolderIDList.Contains(8514L)))
            {
                if (!m_allFolderIDList.Contains(8354L))
                    m_allFolderIDList.Add(8354L);

                if (!m_allFolderIDList.Contains(8514L))
                    m_allFolderIDList.Add(8514L);
            }
        }

        /// <summary>
        /// Resets both folder counters to 1 and adds the root IDs. It then reads every folder
        /// block, counting the ones that fail, and builds folder paths. Next it creates a Folder
        /// for each folder row, filling in its subfolders and emails, and links the folders to each
        /// other in a second pass. Finally it loads the name-to-ID map, falling back to child
        /// descriptors when needed. ItemFound reports progress from 75 to 95. The method returns
        /// false when the folder list is null or the stop flag is raised.
        /// </summary>
        private bool fastScan()
        {
            ArrayList listHolder = (ArrayList)m_allMessageList.Clone();
            int missingFolders = 0;
            PSTReaderManager.m_RecoveredFolderCount = 1;
            PSTReaderManager.m_OrphanFolderCount = 1;
            int scannedCount = 0;
            if (m_allFolderIDList == null)
                return false;

            addMissingRootFolder();

            foreach (long folderID in m_allFolderIDList)
            {
                // The stop flag is checked once per folder. Returning here leaves the tables as
                // filled so far.
                if (PSTReaderManager.m_StopFlag)
                    return false;

                try
                {
                    // A folder that fails to read, or that throws, is counted in missingFolders.
                    // When it throws, the message is logged and the remaining folders are still
                    // read.
                    if (!readNormalFolderBlock(folderID, ref m_dTblFolders))
                        ++missingFolders;
                    ++scannedCount;
                }
                catch (Exception ex)
                {
                    ++missingFolders;
                    m_objLogFile.Fatal("fastScan : Exception reading folder " + folderID.ToString() + "; Exception : " + ex.Message);
                }
            }
            if (ItemFound != null) ItemFound(75, 0);

            setFolderPath();
            if (ItemFound != null) ItemFound(80, 0);

            if (m_dTblFolders != null)
            {
                m_FolderObj = new PrinoVex.Recovery.Email.Folder[m_dTblFolders.Rows.Count];

                for (uint iCnt = 0; iCnt < m_dTblFolders.Rows.Count; iCnt++)
                {
                    if (PSTReaderManager.m_StopFlag)
                        return false;

                    // Each Folder is built from its own table row and then reads the full folder
                    // table to find its subfolders. It also searches the descriptor dictionary and
                    // message list for its emails.
                    m_FolderObj[iCnt] = new Folder(m_dTblFolders.Rows[(Int32)iCnt], this);
                    m_FolderObj[iCnt].GetSubFoldersList(ref m_dTblFolders);

                    //Find all emails
                    m_FolderObj[iCnt].GetEmailList(ref m_uniqueDescDictList, m_allMessageList);
                }
                if (ItemFound != null) ItemFound(85, 0);

                // Links are resolved in a separate loop because GetObjectLinks receives the whole
                // array. Every entry must already be constructed before any folder is linked.
                for (uint iCnt = 0; iCnt < m_dTblFolders.Rows.Count; iCnt++)
                {
                    //Find Children
                    m_FolderObj[iCnt].GetObjectLinks(ref m_FolderObj);
                }
            }
            if (ItemFound != null) ItemFound(90, 0);

            if (PSTReaderManager.m_StopFlag)
                return false;

            m_bNameToIDSuccess = false;

            BTreeDescLeafNode bTreeObj;
            if (m_uniqueDescDictList.TryGetValue(MAPI.NID.NID_NAME_TO_ID_MAP, out bTreeObj)) //97
            {
                if (readNameToIDMapping(ref bTreeObj))
                {
                    m_bNameToIDSuccess = true;
                }
                else
                {
                    // If the main descriptor cannot be read, its child descriptors are tried from
                    // last to first until one succeeds. For example, with three children, indexes
                    // 2, 1 and then 0 are tried.
                    int noOfChildNodes = (bTreeObj.ChildNodes != null) ? bTreeObj.ChildNodes.Count : 0;

                    while (!m_bNameToIDSuccess && noOfChildNodes > 0)
                    {
                        #region Copy the child descriptor
                        // Each child is copied field by field into a new descriptor before being
                        // passed by ref. Whatever readNameToIDMapping does to its argument
                        // therefore does not reach the node stored in ChildNodes.
                        BTreeDescLeafNode btmp = new BTreeDescLeafNode();
                        btmp.Id = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).Id;
                        btmp.DescID = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).DescID;
                        btmp.ListID = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).ListID;
                        btmp.ParentID = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).ParentID;
                        btmp.FileOffset = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).FileOffset;
                        btmp.Unknown2 = ((BTreeDescLeafNode)bTreeObj.ChildNodes[noOfChildNodes - 1]).Unknown2;
                        #endregion Copy the child descriptor

                        noOfChildNodes--;

                        if (readNameToIDMapping(ref btmp))
                        {
                            m_bNameToIDSuccess = true;
                        }
                    }
                }
            }

            // When no descriptor yields a mapping, the error text is stored and a modal message
            // box is shown. The scan still goes on and returns true.
            if (!m_bNameToIDSuccess)
            {
                m_RecoveryError = "Critical data corruption encountered, recovery may not be 100%.";
                MessageBox.Show("Critical data corruption encountered, recovery may not be 100%.");
            }

            PrintFolderNEmailDetails();
            if (ItemFound != null) ItemFound(95, 0);

            return true;
        }

        /// <summary>
        /// Rejects a null or empty name, then calls Close, which clears all scan state and
        /// m_StrFileName. That is why the name is stored only after Close. The file is then opened
        /// read-only with FileShare.Read, and its length is cached in m_fileSize. Every handler
        /// below records the message in m_RecoveryError and resets the file fields before returning
        /// false.
        /// </summary>
        private bool openFile(string strFileName)
        {
            try
            {
                if (strFileName == null || strFileName.Length == 0)
                {
                    m_objLogFile.Fatal("Error Open file : " + strFileName);
                    return false;
                }

                if (Close() != true)
                {
                    m_objLogFile.Fatal("Error Closing file : " + strFileName);
                    return false;
                }

                m_StrFileName = strFileName;

                // The BinaryReader wraps this same stream, so the scans can reposition
                // m_fileStream and then read through m_BinaryReader.
                m_fileStream = new FileStream(strFileName,
                                          FileMode.Open,
                                          FileAccess.Read,
                                          FileShare.Read);
                m_BinaryReader = new BinaryReader(m_fileStream);

                m_fileSize = m_fileStream.Length;
                m_objLogFile.Info("Open: File " + strFileName + " opened successfully");

                return true;
            }
            catch (FileNotFoundException ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;

                return false;
            }
            catch (FieldAccessException ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;

                return false;
            }
            catch (FileLoadException ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;

                return false;
            }
            catch (Exception ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;

                return false;
            }
        }
        #endregion Private Functions

        #region public Functions
        /// <summary>
        /// Loads the log4net configuration from the application's XML config. It then calls Close
        /// so that every collection and table starts out new and empty, and sets the file fields to
        /// their empty values.
        /// </summary>
        public PSTReader64Bit()
        {
            log4net.Config.XmlConfigurator.Configure();

            Close();

            m_fileSize = 0;
            m_StrFileName = "";
            m_fileStream = null;
            m_BinaryReader = null;
            m_AdvSettingsObj = new AdvSettings();
            m_FolderObj = null;
            m_StopFlag = false;
        }

        /// <summary>
        /// Calls Close before Open so that all collections exist before the file is read.
        /// </summary>
        public PSTReader64Bit(String strFileName)
        {
            log4net.Config.XmlConfigurator.Configure();

            Close();
            Open(strFileName, false, false);
        }

        /// <summary>
        /// Closes the reader and the stream, then replaces every mark list, ID list, table and
        /// dictionary with a new empty one and clears the scan flags. The folder counters are not
        /// reset here; fastScan sets them. If an exception occurs, only the reader, stream and file
        /// name are cleared, so collections after the failing step keep their previous contents.
        /// </summary>
        public override bool Close()
        {
            try
            {
                if (m_BinaryReader != null)
                    m_BinaryReader.Close();

                if (m_fileStream != null)
                    m_fileStream.Close();

                m_BinaryReader = null;
                m_fileStream = null;
                m_fileSize = 0;
                m_AdvSettingsObj = new AdvSettings();
                m_FolderObj = null;
                m_StopFlag = false;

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
                m_dTblEmail = new DataTable();
                m_dTblFolders = new DataTable();
                m_dTblHierarchy = new DataTable();

                m_bThoroughScan = false;
                m_bRecoverDeletedItems = false;

                m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNode>();
                m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
                m_genericItemsDictList = new Dictionary<long, GenericItem>();
                m_genericConflictItemsDictList = new Dictionary<long, GenericItem>();
                m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();
                m_dTblMailObj = new DataTable();

                // The file name is logged before the next line clears it, so this order keeps the
                // name in the log message.
                m_objLogFile.Info("Close: File " + m_StrFileName + " closed successfully");
                m_StrFileName = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                m_BinaryReader = null;
                m_fileStream = null;
                m_StrFileName = String.Empty;
                m_objLogFile.Fatal("Close: Exception Closing file; Exception : " + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
