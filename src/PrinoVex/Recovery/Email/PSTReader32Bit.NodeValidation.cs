/*
 * Recovers B-tree leaf entries from a PST file. It checks candidate marker offsets collected in
 * m_arrDescMarkLst and m_arrIndexMarkLst and drops every marker whose nearby header bytes do not
 * match the expected pattern. For each surviving marker it reads the 512-byte block around it and
 * passes it to a leaf parser, which merges the entries into the shared
 * PSTReaderManager.m_uniqueDescDictList or m_uniqueIndexDictList. Entries that share an Id are
 * kept once as a head entry, and differing variants are stored in that head's ChildNodes list.
 * After the descriptor pass, the merged dictionary is scanned to rebuild m_allFolderIDList and
 * m_allMessageList from the low five bits of each key, while the thread variants report progress
 * through m_iThreadProgressBar and ItemFound and set the caller's doneEvent on stop, failure and
 * completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Windows.Forms;
using System.Runtime.CompilerServices;


 namespace PrinoVex.Recovery.Email
 {
    public partial class PSTReader32Bit:PSTReaderManager
    {
        #region PST File Object Validation

        
        /// <summary>
        /// Parses up to p_DNode.ItemCount descriptor entries from the stream's current position,
        /// which callers set to the start of the 512-byte node. Each entry is four Int32 values, so
        /// 16 bytes. The cap of 31 keeps every read inside the entry area: 31 * 16 = 496 bytes,
        /// which from a node start at m - 500 ends exactly at m - 4, where the caller found the
        /// count byte. Returns false for a null argument, a count outside 0 to 31, or a read
        /// exception; otherwise it returns true, even if no entry passed the filter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readDescLeafNode32bit(System.Collections.Generic.Dictionary<long, BTreeDescLeafNode> p_DictionaryList, BtreeDescNode p_DNode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            // Holds the replacement values when an incoming entry must take over a dictionary
            // slot; it is reused across iterations and only read in an iteration that has just
            // filled it.
            BTreeDescLeafNode l_NewDescriptorNode = new BTreeDescLeafNode();
            // Rejects the whole node before any byte is read, so the stream position is left
            // untouched on this path.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 31)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }

            try
            {
                for (int l_j = 0; l_j < 31 && l_j < p_DNode.ItemCount; l_j++)
                {
                    BTreeDescLeafNode l_DescriptorNode = new BTreeDescLeafNode();
                    // Records where this 16-byte entry starts, before the four reads advance the
                    // stream.
                    l_DescriptorNode.FileOffset = p_fileStrm.Position;
                    l_DescriptorNode.Id = p_binReader.ReadInt32();
                    l_DescriptorNode.DescID = p_binReader.ReadInt32();
                    l_DescriptorNode.ListID = p_binReader.ReadInt32();
                    l_DescriptorNode.ParentID = p_binReader.ReadInt32();
                    l_DescriptorNode.Unknown2 = 0;
                    l_DescriptorNode.ChildNodes = null;

                    // Clears the lowest bit of DescID and ListID, so a stored 37 becomes 36 and 36
                    // stays 36; the duplicate comparisons below therefore ignore that bit.
                    l_DescriptorNode.DescID = (l_DescriptorNode.DescID) & 0xFFFFFFFE;
                    l_DescriptorNode.ListID = (l_DescriptorNode.ListID) & 0xFFFFFFFE;

                    // Only entries with Id of at least 33, DescID of at least 4, and non-negative
                    // ListID and ParentID are merged; the rest are skipped without logging. An
                    // all-zero slot, for instance, has Id 0 and is skipped.
                    if (l_DescriptorNode.Id >= 33 && l_DescriptorNode.DescID >= 4 && l_DescriptorNode.ListID >= 0 && l_DescriptorNode.ParentID >= 0)
                    {
                        BTreeDescLeafNode   l_FetchedDescriptorNode;
                        
                        // Dictionary keys are entry Ids: the first sighting of an Id becomes the
                        // head entry as is, and a repeated Id goes through the duplicate handling
                        // below.
                        if (p_DictionaryList.TryGetValue(l_DescriptorNode.Id, out l_FetchedDescriptorNode))
                        {
                            Boolean l_bFound = false;
                            Boolean l_bReplace = false;

                            // An exact match of DescID, ListID and ParentID against the head means
                            // this variant is already stored.
                            if (l_FetchedDescriptorNode.DescID == l_DescriptorNode.DescID && l_FetchedDescriptorNode.ListID == l_DescriptorNode.ListID && l_FetchedDescriptorNode.ParentID == l_DescriptorNode.ParentID)
                            {
                                l_bFound = true;
                            }
                            // A larger DescID marks the incoming entry to become the new head, and
                            // its values are copied aside because l_DescriptorNode is about to
                            // receive the old head's values. Example: a head with DescID 100 and
                            // an incoming 200 with different fields ends with the head at 200 and
                            // a child holding 100; an incoming 50 is only appended as a child.
                            if(l_FetchedDescriptorNode.DescID < l_DescriptorNode.DescID)
                            {
                                l_NewDescriptorNode = new BTreeDescLeafNode();
                                l_NewDescriptorNode.DescID =    l_DescriptorNode.DescID;
                                l_NewDescriptorNode.ListID =    l_DescriptorNode.ListID;
                                l_NewDescriptorNode.ParentID =  l_DescriptorNode.ParentID;
                                l_NewDescriptorNode.FileOffset = l_DescriptorNode.FileOffset;
                                l_NewDescriptorNode.Unknown2 = l_DescriptorNode.Unknown2;
                                
                                l_bReplace = true;
                            }
                            // When the head does not match, each stored variant is compared too,
                            // so the same variant read from two recovered copies of a block is
                            // stored once.
                            if (!l_bFound && l_FetchedDescriptorNode.ChildNodes != null)
                            {
                                foreach (BTreeDescLeafNode l_FetchedChildNode in l_FetchedDescriptorNode.ChildNodes)
                                {
                                    if (l_FetchedChildNode.DescID == l_DescriptorNode.DescID && l_FetchedChildNode.ListID == l_DescriptorNode.ListID && l_FetchedChildNode.ParentID == l_DescriptorNode.ParentID)
                                    {
                                        l_bFound = true;
                                        break;
                                    }
                                }
                            }

                            // For a new variant with l_bReplace set, the head and the incoming
                            // node swap DescID, ListID, ParentID, FileOffset and Unknown2. This
                            // leaves the head with the largest DescID seen so far, and the
                            // appended child holds the previous head values. Id and ChildNodes are
                            // not swapped, so existing children stay on the head.
                            if (!l_bFound)
                            {
                                if (l_bReplace && l_NewDescriptorNode != null)
                                {
                                    l_DescriptorNode.DescID = l_FetchedDescriptorNode.DescID;
                                    l_DescriptorNode.ListID = l_FetchedDescriptorNode.ListID;
                                    l_DescriptorNode.ParentID = l_FetchedDescriptorNode.ParentID;
                                    l_DescriptorNode.FileOffset = l_FetchedDescriptorNode.FileOffset;
                                    l_DescriptorNode.Unknown2 = l_FetchedDescriptorNode.Unknown2;

                                    l_FetchedDescriptorNode.DescID = l_NewDescriptorNode.DescID;
                                    l_FetchedDescriptorNode.ListID = l_NewDescriptorNode.ListID;
                                    l_FetchedDescriptorNode.ParentID = l_NewDescriptorNode.ParentID;
                                    l_FetchedDescriptorNode.FileOffset = l_NewDescriptorNode.FileOffset;
                                    l_FetchedDescriptorNode.Unknown2 = l_NewDescriptorNode.Unknown2;
                                }
                                // ChildNodes starts null and is created when the first variant
                                // arrives.
                                if(l_FetchedDescriptorNode.ChildNodes == null)
                                    l_FetchedDescriptorNode.ChildNodes = new ArrayList();

                                // The appended node is the incoming entry, or after a swap the old
                                // head's values under the same Id.
                                l_FetchedDescriptorNode.ChildNodes.Add(l_DescriptorNode);
                            }
                        }
                        else
                        {
                            p_DictionaryList.Add(l_DescriptorNode.Id, l_DescriptorNode);
                        }
                    }
                }
            }
            catch (Exception l_Excep)
            {
                // A read failure, such as reaching the end of the stream, abandons the rest of
                // this node; entries merged before the failure stay in the dictionary.
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + l_Excep.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Thread body for the 32-bit descriptor pass. For each marker offset m it requires a count
        /// byte at m - 4 from 0 to 31, a byte equal to 31 at m - 3, a byte equal to 16 at m - 2,
        /// and a level byte of 0 at m - 1. Markers that fail are removed from m_arrDescMarkLst; for
        /// markers that pass, the node starting at m - 500 goes to readDescLeafNode32bit.
        /// Afterwards the folder and message ID lists are rebuilt from the whole shared dictionary.
        /// param must be a threadParam.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void validateDescNodeThread32Bit(object param)
        {
            int l_nCount = 0;
            int l_iPstIndicator = 0;
            int l_iblockTypeBytes = 0;
            int l_nLevel = -1;
            int l_iCRC = 0;
            int l_nInitialCount = 0;
            int l_nFinalCount = 0;
            int l_iOldThreadPV = 0;
            int l_nProgress = 0;
            threadParam l_paramData = (threadParam)param;
			FileStream l_fstream = l_paramData.fstream;
			// Reads go through the FileStream carried by the thread parameter, not m_fileStream,
			// and this reader moves that stream's Position.
			BinaryReader l_binReader = new BinaryReader(l_fstream);

            try
            {
                // Kept for the closing log line, which reports how many markers were rejected.
                l_nInitialCount = m_arrDescMarkLst.Count;
                // Walking from the last index down lets RemoveAt(i) drop a marker without shifting
                // any marker not yet visited.
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    // Checked once per marker. On stop, doneEvent is still set so a waiting caller
                    // is released, but the folder and message lists are not rebuilt.
                    if (m_StopFlag)
                    {
                        l_paramData.doneEvent.Set();
                        return;
                    }

                    try
                    {
                        // The node read starts 500 bytes before the marker and ends 12 bytes after
                        // it. Example: a marker at 400 is dropped because 400 - 500 is negative.
                        if (((Convert.ToInt64(m_arrDescMarkLst[i]) - 500)) < 0 || (Convert.ToInt64(m_arrDescMarkLst[i]) + 12) > l_fstream.Length)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nCount = 0;
                        l_iPstIndicator = 0;
                        l_iblockTypeBytes = 0;
                        l_nLevel = -1;
                        l_iCRC = 0;


                        // The four header bytes sit just before the marker, from m - 4 through m -
                        // 1; the first mismatch removes the marker and moves to the next one.
                        l_fstream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) - 4;

                        l_nCount = (Int32)l_binReader.ReadByte();
                        // A count above 31 cannot fit in the 496-byte entry area before the
                        // header.
                        if (l_nCount > 31 || l_nCount < 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                         // The fixed values 31 and 16 equal the entry cap and the 16-byte entry
                         // size used in readDescLeafNode32bit.
                         l_iPstIndicator = (Int32)l_binReader.ReadByte();
                        if (l_iPstIndicator != 31)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                       l_iblockTypeBytes = (Int32)l_binReader.ReadByte();
                        if (l_iblockTypeBytes != 16)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nLevel = (Int32)l_binReader.ReadByte();
                        // Only level 0 is accepted, since the block is parsed as a flat run of
                        // entries.
                        if (l_nLevel != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The Int32 at m + 8 is kept in the node as NodeCRC.
                        l_fstream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) + 8;
                        l_iCRC = l_binReader.ReadInt32();

                        BtreeDescNode l_DNode = new BtreeDescNode();
                        // A 512-byte node from m - 500 spans up to m + 12, matching the bounds
                        // check above.
                        l_fstream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) - 500;
                        l_DNode.FileOffset  = l_fstream.Position;
                        l_DNode.Level       = l_nLevel;
                        l_DNode.ItemCount   = l_nCount;
                        l_DNode.NodeCRC     = l_iCRC;
                        l_DNode.Childs      = new ArrayList();
                        // Data holds a copy of the block, but the entries are parsed from the
                        // stream again after Position is rewound below.
                        l_DNode.Data        = l_binReader.ReadBytes(512);

                        // Rewound because ReadBytes(512) left the stream at m + 12, and
                        // readDescLeafNode32bit reads from the current position.
                        l_fstream.Position  = Convert.ToInt64(m_arrDescMarkLst[i]) - 500;

                        // The shared dictionary is updated while holding the instance lock. The
                        // parser's boolean result is not checked, so a marker that gets this far
                        // stays in the list even if none of its entries were accepted.
                        lock (this)
                        { 
                            readDescLeafNode32bit(PSTReaderManager.m_uniqueDescDictList, l_DNode, l_binReader, l_fstream);
                        }

                    }
                    catch (Exception e)
                    {
                        // An I/O or conversion failure for one marker removes only that marker,
                        // and the loop goes on with the next.
                        m_arrDescMarkLst.RemoveAt(i);
                        continue;
                    }
                    // Scales the markers handled so far to 0..8. With 1000 markers left in the
                    // list and i = 500, it gives (500 * 8) / 1000 = 4. This line is only reached
                    // when marker i was kept, so Count is at least i + 1 and the division never
                    // sees zero.
                    l_nProgress = ((m_arrDescMarkLst.Count - i) * 8) / m_arrDescMarkLst.Count;
                    // Only the increase since the last report is added to the shared
                    // m_iThreadProgressBar, so the loop contributes at most 8 steps in total.
                    if (l_nProgress > l_iOldThreadPV)
                    {
                        lock (this)
                        {
                            m_iThreadProgressBar += (l_nProgress - l_iOldThreadPV);
                            if (ItemFound != null)
                                ItemFound(m_iThreadProgressBar, 0);
                        }
                        l_iOldThreadPV = l_nProgress;
                    }
                }

                l_nFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + l_nInitialCount.ToString() +
                    " Final Count = " + l_nFinalCount.ToString() + " Rejected Node = " + (l_nInitialCount - l_nFinalCount).ToString());
                // Both lists are replaced rather than appended to, and are filled from every entry
                // currently in the shared descriptor dictionary.
                m_allFolderIDList = new ArrayList();
                m_allMessageList = new ArrayList();

                int l_iTempID = 0;
                // The three dictionaries act as sets keyed by node ID and keep the lists free of
                // repeats.
                Dictionary<long, long> Folders, Messages, Parents;
                Folders = new Dictionary<long, long>();
                Messages = new Dictionary<long, long>();
                Parents = new Dictionary<long, long>();
                foreach (KeyValuePair<long, BTreeDescLeafNode> m_DescItem in PSTReaderManager.m_uniqueDescDictList)
                {
                    // The low five bits of a key select its node type; a key of 290 (0x122), for
                    // example, gives 290 & 0x1F = 2. Keys of any other type fall to the default
                    // branch and are skipped.
                    l_iTempID = ((Int32)(m_DescItem.Key & 0x1F));
                    switch (l_iTempID)
                    {
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_FOLDER:
                            if (!Folders.ContainsKey(m_DescItem.Key))
                            {
                                m_allFolderIDList.Add(m_DescItem.Key);
                                Folders.Add(m_DescItem.Key, m_DescItem.Key);
                                // A parent ID from NID_ROOT_FOLDER up to, but not including,
                                // 2097188 is remembered as a folder candidate, unless it is
                                // already known as a folder at this point.
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID) && !Folders.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE:
                            if (!Messages.ContainsKey(m_DescItem.Key))
                            {
                                m_allMessageList.Add(m_DescItem.Key);
                                Messages.Add(m_DescItem.Key, m_DescItem.Key);
                                // Message parents are not compared with Folders here; the pass
                                // over Parents below does that filtering.
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        default:
                            continue;
                    }
                }

                // Parents never seen as folder entries are added to the folder list. A folder
                // referenced only as a parent, such as one whose own descriptor was not recovered,
                // therefore still gets an ID.
                foreach (KeyValuePair<long, long> m_DescItem in Parents)
                {
                    if (!Folders.ContainsKey(m_DescItem.Key))
                    {
                        Folders.Add(m_DescItem.Key, m_DescItem.Key);
                        m_allFolderIDList.Add(m_DescItem.Key);
                    }
                }

                lock (this)
                {
                    // Adds the remaining 2 progress steps, so the whole descriptor pass reports up
                    // to 10.
                    m_iThreadProgressBar = m_iThreadProgressBar + 2;
                    if (ItemFound != null)
                        ItemFound(m_iThreadProgressBar, 0);
                }

                Folders.Clear();
                Messages.Clear();
                Parents.Clear();
            }
		    catch (Exception e)
            {
                // An exception outside the per-marker handling, for example while building the
                // lists, is logged and doneEvent is still set; the lists may then be only partly
                // filled.
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + e.Message);
				l_paramData.doneEvent.Set();
                return;
            }
            l_paramData.doneEvent.Set(); 
		}
        /// <summary>
        /// Thread body for the descriptor pass on the other layout, following the same flow as
        /// validateDescNodeThread32Bit. For marker m, the header starts at m - 8 with a count byte
        /// from 0 to 15, a byte equal to 15, a byte equal to 32 and a level byte of 0. It is
        /// followed by an Int32 at m - 4 that must be zero. The 512-byte node starts at m - 496,
        /// and entries are parsed by readDescLeafNode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void validateDescNodeThread(object param)
        {
            int l_nCount = 0;
            int l_iPstIndicator = 0;
            int l_iblockTypeBytes = 0;
            int l_nLevel = -1;
            int l_iCRC = 0;
            int l_iUnknown = 0;
            int l_nFinalCount = 0, l_nInitialCount = 0;
            int l_iOldThreadPV = 0;
            int l_nProgress = 0;
            threadParam l_paramData = (threadParam)param;
            FileStream l_fstream = l_paramData.fstream;
            BinaryReader l_binReader = new BinaryReader(l_fstream);

            try
            {
                l_nInitialCount = m_arrDescMarkLst.Count;
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                    {
                        l_paramData.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // The 512-byte node read from m - 496 ends at m + 16, so both ends must
                        // lie inside the stream.
                        if(((Convert.ToInt64(m_arrDescMarkLst[i]) - 496)) < 0 || (Convert.ToInt64(m_arrDescMarkLst[i]) + 16) > l_fstream.Length)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue; 
                        }
                    
                        l_nCount   = 0;
                        l_iPstIndicator = 0;
                        l_iblockTypeBytes = 0;
                        l_nLevel   = -1;
                        l_iCRC     = 0;
                        l_iUnknown = 0;


                        // Header fields are read in order from m - 8: count, a fixed 15, a fixed
                        // 32 and level, then the four bytes at m - 4.
                        l_fstream.Position  = Convert.ToInt64(m_arrDescMarkLst[i]) - 8;

                        l_nCount            = (Int32)l_binReader.ReadByte();
                        if (l_nCount > 15 || l_nCount < 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iPstIndicator     = (Int32)l_binReader.ReadByte();
                        if (l_iPstIndicator != 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iblockTypeBytes   = (Int32)l_binReader.ReadByte();
                        if (l_iblockTypeBytes != 32)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }
                        
                        l_nLevel            = (Int32)l_binReader.ReadByte();
                        if (l_nLevel != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The Int32 right before the marker must be zero; any other value drops
                        // the marker.
                        l_iUnknown = l_binReader.ReadInt32();
                        if (l_iUnknown != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The Int32 at m + 4 is kept as NodeCRC.
                        l_fstream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) + 4;
                        l_iCRC = l_binReader.ReadInt32();

                        BtreeDescNode l_DNode = new BtreeDescNode();
                        l_fstream.Position  = Convert.ToInt64(m_arrDescMarkLst[i]) - 496;
                        l_DNode.FileOffset = l_fstream.Position;
                        l_DNode.Level       = l_nLevel;
                        l_DNode.ItemCount   = l_nCount;
                        l_DNode.NodeCRC     = l_iCRC;
                        l_DNode.Childs      = new ArrayList();
                        l_DNode.Data        = l_binReader.ReadBytes(512);

                        // Rewound to the node start because ReadBytes(512) left the stream at m +
                        // 16.
                        l_fstream.Position  = Convert.ToInt64(m_arrDescMarkLst[i]) - 496;
                        // Entries go into the shared descriptor dictionary. The result is not
                        // checked, so the marker stays in the list once it reaches this call.
                        readDescLeafNode(PSTReaderManager.m_uniqueDescDictList, l_DNode, l_binReader, l_fstream);
                    }
                    catch(Exception e)
                    {
                        m_arrDescMarkLst.RemoveAt(i);
                        continue; 
                    }
                    // Same 0..8 scaling as the 32-bit descriptor pass, and likewise reached only
                    // for kept markers, so Count is never zero here.
                    l_nProgress = ((m_arrDescMarkLst.Count - i) * 8) / m_arrDescMarkLst.Count;
                    if (l_nProgress > l_iOldThreadPV)
                    {
                        
                        lock (this)
                        {
                            m_iThreadProgressBar=m_iThreadProgressBar+(l_nProgress - l_iOldThreadPV);
                            if(ItemFound != null)ItemFound(m_iThreadProgressBar, 0);
                        }
                        l_iOldThreadPV = l_nProgress;
                    }
                }

                l_nFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + l_nInitialCount.ToString() +
                    " Final Count = " + l_nFinalCount.ToString() + " Rejected Node = " + (l_nInitialCount - l_nFinalCount).ToString());
                // The folder and message lists are rebuilt the same way as in
                // validateDescNodeThread32Bit.
                m_allFolderIDList = new ArrayList();
                m_allMessageList = new ArrayList();

                int l_iTempID = 0;
                Dictionary<long, long> Folders, Messages, Parents;
                Folders     = new Dictionary<long, long>();
                Messages    = new Dictionary<long, long>();
                Parents     = new Dictionary<long, long>();
                foreach (KeyValuePair<long, BTreeDescLeafNode> m_DescItem in PSTReaderManager.m_uniqueDescDictList)
                {
                    l_iTempID = ((Int32)(m_DescItem.Key & 0x1F));
                    switch (l_iTempID)
                    {
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_FOLDER:
                            if (!Folders.ContainsKey(m_DescItem.Key))
                            {
                                m_allFolderIDList.Add(m_DescItem.Key);
                                Folders.Add(m_DescItem.Key, m_DescItem.Key);
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID) && !Folders.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE:
                            if (!Messages.ContainsKey(m_DescItem.Key))
                            {
                                m_allMessageList.Add(m_DescItem.Key);
                                Messages.Add(m_DescItem.Key, m_DescItem.Key);
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        default:
                            continue;
                    }
                }

                foreach (KeyValuePair<long, long> m_DescItem in Parents)
                {
                    if (!Folders.ContainsKey(m_DescItem.Key))
                    {
                            Folders.Add(m_DescItem.Key, m_DescItem.Key);
                            m_allFolderIDList.Add(m_DescItem.Key);
                    }
                }

                Folders.Clear(); 
                Messages.Clear(); 
                Parents.Clear();


                lock (this)
                {
                    m_iThreadProgressBar = m_iThreadProgressBar + 2;
                    if (ItemFound != null)
                        ItemFound(m_iThreadProgressBar, 0);
                }

            }
            catch (Exception e)
            {
                // Logs the failure and sets doneEvent so the waiting caller is not left blocked.
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + e.Message);
                l_paramData.doneEvent.Set();
                return; 
            }
            l_paramData.doneEvent.Set(); 
        }

        /// <summary>
        /// Runs the same descriptor pass as validateDescNodeThread, synchronously, on m_fileStream
        /// and m_BinaryReader. It uses the same header checks at m - 8 and the same node start at m
        /// - 496, but reports no progress and sets no event. Returns false when m_StopFlag is seen,
        /// in which case the ID lists are left as they were, or when an exception escapes the
        /// per-marker handling. Otherwise it returns true after rebuilding m_allFolderIDList and
        /// m_allMessageList.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean validateDescNode()
        { 
            int l_nCount = 0;
            int l_iPstIndicator = 0;
            int l_iblockTypeBytes = 0;
            int l_nLevel = -1;
            int l_iCRC = 0;
            int l_iUnknown = 0;
            int l_nFinalCount = 0, l_nInitialCount = 0;
            try
            {
                l_nInitialCount = m_arrDescMarkLst.Count;
                for (int i = m_arrDescMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag == true)
                        return false;
                    try
                    {
                        // Same bounds as the thread version: m - 496 must not be negative and m +
                        // 16 must fit in m_fileStream.
                        if (((Convert.ToInt64(m_arrDescMarkLst[i]) - 496)) < 0 || (Convert.ToInt64(m_arrDescMarkLst[i]) + 16) > m_fileStream.Length)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nCount = 0;
                        l_iPstIndicator = 0;
                        l_iblockTypeBytes = 0;
                        l_nLevel = -1;
                        l_iCRC = 0;
                        l_iUnknown = 0;


                        // This moves the member stream, so after the method its Position is
                        // wherever the last read left it.
                        m_fileStream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) - 8;
                        
                        l_nCount = (Int32)m_BinaryReader.ReadByte();
                        if (l_nCount > 15 || l_nCount < 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iPstIndicator = (Int32)m_BinaryReader.ReadByte();
                        if (l_iPstIndicator != 15)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iblockTypeBytes = (Int32)m_BinaryReader.ReadByte();
                        if (l_iblockTypeBytes != 32)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nLevel = (Int32)m_BinaryReader.ReadByte();
                        if (l_nLevel != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iUnknown = m_BinaryReader.ReadInt32();
                        if (l_iUnknown != 0)
                        {
                            m_arrDescMarkLst.RemoveAt(i);
                            continue;
                        }

                        m_fileStream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) + 4;
                        l_iCRC = m_BinaryReader.ReadInt32();

                        BtreeDescNode l_DNode = new BtreeDescNode();
                        m_fileStream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) - 496;
                        l_DNode.FileOffset = m_fileStream.Position;
                        l_DNode.Level = l_nLevel;
                        l_DNode.ItemCount = l_nCount;
                        l_DNode.NodeCRC = l_iCRC;
                        l_DNode.Childs = new ArrayList();
                        l_DNode.Data = m_BinaryReader.ReadBytes(512);
                        // Rewound to the node start for readDescLeafNode, which reads entries from
                        // the current position.
                        m_fileStream.Position = Convert.ToInt64(m_arrDescMarkLst[i]) - 496;
                        readDescLeafNode(PSTReaderManager.m_uniqueDescDictList, l_DNode, m_BinaryReader, m_fileStream);
                    }
                    catch (Exception e)
                    {
                        // A failure on one marker drops only that marker.
                        m_arrDescMarkLst.RemoveAt(i);
                        continue;
                    }
                }

                l_nFinalCount = m_arrDescMarkLst.Count;
                m_objLogFile.Info("validateDescNode : Desc nodes validated successfully; Initial Count = " + l_nInitialCount.ToString() +
                    " Final Count = " + l_nFinalCount.ToString() + " Rejected Node = " + (l_nInitialCount - l_nFinalCount).ToString());
                m_allFolderIDList = new ArrayList();
                m_allMessageList = new ArrayList();

                int l_iTempID = 0;
                Dictionary<long, long> Folders, Messages, Parents;
                Folders     = new Dictionary<long, long>();
                Messages    = new Dictionary<long, long>();
                Parents     = new Dictionary<long, long>();
                foreach (KeyValuePair<long, BTreeDescLeafNode> m_DescItem in PSTReaderManager.m_uniqueDescDictList)
                {
                    // Classification by the low five bits of each key, with parent IDs collected
                    // as in the thread versions.
                    l_iTempID = ((Int32)(m_DescItem.Key & 0x1F));
                    switch (l_iTempID)
                    {
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_FOLDER:
                            if (!Folders.ContainsKey(m_DescItem.Key))
                            {
                                m_allFolderIDList.Add(m_DescItem.Key);
                                Folders.Add(m_DescItem.Key, m_DescItem.Key);
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID) && !Folders.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        case (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE:
                            if (!Messages.ContainsKey(m_DescItem.Key))
                            {
                                m_allMessageList.Add(m_DescItem.Key);
                                Messages.Add(m_DescItem.Key, m_DescItem.Key);
                                if (m_DescItem.Value.ParentID >= MAPI.NID.NID_ROOT_FOLDER && m_DescItem.Value.ParentID < 2097188 && !Parents.ContainsKey(m_DescItem.Value.ParentID))
                                    Parents.Add(m_DescItem.Value.ParentID, m_DescItem.Value.ParentID);
                            }
                            break;
                        default:
                            continue;
                    }
                }

                foreach (KeyValuePair<long, long> m_DescItem in Parents)
                {
                    if (!Folders.ContainsKey(m_DescItem.Key))
                    {
                        Folders.Add(m_DescItem.Key, m_DescItem.Key);
                        m_allFolderIDList.Add(m_DescItem.Key);
                    }
                }

                Folders.Clear(); Messages.Clear(); Parents.Clear();
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses up to p_INode.ItemCount index entries of 24 bytes each (Int64 Id, Int64 Offset,
        /// Int16 Size, Int16 Unknown, Int32 AllocTableOffset) from the stream's current position
        /// into p_DictionaryList. The cap of 20 limits the reads to 480 bytes. Returns false for a
        /// null argument, a count outside 0 to 20, or a read exception; otherwise it returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readIndexLeafNode(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 20)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }

            try
            {
                for (int l_j = 0; l_j < 20 && l_j < p_INode.ItemCount; l_j++)
                {
                    BTreeIndexLeafNode l_TempIndexNode  = new BTreeIndexLeafNode();
                    // Records where this entry starts, before the reads advance the stream.
                    l_TempIndexNode.FileOffset          = p_fileStrm.Position;
                    l_TempIndexNode.Id                  = p_binReader.ReadInt64();
                    l_TempIndexNode.Offset              = p_binReader.ReadInt64();
                    l_TempIndexNode.Size                = p_binReader.ReadInt16();
                    l_TempIndexNode.Unknown             = p_binReader.ReadInt16();
                    l_TempIndexNode.AllocTableOffset    = p_binReader.ReadInt32();
                    l_TempIndexNode.ChildNodes          = null;

                    // An entry is kept only if Offset lies in [36 * 512, m_fileSize), that is at
                    // least 18432 and below the file size, Id is at least 4, Size is from 4 to
                    // 8180, and AllocTableOffset is not negative. Example: an entry with Offset
                    // 10000 is skipped because it is below 18432.
                    if (l_TempIndexNode.Offset < m_fileSize && l_TempIndexNode.Id >= 4 && l_TempIndexNode.Offset >= (36 * 512) && l_TempIndexNode.Size >= 4 && l_TempIndexNode.Size <= 8180 
                        && l_TempIndexNode.AllocTableOffset >= 0)
                    {
                        BTreeIndexLeafNode l_FetchedIndexNode;
                        // For a repeated Id, the first entry stays as head. A variant with a
                        // different Offset or Size, if not already among the head's children, is
                        // appended to ChildNodes; unlike the descriptor merge, the head is never
                        // replaced.
                        if (p_DictionaryList.TryGetValue(l_TempIndexNode.Id, out l_FetchedIndexNode))
                        {
                            Boolean l_bFound = false;
                            if (l_FetchedIndexNode.Offset == l_TempIndexNode.Offset && l_FetchedIndexNode.Size == l_TempIndexNode.Size)
                            {
                                l_bFound = true;
                            }

                            if (!l_bFound && l_FetchedIndexNode.ChildNodes != null)
                            {
                                foreach (BTreeIndexLeafNode l_FetchedChildNode in l_FetchedIndexNode.ChildNodes)
                                {
                                    if (l_FetchedChildNode.Offset == l_TempIndexNode.Offset && l_FetchedChildNode.Size == l_TempIndexNode.Size)
                                    {
                                        l_bFound = true;
                                        break;
                                    }
                                }
                            }

                            if (!l_bFound)
                            {
                                if(l_FetchedIndexNode.ChildNodes == null)
                                    l_FetchedIndexNode.ChildNodes = new ArrayList();

                                l_FetchedIndexNode.ChildNodes.Add(l_TempIndexNode);
                            }

                        }
                        else
                        {
                            p_DictionaryList.Add(l_TempIndexNode.Id, l_TempIndexNode);
                        }
                    }
                }
            }
            catch (Exception l_Excep)
            {
                // Entries accepted before the failure stay in the dictionary.
                m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + l_Excep.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 32-bit counterpart of readIndexLeafNode with the same filter and merge rules. Each entry
        /// is 12 bytes: Int32 Id and Offset widened to Int64, then Int16 Size and an Int16 read
        /// into AllocTableOffset; no Unknown field is read. 41 * 12 = 492 bytes, so from a node
        /// start at m - 500 the entries end at m - 8, where validateIndexNodeThread32Bit expects a
        /// zero Int32.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readIndexLeafNode32Bit(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 41)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }

            try
            {
                for (int l_j = 0; l_j < 41 && l_j < p_INode.ItemCount; l_j++)
                {
                    BTreeIndexLeafNode l_TempIndexNode = new BTreeIndexLeafNode();
                    l_TempIndexNode.FileOffset = p_fileStrm.Position;
                    // Widening an Int32 keeps its sign, so a stored value with the top bit set
                    // becomes negative; such an Id fails the Id >= 4 test, and such an Offset
                    // fails the minimum-offset test.
                    l_TempIndexNode.Id = (Int64)p_binReader.ReadInt32();
                    l_TempIndexNode.Offset = (Int64)p_binReader.ReadInt32();
                    l_TempIndexNode.Size = p_binReader.ReadInt16();
                    l_TempIndexNode.AllocTableOffset = p_binReader.ReadInt16();
                    l_TempIndexNode.ChildNodes = null;

                    if (l_TempIndexNode.Offset < m_fileSize && l_TempIndexNode.Id >= 4 && l_TempIndexNode.Offset >= (36 * 512) && l_TempIndexNode.Size >= 4 && l_TempIndexNode.Size <= 8180
                        && l_TempIndexNode.AllocTableOffset >= 0)
                    {
                        BTreeIndexLeafNode l_FetchedIndexNode;
                        if (p_DictionaryList.TryGetValue(l_TempIndexNode.Id, out l_FetchedIndexNode))
                        {
                            Boolean l_bFound = false;
                            if (l_FetchedIndexNode.Offset == l_TempIndexNode.Offset && l_FetchedIndexNode.Size == l_TempIndexNode.Size)
                            {
                                l_bFound = true;
                            }

                            if (!l_bFound && l_FetchedIndexNode.ChildNodes != null)
                            {
                                foreach (BTreeIndexLeafNode l_FetchedChildNode in l_FetchedIndexNode.ChildNodes)
                                {
                                    if (l_FetchedChildNode.Offset == l_TempIndexNode.Offset && l_FetchedChildNode.Size == l_TempIndexNode.Size)
                                    {
                                        l_bFound = true;
                                        break;
                                    }
                                }
                            }

                            if (!l_bFound)
                            {
                                if (l_FetchedIndexNode.ChildNodes == null)
                                    l_FetchedIndexNode.ChildNodes = new ArrayList();

                                l_FetchedIndexNode.ChildNodes.Add(l_TempIndexNode);
                            }

                        }
                        else
                        {
                            p_DictionaryList.Add(l_TempIndexNode.Id, l_TempIndexNode);
                        }
                    }
                }
            }
            catch (Exception l_Excep)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + l_Excep.Message);
                return false;
            }
            return true;
        }

        
        
        /// <summary>
        /// Thread body for the 32-bit index pass over m_arrIndexMarkLst. For marker m it requires a
        /// zero Int32 at m - 8, a count byte from 1 to 41 at m - 4, a byte of 41 at m - 3, a byte
        /// of 12 at m - 2 and a level byte of 0 at m - 1. It then parses the node starting at m -
        /// 500 with readIndexLeafNode32Bit while holding the instance lock. No ID lists are built
        /// here; progress is scaled to 10 steps, and doneEvent is set on stop, failure and
        /// completion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void validateIndexNodeThread32Bit(object param)
        {
            int l_nCount = 0;
            int l_iPstIndicator = 0;
            int l_iblockTypeBytes = 0;
            int l_nLevel = -1;
            int l_iUnknown = 0;
            int l_nInitialCount = 0;
            int l_nFinalCount = 0;
            int l_iOldThreadPV = 0;

            int l_nProgress = 0;
            threadParam l_paramData = 
                (threadParam)param;
			FileStream l_fstream = l_paramData.fstream;
			BinaryReader l_binReader = new BinaryReader(l_fstream);

            try
            {
                l_nInitialCount = m_arrIndexMarkLst.Count;

                for (int i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                    {
                        l_paramData.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // Same bounds as the 32-bit descriptor pass: the 512-byte node from m -
                        // 500 ends at m + 12.
                        if(((Convert.ToInt64(m_arrIndexMarkLst[i]) - 500)) < 0 || (Convert.ToInt64(m_arrIndexMarkLst[i]) + 12) > l_fstream.Length)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue; 
                        }
                        l_nCount   = 0;
                        l_iPstIndicator = 0;
                        l_iblockTypeBytes = 0;
                        l_nLevel   = -1;
                        l_iUnknown = 0;

                        l_fstream.Position = Convert.ToInt64(m_arrIndexMarkLst[i]) - 8;
                        l_iUnknown = l_binReader.ReadInt32();
                        if (l_iUnknown != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nCount = (Int32)l_binReader.ReadByte();
                        // Unlike the descriptor passes, a count of zero also rejects the marker.
                        if (l_nCount <= 0 || l_nCount > 41)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iPstIndicator = (Int32)l_binReader.ReadByte();
                        // The fixed values 41 and 12 equal the entry cap and the 12-byte entry
                        // size used in readIndexLeafNode32Bit.
                        if (l_iPstIndicator != 41)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_iblockTypeBytes = (Int32)l_binReader.ReadByte();
                        if (l_iblockTypeBytes != 12)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        l_nLevel = (Int32)l_binReader.ReadByte();
                        if (l_nLevel != 0)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        BTreeIndexNode l_INode = new BTreeIndexNode();
                        l_fstream.Position = Convert.ToInt64(m_arrIndexMarkLst[i]) - 500;
                        l_INode.FileOffset  = l_fstream.Position;
                        l_INode.Level       = l_nLevel;
                        l_INode.ItemCount   = l_nCount;
                        l_INode.Childs      = new ArrayList();
                        // Data holds a copy of the node; the entries are parsed from the stream
                        // after the rewind below.
                        l_INode.Data        = l_binReader.ReadBytes(512);

                        l_fstream.Position = Convert.ToInt64(m_arrIndexMarkLst[i]) - 500;

                        // The parser's result is not checked, so a marker that reaches this point
                        // stays in the list.
                        lock (this)
                        { 
                            readIndexLeafNode32Bit(PSTReaderManager.m_uniqueIndexDictList, l_INode, l_binReader, l_fstream);
                        }

                    }
                    catch (Exception e)
                    {
                        m_arrIndexMarkLst.RemoveAt(i);
                        continue;
                    }
                    // Scales the markers handled so far to 0..10: with 200 markers left and i =
                    // 50, it gives (150 * 10) / 200 = 7. This is reached only for kept markers, so
                    // Count is never zero.
                    l_nProgress = ((m_arrIndexMarkLst.Count - i) * 10) / m_arrIndexMarkLst.Count;
                    if (l_nProgress > l_iOldThreadPV)
                    {

                        lock (this)
                        {
                            m_iThreadProgressBar = m_iThreadProgressBar + (l_nProgress - l_iOldThreadPV);
                            if (ItemFound != null)
                                ItemFound(m_iThreadProgressBar, 0);
                        }
                        l_iOldThreadPV = l_nProgress;
                    }
                    
                }

                // The rejected count in the log covers markers removed both by the header checks
                // and by per-marker exceptions.
                l_nFinalCount = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = " + l_nInitialCount.ToString() +
                    " Final Count = " + l_nFinalCount.ToString() + " Rejected Node = " + (l_nInitialCount - l_nFinalCount).ToString());
            }
            catch (Exception e)
            {
                // Logs the failure and sets doneEvent so the waiting caller can continue.
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + e.Message);
                l_paramData.doneEvent.Set();
                return;
            }
            l_paramData.doneEvent.Set(); 
        }

        #endregion PST File Object Validation
    }
}
