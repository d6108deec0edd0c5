/*
 * Scans candidate file offsets (recorded in m_arrIndexMarkLst, m_arrDescMarkLst and
 * m_arrSIBlockMarkLst) and checks the fixed header, footer and bounds bytes around each. Each
 * candidate that fails a check is removed from its list. Each one that passes has its entries
 * merged into the shared dictionaries keyed by ID, where a second copy with a different offset or
 * size is kept as a child of the first. Index and descriptor nodes can be checked either by
 * worker-thread methods, which report progress under lock(this) and always set the caller's done
 * event, or by sequential methods that return a bool. validateObjectMarker runs the sequential
 * passes in a fixed order, skips the remaining passes after the first failure, and still raises
 * every progress milestone. The descriptor passes finish by rebuilding the folder-ID and
 * message-ID lists from the node types in m_uniqueDescDictList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;



namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Worker-thread entry for descriptor nodes: param must be a threadParam. Reads go through
        /// t.fstream and a reader built here, not through m_BinaryReader. Every exit path,
        /// including the stop flag and the outer catch, sets t.doneEvent so a waiting caller is
        /// released.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private void validateDescNodeThread(Object param)
        {
            int iItemCount = 0, iPadding = 0, iLevel2 = 0, iPadding1 = 0, iPadding2 = 0;
            int iPadding3 = 0, iInitalCount = 0, iFinalCount = 0, iProgressPercentage = 0, iProgress = 0;

            
            threadParam t = (threadParam)param;

            FileStream tempFileStream = t.fstream;
            BinaryReader tempBinaryReader = new BinaryReader(tempFileStream);
            try
            {
                iInitalCount = m_arrDescMarkLst.Count;
                // Walks the list from the end so that RemoveAt(i) only shifts entries that have
                // already been visited, and no candidate is skipped.
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    // Stopping leaves entries 0..i unvalidated and skips the folder and message
                    // list rebuild, but the done event is still signalled.
                    if (PSTReaderManager.m_StopFlag)
                    {
                        t.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // The candidate node spans m-496 to m+16, i.e. 512 bytes with the marker
                        // 496 bytes in, and both ends must lie inside the file. For example,
                        // m=1000 gives a node at 504..1016.
                        if ((((Int64)m_arrDescMarkLst[i] - 496L) < 0) || (((Int64)m_arrDescMarkLst[i] + 16) > tempFileStream.Length))
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }


                        iItemCount = 0;
                        iPadding = 0;
                        iPadding1 = 0;
                        // Reset for each candidate; iLevel2 starts at -1 so a value left from an
                        // earlier candidate cannot pass the level test.
                        iLevel2 = -1;
                        iPadding2 = 0;
                        iPadding3 = 0;

                        // The 8 bytes just before the marker form the header: count byte, a byte
                        // that must be 15, a byte that must be 32, a level byte that must be 0,
                        // then four zero bytes ending exactly at m.
                        tempFileStream.Position = (Int64)m_arrDescMarkLst[i] - 8L;
                        iItemCount = tempBinaryReader.ReadByte(); // level or item count

                        // ReadByte yields 0..255, so this accepts counts 0..15, zero included.
                        if (iItemCount < 0 || iItemCount > 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding = tempBinaryReader.ReadByte(); // padding
                        if (iPadding != 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding1 = tempBinaryReader.ReadByte(); // padding
                        if (iPadding1 != 32)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }


                        iLevel2 = tempBinaryReader.ReadByte(); // level
                        if (iLevel2 != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding2 = tempBinaryReader.ReadInt32(); // padding
                        if (iPadding2 != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        // Skips the 4 bytes at m..m+3 and takes the Int32 at m+4 as the node CRC.
                        tempFileStream.Position = (Int64)m_arrDescMarkLst[i] + 4L;
                        iPadding3 = tempBinaryReader.ReadInt32(); // node crc

                        BtreeDescNode oBtreeDescNode = new BtreeDescNode();
                        // FileOffset is taken before ReadBytes advances the stream, so it holds
                        // the node start m-496, and Data holds the full 512-byte node.
                        tempFileStream.Position = (Int64)m_arrDescMarkLst[i] - 496L;

                        oBtreeDescNode.FileOffset = tempFileStream.Position;
                        oBtreeDescNode.Level = iLevel2;
                        oBtreeDescNode.ItemCount = iItemCount;
                        oBtreeDescNode.NodeCRC = iPadding3; // crc
                        oBtreeDescNode.Childs = new ArrayList();
                        oBtreeDescNode.Data = tempBinaryReader.ReadBytes(512);

                        // Rewinds because ReadBytes moved the stream 512 bytes; readDescLeafNode
                        // must start at the node's first byte. Its bool result is ignored, so only
                        // an exception rejects the candidate.
                        tempFileStream.Position = (Int64)m_arrDescMarkLst[i] - 496L;
                        readDescLeafNode(m_uniqueDescDictList, oBtreeDescNode, tempBinaryReader, tempFileStream);
                    }
                    catch (Exception ex)
                    {
                        // Any read or parse exception, such as reading past the end, drops just
                        // this candidate and the scan continues.
                        m_arrDescMarkLst.RemoveAt(i);
                        continue;
                    }

                    // Scales this thread's share of progress to 0..8 units. Count is the live
                    // count after removals and is always greater than i here, so it is never zero.
                    // Example: Count=200, i=150 gives (50*8)/200 = 2.
                    iProgressPercentage = ((m_arrDescMarkLst.Count - i) * 8)/m_arrDescMarkLst.Count;
                    if (iProgressPercentage > iProgress)
                    {
                        // m_iThreadProgressBar is shared with other workers, so only the increase
                        // since the last report is added, under the lock.
                        lock (this)
                        {
                            m_iThreadProgressBar = m_iThreadProgressBar + (iProgressPercentage - iProgress);

                            if (ItemFound != null)
                            {
                                ItemFound(m_iThreadProgressBar, 0);	// invoke event delegate for this property      
                            }
                        }
                        iProgress = iProgressPercentage;
                    }
                }
                iFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + iInitalCount + " Final Count = " + iFinalCount + " Rejected Node = " + (iInitalCount - iFinalCount));

                // below logic to remove non-folder ID's
                m_allFolderIDList = new ArrayList();
                // Both lists are rebuilt on every call and then filled only from
                // m_uniqueDescDictList.
                m_allMessageList = new ArrayList();
                int checkBits = 0;
                {
                    Dictionary<Int64, Int64> folderDict = new Dictionary<Int64, Int64>();
                    Dictionary<Int64, Int64> messageDict = new Dictionary<Int64, Int64>();
                    Dictionary<Int64, Int64> uniqueParentID = new Dictionary<Int64, Int64>();

                    foreach (var kv in m_uniqueDescDictList)
                    {
                        // The low five bits of a node ID give its type; for example, key 0x22
                        // gives 0x22 & 0x1F = 2. Keys of any other type are ignored.
                        checkBits = (int)(kv.Key & 0x1F);
                        // Given Key  is folder ID			    
                        switch (checkBits)
                        {
                            case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_FOLDER:
                                if (!folderDict.ContainsKey(kv.Key))
                                {
                                    m_allFolderIDList.Add(kv.Key);
                                    folderDict.Add(kv.Key, kv.Key);
                                    // A parent is noted only if it lies in [NID_ROOT_FOLDER,
                                    // 2097188) and is not already a folder seen so far. A folder
                                    // that shows up later in the loop is filtered out by the pass
                                    // after this loop.
                                    if ((kv.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER) && (kv.Value.ParentID < 2097188) && !uniqueParentID.ContainsKey(kv.Value.ParentID) && !folderDict.ContainsKey(kv.Value.ParentID))
                                    {
                                        uniqueParentID.Add(kv.Value.ParentID, kv.Value.ParentID);
                                    }
                                }
                                break;
                            case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE:
                                if (!messageDict.ContainsKey(kv.Key))
                                {
                                    m_allMessageList.Add(kv.Key);
                                    messageDict.Add(kv.Key, kv.Key);
                                    // A message's parent is noted without checking folderDict; the
                                    // following loop skips any parent that is already a folder.
                                    if ((kv.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER) && (kv.Value.ParentID < 2097188) && !uniqueParentID.ContainsKey(kv.Value.ParentID))
                                    {
                                        uniqueParentID.Add(kv.Value.ParentID, kv.Value.ParentID);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Adds parents that never appeared as folder entries themselves, so containers
                    // known only through their children still reach m_allFolderIDList, after the
                    // directly found folders.
                    foreach (var kv in uniqueParentID)
                    {
                        if (!folderDict.ContainsKey(kv.Key))
                        {
                            folderDict.Add(kv.Key, kv.Key);
                            m_allFolderIDList.Add(kv.Key);
                        }
                    }

                    {
                        lock (this)
                        {
                            // Adds the last 2 units of this thread's share, giving 8 from the scan
                            // plus 2 here.
                            m_iThreadProgressBar = m_iThreadProgressBar + 2;
                            if (ItemFound != null)
                            {
                                ItemFound(m_iThreadProgressBar, 0);	// invoke event delegate for this property      
                            }
                        }
                    }

                    folderDict.Clear();
                    messageDict.Clear();
                    uniqueParentID.Clear();
                }

            }
            catch (Exception ex)
            {
                // The message is logged, and the done event below is set before returning.
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + ex.Message);
                t.doneEvent.Set();
                return;
            }
            t.doneEvent.Set();
        }


        /// <summary>
        /// Sequential form of the descriptor pass on m_fileStream and m_BinaryReader, with the same
        /// header checks and list rebuild but no progress events. Returns false on the stop flag or
        /// an unexpected exception, and true otherwise, even if every candidate was rejected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        private bool validateDescNode()
        {
            int iItemCount = 0, iPadding = 0, iLevel2 = 0, iPadding1 = 0, iPadding2 = 0;
            int iPadding3 = 0, iInitalCount = 0, iFinalCount = 0;
            
            try
            {
                iInitalCount = m_arrDescMarkLst.Count;
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    if (PSTReaderManager.m_StopFlag)
                    {
                        return false;
                    }
                    try
                    {
                        // Same 512-byte span test as the threaded form: the node runs from m-496
                        // to m+16.
                        if ((((Int64)m_arrDescMarkLst[i] - 496L) < 0) || (((Int64)m_arrDescMarkLst[i] + 16) > m_fileStream.Length))
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }


                        iItemCount = 0;
                        iPadding = 0;
                        iPadding1 = 0;
                        iLevel2 = -1;
                        iPadding2 = 0;
                        iPadding3 = 0;

                        // Header bytes at m-8..m-1 must read count 0..15, then 15, 32, level 0 and
                        // four zero bytes.
                        m_fileStream.Position = (Int64)m_arrDescMarkLst[i] - 8L;
                        iItemCount = m_BinaryReader.ReadByte(); // level or item count

                        if (iItemCount < 0 || iItemCount > 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding = m_BinaryReader.ReadByte(); // padding
                        if (iPadding != 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding1 = m_BinaryReader.ReadByte(); // padding
                        if (iPadding1 != 32)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }


                        iLevel2 = m_BinaryReader.ReadByte(); // level
                        if (iLevel2 != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding2 = m_BinaryReader.ReadInt32(); // padding
                        if (iPadding2 != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        m_fileStream.Position = (Int64)m_arrDescMarkLst[i] + 4L;
                        iPadding3 = m_BinaryReader.ReadInt32(); // node crc

                        BtreeDescNode oBtreeDescNode = new BtreeDescNode();
                        m_fileStream.Position = (Int64)m_arrDescMarkLst[i] - 496L;

                        oBtreeDescNode.FileOffset = m_fileStream.Position;
                        oBtreeDescNode.Level = iLevel2;
                        oBtreeDescNode.ItemCount = iItemCount;
                        oBtreeDescNode.NodeCRC = iPadding3; // crc
                        oBtreeDescNode.Childs = new ArrayList();
                        oBtreeDescNode.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (Int64)m_arrDescMarkLst[i] - 496L;
                        // Stream is rewound to the node start after the 512-byte read; the result
                        // of readDescLeafNode is ignored.
                        readDescLeafNode(m_uniqueDescDictList, oBtreeDescNode, m_BinaryReader, m_fileStream);
                    }
                    catch (Exception ex)
                    {
                        m_arrDescMarkLst.RemoveAt(i);
                        continue;
                    }

                }
                iFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + iInitalCount + " Final Count = " + iFinalCount + " Rejected Node = " + (iInitalCount - iFinalCount));

                // below logic to remove non-folder ID's
                m_allFolderIDList = new ArrayList();
                m_allMessageList = new ArrayList();
                int checkBits = 0;
                {
                    Dictionary<Int64, Int64> folderDict = new Dictionary<Int64, Int64>();
                    Dictionary<Int64, Int64> messageDict = new Dictionary<Int64, Int64>();
                    Dictionary<Int64, Int64> uniqueParentID = new Dictionary<Int64, Int64>();

                    foreach (var kv in m_uniqueDescDictList)
                    {
                        // Node type from the low five bits of the key; only the folder and message
                        // types are kept.
                        checkBits = (int)(kv.Key & 0x1F);
                        // Given Key  is folder ID			    
                        switch (checkBits)
                        {
                            case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_FOLDER:
                                if (!folderDict.ContainsKey(kv.Key))
                                {
                                    m_allFolderIDList.Add(kv.Key);
                                    folderDict.Add(kv.Key, kv.Key);
                                    if ((kv.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER) && (kv.Value.ParentID < 2097188) && !uniqueParentID.ContainsKey(kv.Value.ParentID) && !folderDict.ContainsKey(kv.Value.ParentID))
                                    {
                                        uniqueParentID.Add(kv.Value.ParentID, kv.Value.ParentID);
                                    }
                                }
                                break;
                            case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE:                          
                                if (!messageDict.ContainsKey(kv.Key))
                                {
                                    m_allMessageList.Add(kv.Key);
                                    messageDict.Add(kv.Key, kv.Key);
                                    if ((kv.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER) && (kv.Value.ParentID < 2097188) && !uniqueParentID.ContainsKey(kv.Value.ParentID))
                                    {
                                        uniqueParentID.Add(kv.Value.ParentID, kv.Value.ParentID);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Parents never seen as folders are appended after the directly found folders.
                    foreach(var kv in uniqueParentID)
                    {
                        if (!folderDict.ContainsKey(kv.Key))
                        {
                            folderDict.Add(kv.Key, kv.Key);
                            m_allFolderIDList.Add(kv.Key);
                        }
                    }

                    folderDict.Clear();
                    messageDict.Clear();
                    uniqueParentID.Clear();
                }                
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Parses leaf entries from the stream's current position, so the caller must place it at
        /// the node start. Fails at once if an argument is null or ItemCount is outside 0..20.
        /// Entries that fail the range test are skipped without failing the node.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readIndexLeafNode(Dictionary<Int64, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            if ((p_DictionaryList == null) || (p_binReader == null) || (p_fileStrm == null) || (p_INode.ItemCount < 0) || (p_INode.ItemCount > 20))
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized"); ;
                return false;
            }

            try
            {
                // Each entry reads 8+8+2+2+4 = 24 bytes, so 20 entries use 480 bytes and stay
                // within the 488 bytes before the node header.
                for (int iCount = 0; (iCount < 20) && (iCount < p_INode.ItemCount); iCount++)
                {
                    // Read the Index Node...
                    BTreeIndexLeafNode oBTreeIndexLeafNode = new BTreeIndexLeafNode();
                    // Records where this entry starts before its fields are read.
                    oBTreeIndexLeafNode.FileOffset = p_fileStrm.Position;
                    oBTreeIndexLeafNode.Id = p_binReader.ReadInt64();
                    oBTreeIndexLeafNode.Offset = p_binReader.ReadInt64();
                    oBTreeIndexLeafNode.Size = p_binReader.ReadInt16();
                    oBTreeIndexLeafNode.Unknown = p_binReader.ReadInt16();//Unknown padding
                    oBTreeIndexLeafNode.AllocTableOffset = p_binReader.ReadInt32();
                    // The range test below keeps an entry only if Offset is in [0x4800,
                    // m_fileSize), Id is at least 4, Size is 4..8176 and AllocTableOffset is
                    // non-negative.
                    oBTreeIndexLeafNode.ChildNodes = null;

                    //Verify the valid range for PST file below..
                    if (oBTreeIndexLeafNode.Offset < m_fileSize && oBTreeIndexLeafNode.Id >= 4L && oBTreeIndexLeafNode.Offset >= 0x4800 && oBTreeIndexLeafNode.Size >= 4 && oBTreeIndexLeafNode.Size <= 8180 - 4 && oBTreeIndexLeafNode.AllocTableOffset >= 0)
                    {
                        BTreeIndexLeafNode tempIndexkv;
                        // For an ID already present, the entry counts as a duplicate if its offset
                        // and size match the stored entry or any of its children. A distinct copy
                        // is kept as a child, so one ID can map to several candidate blocks.
                        if (p_DictionaryList.TryGetValue(oBTreeIndexLeafNode.Id, out tempIndexkv))// key already present
                        {
                            // check whether same block is already added as child
                            bool isDuplicate = false;
                            if ((tempIndexkv.Offset == oBTreeIndexLeafNode.Offset) && (tempIndexkv.Size == oBTreeIndexLeafNode.Size))
                            {
                                isDuplicate = true;
                            }

                            if (!isDuplicate && (tempIndexkv.ChildNodes != null))
                            {
                                foreach (BTreeIndexLeafNode ochilds in tempIndexkv.ChildNodes)
                                {
                                    if ((ochilds.Offset == oBTreeIndexLeafNode.Offset) && (ochilds.Size == oBTreeIndexLeafNode.Size))
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                            }

                            if (!isDuplicate)
                            {
                                if (tempIndexkv.ChildNodes == null)
                                {
                                    tempIndexkv.ChildNodes = new ArrayList();
                                }
                                tempIndexkv.ChildNodes.Add(oBTreeIndexLeafNode);
                            }
                        }
                        else
                        {
                            // The first entry seen for an ID becomes the primary entry that later
                            // copies attach to.
                            p_DictionaryList.Add(oBTreeIndexLeafNode.Id, oBTreeIndexLeafNode);
                        }
                    }

                }
                // Returns true even when no entry passed the range test.
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Worker-thread entry for index nodes: same flow as the descriptor worker, with different
        /// header values, entries merged through readIndexLeafNode into m_uniqueIndexDictList, and
        /// up to 10 progress units. t.doneEvent is set on every exit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void validateIndexNodeThread(Object param)
        {
            int iItemCount = 0, iPadding = 0, iLevel2 = 0, iPadding1 = 0, iPadding2 = 0;
            int iPadding3 = 0, iInitalCount = 0, iFinalCount = 0, iProgressPercentage = 0, iProgress = 0;
            
            threadParam t = (threadParam)param;

            FileStream tempFileStream = t.fstream;
            BinaryReader tempBinaryReader = new BinaryReader(tempFileStream);

            try
            {
                iInitalCount = m_arrIndexMarkLst.Count;
                for (int i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    if (PSTReaderManager.m_StopFlag)
                    {
                        t.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // Node spans m-496 to m+16; both ends must be inside the file.
                        if ((((Int64)m_arrIndexMarkLst[i] - 496L) < 0) || (((Int64)m_arrIndexMarkLst[i] + 16) > tempFileStream.Length))
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iItemCount = 0;
                        iPadding = 0;
                        iPadding1 = 0;
                        iLevel2 = -1;
                        iPadding2 = 0;
                        iPadding3 = 0;


                        tempFileStream.Position = (Int64)m_arrIndexMarkLst[i] - 8L;
                        iItemCount = tempBinaryReader.ReadByte(); // level or item count
                        // Unlike descriptor nodes, a count of zero is rejected here; the upper
                        // bound of 20 matches the entry cap in readIndexLeafNode.
                        if (iItemCount <= 0 || iItemCount > 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding = tempBinaryReader.ReadByte(); // padding
                        if (iPadding != 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding1 = tempBinaryReader.ReadByte(); // padding
                        // 24 equals the number of bytes readIndexLeafNode reads per entry.
                        if (iPadding1 != 24)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iLevel2 = tempBinaryReader.ReadByte(); // level
                        if (iLevel2 != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding2 = tempBinaryReader.ReadInt32(); // padding
                        if (iPadding2 != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The Int32 at m+4 is kept as the node CRC; bytes m..m+3 are not checked.
                        tempFileStream.Position = (Int64)m_arrIndexMarkLst[i] + 4L;
                        iPadding3 = tempBinaryReader.ReadInt32(); // node crc, signature

                        BTreeIndexNode inode = new BTreeIndexNode();
                        tempFileStream.Position = (Int64)m_arrIndexMarkLst[i] - 496L;

                        inode.FileOffset = tempFileStream.Position;
                        inode.Level = iLevel2;
                        inode.ItemCount = iItemCount;
                        inode.NodeCRC = iPadding3;
                        inode.Childs = new ArrayList();
                        inode.Data = tempBinaryReader.ReadBytes(512);

                        tempFileStream.Position = (Int64)m_arrIndexMarkLst[i] - 496L;
                        // Rewound to the node start for the entry parse; the bool result is
                        // ignored, so only an exception rejects the candidate.
                        readIndexLeafNode(m_uniqueIndexDictList, inode, tempBinaryReader, tempFileStream);
                    }
                    catch (Exception ex)
                    {
                        m_arrIndexMarkLst.RemoveAt(i);
                        continue;
                    }

                    // Scales progress to 0..10 units. Example: Count=50, i=25 gives (25*10)/50 =
                    // 5. Only the increase since the last report is added to the shared counter.
                    iProgressPercentage = ((m_arrIndexMarkLst.Count - i) * 10) / m_arrIndexMarkLst.Count;
                    if (iProgressPercentage > iProgress)
                    {
                        lock (this)
                        {
                            m_iThreadProgressBar = m_iThreadProgressBar + (iProgressPercentage - iProgress);
                            
                            if (ItemFound != null)
                            {
                                ItemFound(m_iThreadProgressBar, 0);	// invoke event delegate for this property      
                            }
                        }
                        iProgress = iProgressPercentage;
                    }

                }
                iFinalCount = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = " + iInitalCount + " Final Count = " + iFinalCount + " Rejected Node = " + (iInitalCount - iFinalCount));
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + ex.Message);
                t.doneEvent.Set();
                return;
            }
            t.doneEvent.Set();
        }


        /// <summary>
        /// Sequential index-node pass on m_fileStream and m_BinaryReader with the same checks as
        /// the worker and no progress events. Returns false on the stop flag or an outer exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateIndexNode()
        {
            int iItemCount = 0, iPadding = 0, iLevel2 = 0, iPadding1 = 0, iPadding2 = 0;
            int iPadding3 = 0, iInitalCount = 0, iFinalCount = 0;
            
            try
            {
                iInitalCount = m_arrIndexMarkLst.Count;
                for (int i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    if (PSTReaderManager.m_StopFlag)
                    {
                        return false;
                    }
                    try
                    {
                        if ((((Int64)m_arrIndexMarkLst[i] - 496L) < 0) || (((Int64)m_arrIndexMarkLst[i] + 16) > m_fileStream.Length))
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iItemCount = 0;
                        iPadding = 0;
                        iPadding1 = 0;
                        iLevel2 = -1;
                        iPadding2 = 0;
                        iPadding3 = 0;

                        // Header at m-8: count 1..20, then 20, 24, level 0 and four zero bytes.
                        m_fileStream.Position = (Int64)m_arrIndexMarkLst[i] - 8L;
                        iItemCount = m_BinaryReader.ReadByte(); // level or item count
                        if (iItemCount <= 0 || iItemCount > 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding = m_BinaryReader.ReadByte(); // padding
                        if (iPadding != 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding1 = m_BinaryReader.ReadByte(); // padding
                        if (iPadding1 != 24)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iLevel2 = m_BinaryReader.ReadByte(); // level
                        if (iLevel2 != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        iPadding2 = m_BinaryReader.ReadInt32(); // padding
                        if (iPadding2 != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        m_fileStream.Position = (Int64)m_arrIndexMarkLst[i] + 4L;
                        iPadding3 = m_BinaryReader.ReadInt32(); // node crc, signature


                        BTreeIndexNode inode = new BTreeIndexNode();
                        m_fileStream.Position = (Int64)m_arrIndexMarkLst[i] - 496L;

                        inode.FileOffset = m_fileStream.Position;
                        inode.Level = iLevel2;
                        inode.ItemCount = iItemCount;
                        inode.NodeCRC = iPadding3;
                        inode.Childs = new ArrayList();
                        inode.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (Int64)m_arrIndexMarkLst[i] - 496L;
                        // Stream is set back to the node start after the 512-byte read, which
                        // readIndexLeafNode requires.
                        readIndexLeafNode(m_uniqueIndexDictList, inode, m_BinaryReader, m_fileStream);
                    }
                    catch (Exception ex)
                    {
                        // Without a continue this still reaches the end of the loop body, so the
                        // next, lower index is checked next.
                        m_arrIndexMarkLst.RemoveAt(i);
                    }

                }
                iFinalCount = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = " + iInitalCount + " Final Count = " + iFinalCount + " Rejected Node = " + (iInitalCount - iFinalCount));
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the sequential passes in a fixed order: index nodes first, then descriptor nodes,
        /// then each block type, ending with SI blocks. Returns true only if every pass that ran
        /// succeeded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateObjectMarker()
        {
            bool bRetVal = true;

            try
            {
                if (!validateIndexNode())
                {
                    bRetVal = false;
                }
                // Progress milestones 21 through 35 are raised after each step whether or not the
                // step ran or succeeded.
                if (ItemFound != null)
                {
                    ItemFound(21, 0);	// invoke event delegate for this property      
                }
                // Short-circuit: once bRetVal is false, this and every later validator are skipped
                // and only the events fire.
                if (bRetVal && !validateDescNode())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(22, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateNormalBC())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(25, 0);	// invoke event delegate for this property      
                }
                if (bRetVal && !validateCompressibleBC())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(26, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateNormal7C())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(28, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateCompressible7C())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(29, 0);	// invoke event delegate for this property      
                }
                if (bRetVal && !validateXBlock())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(31, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateXXBlock())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(32, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateSLBlock())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(33, 0);	// invoke event delegate for this property      
                }

                if (bRetVal && !validateSIBlock())
                {
                    bRetVal = false;
                }
                if (ItemFound != null)
                {
                    ItemFound(34, 0);	// invoke event delegate for this property      
                }

                // Final milestone, raised after the SI step whatever its outcome.
                if (ItemFound != null)
                {
                    ItemFound(35, 0);	// invoke event delegate for this property      
                }

                if (bRetVal)
                {
                    m_objLogFile.Info("validateObjectMarker: Maker Object validated successfully");
                }
                else
                {
                    m_objLogFile.Info("validateObjectMarker: Maker Object validated failed");
                }
            }
            catch (Exception ex)
            {
                // The value of bRetVal at the time of the exception is returned. For example, an
                // exception from an event handler after every pass succeeded still returns true.
                m_objLogFile.Fatal("validateObjectMarker: Exception validating file objects; Exception : " + ex.Message);
            }


            return bRetVal;
        }


        /// <summary>
        /// Checks each SI block candidate offset by reading up to 8192 bytes into memory,
        /// validating the entry count, padding and footer, and merging the block into
        /// m_genericItemsDictList by ID. Returns false only on the stop flag or an outer exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateSIBlock()
        {
            Int32 iLevel = 0, iSignature1 = 0, iSignature = 0, iInitalCount = 0, iFinalCount = 0;
            Int64 iSignature2 = 0L, iFooterOffset = 0L, iFooterValue = 0L, iPadding = 0L, iID = 0L;
            Int64 tmpBlockSize = 0L;
            Byte[] bytBuffer = null;
            Stream blockBuffer = null;
            BinaryReader blockReader = null;
            try
            {
                iInitalCount = m_arrSIBlockMarkLst.Count;
                for (int i = m_arrSIBlockMarkLst.Count - 1; i >= 0; i--)
                {
                    if (PSTReaderManager.m_StopFlag)
                    {
                        return false;
                    }
                    try
                    {
                        bytBuffer = null;
                        blockBuffer = null;
                        blockReader = null;

                        iLevel = 0;
                        iSignature1 = 0;
                        iFooterOffset = 0;
                        iSignature = 0;
                        iSignature2 = 0;
                        iPadding = 0;
                        iFooterValue = 0;
                        iID = 0;

                        // A negative offset cannot be positioned to, so it is rejected before any
                        // read.
                        if ((Int64)m_arrSIBlockMarkLst[i] < 0)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        m_fileStream.Position = (Int64)m_arrSIBlockMarkLst[i];
                        // Reads a full 8192-byte block, or only what remains before the end of the
                        // file. Example: length 10000 and offset 5000 give 5000 bytes.
                        tmpBlockSize = (Int64)m_arrSIBlockMarkLst[i] + 8192L < m_fileStream.Length ? 8192L : (m_fileStream.Length - (Int64)m_arrSIBlockMarkLst[i]);
                        bytBuffer = m_BinaryReader.ReadBytes((int)tmpBlockSize);
                        // A short read rejects the candidate rather than checking a partial
                        // buffer.
                        if (bytBuffer.Length != tmpBlockSize)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        blockBuffer = new MemoryStream(bytBuffer);
                        if (blockBuffer == null)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        blockReader = new BinaryReader(blockBuffer);
                        if (blockReader == null)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }


                        // Skips 2 bytes; the Int16 at offset 2 is the entry count and the UInt32
                        // at offset 4 must be zero.
                        blockBuffer.Position = 2L;
                        iLevel = blockReader.ReadInt16();
                        iPadding = blockReader.ReadUInt32(); // always 0 as per ms defination.
                        // At least 2 entries, and they must fit the buffer. For a full 8192-byte
                        // buffer, (8192-24)/16 = 510, the same as the fixed cap.
                        if (iLevel < 0x02 || iLevel > ((tmpBlockSize - 8 - 16) / 16) || iLevel > 510 || iPadding != 0L)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        // End of the entry array: 8 header bytes plus 16 per entry. Example: 3
                        // entries give 56.
                        iSignature1 = 8 + (iLevel * 16); // validate whether signature is correct or not
                        if (iSignature1 < 0 || iSignature1 > tmpBlockSize)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        iFooterOffset = iSignature1;
                        // Rounds end+16 up to a multiple of 64 and puts the footer 16 bytes before
                        // that boundary. Example: 56+16=72 rounds up to 128, so the footer is at
                        // 112.
                        iSignature2 = ((iFooterOffset + 16) / 64) + (((iFooterOffset + 16) % 64) == 0 ? 0 : 1);
                        iFooterValue = ((iSignature2 * 64) - 16);
                        blockBuffer.Position = iFooterValue;
                        iSignature = blockReader.ReadInt16();
                        // The footer's first Int16 must equal the computed data length, which ties
                        // the count to the footer position.
                        if (iSignature != iFooterOffset)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        blockBuffer.Position = iFooterValue + 8L;
                        // The block ID sits 8 bytes into the footer; a read past a short buffer
                        // throws and is handled by rejecting the candidate.
                        iID = blockReader.ReadInt64(); // ID

                        GenericItem oGenericItem = new GenericItem();
                        oGenericItem.FileOffset = (Int64)m_arrSIBlockMarkLst[i];
                        oGenericItem.Id = iID;
                        oGenericItem.itemType = BlockType.SIBlockType;
                        // size stores the data length checked above; together with FileOffset it
                        // decides whether a copy is a duplicate.
                        oGenericItem.size = iSignature;
                        GenericItem olbjGenericItem;
                        // Same duplicate scheme as readIndexLeafNode: an identical offset and size
                        // on the stored item or any child is dropped, and any other copy becomes a
                        // child.
                        if (m_genericItemsDictList.TryGetValue(iID, out olbjGenericItem))
                        {
                            bool isDuplicate = (olbjGenericItem.FileOffset == oGenericItem.FileOffset) && (olbjGenericItem.size == oGenericItem.size);
                            if (olbjGenericItem.ChildNodes != null)
                            {
                                foreach (GenericItem ochilds in olbjGenericItem.ChildNodes)
                                {
                                    if ((ochilds.FileOffset == oGenericItem.FileOffset) && (ochilds.size == oGenericItem.size))
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                            }

                            if (!isDuplicate)
                            {
                                if (olbjGenericItem.ChildNodes == null)
                                {
                                    olbjGenericItem.ChildNodes = new ArrayList();
                                }
                                olbjGenericItem.ChildNodes.Add(oGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(oGenericItem.Id, oGenericItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while checking this candidate removes it, and the scan
                        // moves on to the next lower index.
                        m_arrSIBlockMarkLst.RemoveAt(i);
                    }
                }
                iFinalCount = m_arrSIBlockMarkLst.Count;
                m_objLogFile.Info("validateSIBlock : SIBlock markers verified successfully; Initial Count = " + iInitalCount + " Final Count = " + iFinalCount + " Rejected Node = " + (iInitalCount - iFinalCount));
                // Returns true even when every candidate was rejected; only an outer failure
                // returns false.
                return true;

            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateSIBlock : Exception validating SIBlock marker object; Exception : " + ex.Message);
                return false;
            }
        }
    }
}
