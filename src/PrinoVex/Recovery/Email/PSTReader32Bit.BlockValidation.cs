/*
 * Screens lists of candidate marker offsets found in the source file, keeping only offsets whose
 * surrounding bytes form a plausible structure and recording what each survivor describes.
 * Index-node markers are checked either on a worker thread, which reads the FileStream passed in
 * its parameter, or inline on the shared m_fileStream and m_BinaryReader, and each accepted
 * 512-byte node is handed to readIndexLeafNode. The SI, SL, X and XX block validators copy up to
 * 8192 bytes from each marker into memory, check a count, a size field and a trailing length, then
 * add a GenericItem keyed by the trailing Id to m_genericItemsDictList. validateObjectMarker runs
 * the stages in a fixed order, skips the checks after the first failure, and raises ItemFound
 * progress values throughout. Each validator shown walks its list backwards, removes rejected
 * offsets in place, checks m_StopFlag between markers and logs initial, final and rejected counts.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using ArrayList = System.Collections.ArrayList;
using String = System.String;  

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// TO bind data to index node by parsing source file
        /// </summary>
        /// <param name="param"></param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void validateIndexNodeThread(Object param)
        {

            int itemCount = 0;
            int maxItemCount = 0;
            int allocationTableOffset = 0;
            int l = 0;
            int nodeCRC = 0;
            int padding = 0;
            int level = 0;
            int i = 0;
            // threadCur and ThreadCurOld measure progress through the list in tenths, so this
            // thread adds at most 10 in total to m_iThreadProgressBar.
            int threadCur = 0;

            int ThreadCurOld = 0;
            // The parameter must be a threadParam; a BinaryReader built here over its FileStream
            // does every read in this method, and m_BinaryReader is not used.
            threadParam oThreadParam = (threadParam)param;
            FileStream objFileStream = oThreadParam.fstream;
            BinaryReader objBinReader = new BinaryReader(objFileStream);
            
            try
            {
                // l keeps the starting count so the summary log can report how many markers were
                // rejected.
                l = m_arrIndexMarkLst.Count;
                // Walking from the end lets RemoveAt(i) drop a rejected marker without shifting
                // the indices still to be visited.
                for (i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    // Cancellation is checked once per marker, and doneEvent is still signalled so
                    // a waiter is released.
                    if (m_StopFlag)
                    {
                        oThreadParam.doneEvent.Set();
                        return;
                    }
                    try
                    {
                        // The candidate node spans from 0x1F0 (496) bytes before the marker to 16
                        // bytes after it, 512 bytes in all, so markers too close to either end of
                        // the file are dropped before any read. Example: a marker at 0x400 gives a
                        // node start of 0x210 and needs the file to reach at least 0x410.
                        if (((long)m_arrIndexMarkLst[i] - 0x1F0) < 0                                                                                            || (long)m_arrIndexMarkLst[i] + 16 > objFileStream.Length)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        // Fields are reset for each candidate before its header is read.
                        itemCount = 0;
                        maxItemCount = 0;
                        allocationTableOffset = 0;
                        level = -1;
                        padding = 0;
                        nodeCRC = 0;
                        // The eight bytes ending at the marker hold the header checked below: four
                        // single-byte fields followed by a four-byte value.
                        objFileStream.Position = (long)m_arrIndexMarkLst[i] - 8;
                        itemCount = objBinReader.ReadByte();
                        // The first byte is the entry count; only 1 to 20 passes, so a zero count
                        // rejects the candidate.
                        if (itemCount <= 0 || itemCount > 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        maxItemCount = objBinReader.ReadByte();
                        // The second byte must equal 0x14, the same 20 that caps itemCount above.
                        if (maxItemCount != 0x14)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        allocationTableOffset = objBinReader.ReadByte();
                        // The third byte must be exactly 0x18 for the candidate to be kept.
                        if (allocationTableOffset != 0x18)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        // Only level 0 passes, so each node handed to readIndexLeafNode below
                        // carries Level 0.
                        level = objBinReader.ReadByte();
                        if (level != 0x00)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The last four header bytes, ending at the marker itself, must be zero.
                        padding = objBinReader.ReadInt32();

                         if (padding != 0x00)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                             continue;
                        }                        
                        
                        // The four bytes at the marker are skipped; the value at marker + 4 is
                        // stored as the node CRC without being checked here.
                        objFileStream.Position = (long)m_arrIndexMarkLst[i] + 0x04;
                        nodeCRC = objBinReader.ReadInt32();
                        BTreeIndexNode indexNode = new BTreeIndexNode();

                        // Rewinding to marker - 0x1F0 gives the node's start, which becomes
                        // FileOffset.
                        objFileStream.Position = (long)m_arrIndexMarkLst[i] - 0x1F0;
                        indexNode.FileOffset = objFileStream.Position;
                        indexNode.Level = level;
                        indexNode.ItemCount = itemCount;
                        indexNode.NodeCRC = nodeCRC;
                        indexNode.Childs = new ArrayList();

                        // ReadBytes(512) copies the whole node, ending at marker + 16, which the
                        // bounds check placed inside the file; the read advances the stream, hence
                        // the rewind on the next line.
                        indexNode.Data = objBinReader.ReadBytes(512);
                        objFileStream.Position = (long)m_arrIndexMarkLst[i] - 0x1F0;
                        // readIndexLeafNode reads the node again from the rewound stream and is
                        // given m_uniqueIndexDictList; if it throws, the catch below drops this
                        // marker.
                        readIndexLeafNode(m_uniqueIndexDictList, indexNode, objBinReader, objFileStream);
                    }
                    catch (Exception)
                    {
                        // Any read or parse error rejects only this marker, and the loop carries
                        // on with the next lower index.
                        m_arrIndexMarkLst.RemoveAt(i);
                        continue;
                    }

                    // Progress in tenths, computed from the current count after removals. Example:
                    // with 100 markers left and i = 49, (51 * 10) / 100 = 5, so if ThreadCurOld
                    // was 3 the shared bar grows by 2.
                    threadCur = (((m_arrIndexMarkLst.Count - i) * 10) / m_arrIndexMarkLst.Count);
                    if (threadCur > ThreadCurOld)
                    {
                        // The lock serialises updates to m_iThreadProgressBar and the ItemFound
                        // call with any other thread locking the same object.
                        lock (this)
                        {
                            // The running total, not this thread's delta, is what ItemFound
                            // receives.
                            m_iThreadProgressBar = m_iThreadProgressBar + (threadCur - ThreadCurOld);

                            if (ItemFound != null)
                                ItemFound(m_iThreadProgressBar, 0);
                        }
                        // Remembering the last reported tenth means each step is added once.
                        ThreadCurOld = threadCur;

                    }

                }

                // allocationTableOffset is reused to hold the surviving count for the summary log.
                allocationTableOffset = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = "
                                                + l.ToString()
                                                + " Final Count = "
                                                + allocationTableOffset.ToString()
                                                + " Rejected Node = "
                                                + (l - allocationTableOffset).ToString());
            }
            catch (Exception err)
            {
                // An error outside the per-marker handler ends the scan; markers not yet visited
                // stay in the list unchecked.
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + err.Message);
                oThreadParam.doneEvent.Set();
                return;
            }
            // A completed scan signals doneEvent too, matching the stop and failure paths above.
            oThreadParam.doneEvent.Set();
        }


        /// <summary>
        /// TO bind data to index node by parsing source file
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateIndexNode()
        {

            // Runs the same header checks as validateIndexNodeThread, but on the caller's thread
            // with the shared m_fileStream and m_BinaryReader and without progress reporting; the
            // outcome is the return value.
            int itemCount = 0;
            int maxItemCount = 0;
            int allocationTableOffset = 0;
            int l = 0;
            int nodeCRC = 0;
            int padding = 0;
            int level = 0;
            int i = 0;
             
            try
            {
                l = m_arrIndexMarkLst.Count;
                for ( i = m_arrIndexMarkLst.Count - 1; i >= 0; i--)
                {
                    // A stop request returns false and leaves markers not yet visited in the list.
                    if (m_StopFlag)
                        return false;
                    try
                    {
                        // Same 512-byte window as the thread version: 496 bytes before the marker
                        // through 16 bytes after it must lie inside m_fileStream.
                        if (((long)m_arrIndexMarkLst[i] - 0x1F0) < 0
                            || (long)m_arrIndexMarkLst[i] + 16 > m_fileStream.Length)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        itemCount = 0;
                        maxItemCount = 0;
                        allocationTableOffset = 0;
                        level = -1;
                        padding = 0;
                        nodeCRC = 0;


                        // The header sits in the eight bytes ending at the marker: count, maximum,
                        // a byte that must be 0x18, level, then an Int32 that must be zero.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[i] - 8;
                        itemCount = m_BinaryReader.ReadByte();
                        // Counts outside 1 to 20 reject the candidate.
                        if (itemCount <= 0 || itemCount > 20)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        maxItemCount = m_BinaryReader.ReadByte();
                        // 0x14 is the same 20 that caps itemCount.
                        if (maxItemCount != 0x14)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        allocationTableOffset = m_BinaryReader.ReadByte();
                        if (allocationTableOffset != 0x18)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        // Only level 0 candidates continue to readIndexLeafNode.
                        level = m_BinaryReader.ReadByte();
                        if (level != 0x00)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }
                        padding = m_BinaryReader.ReadInt32();

                        if (padding != 0x00)
                        {
                            m_arrIndexMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The Int32 at marker + 4 is stored as the CRC without being compared.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[i] + 0x04;
                        nodeCRC = m_BinaryReader.ReadInt32();
                        BTreeIndexNode indexNode = new BTreeIndexNode();

                        m_fileStream.Position = (long)m_arrIndexMarkLst[i] - 0x1F0;
                        indexNode.FileOffset = m_fileStream.Position;
                        indexNode.Level = level;
                        indexNode.ItemCount = itemCount;
                        indexNode.NodeCRC = nodeCRC;
                        indexNode.Childs = new ArrayList();
                      
                        // Copying the 512 bytes moves the shared stream, so its position is reset
                        // to the node start before readIndexLeafNode reads it.
                        indexNode.Data = m_BinaryReader.ReadBytes(512);
                        m_fileStream.Position = (long)m_arrIndexMarkLst[i] - 0x1F0;
                        readIndexLeafNode(m_uniqueIndexDictList, indexNode, m_BinaryReader, m_fileStream);
                    }
                    catch (Exception )
                    {
                        // A failure on one candidate rejects only that marker.
                        m_arrIndexMarkLst.RemoveAt(i);
                        continue;
                    }
                    
                }
                
                // allocationTableOffset is reused as the final count for the log.
                allocationTableOffset = m_arrIndexMarkLst.Count;
                m_objLogFile.Info("validateIndexNode : Index nodes validated successfully; Initial Count = "
                                                + l.ToString()
                                                + " Final Count = "
                                                + allocationTableOffset.ToString()
                                                + " Rejected Node = "
                                                + (l - allocationTableOffset).ToString());
            }
            catch (Exception err)
            {
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + err.Message);
                // Returns false after logging; markers not yet visited remain in the list.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Begins the core parsing of the pst file by locating the marker fields
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateObjectMarker()
        {
            // Starts true and turns false at the first stage that fails; the && short-circuit then
            // skips each later validator.
            bool processResult = true;
            try
            {
                // The index-node and descriptor-node checks go through runValidatorThread with
                // their 32-bit delegates before any block validation.
                if (!runValidatorThread(validateIndexNodeThread32Bit))
                    processResult = false;
                // ItemFound is raised after each stage whether or not the stage ran, with a fixed
                // value rising from 21 to 35, so progress still reaches its end when an early
                // stage fails.
                if (ItemFound != null)
                    ItemFound(21, 00);

                if (processResult && !runValidatorThread(validateDescNodeThread32Bit))
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(22, 00);

                // The BC, 7C, X, XX, SL and SI validators follow in this order.
                if(processResult && !validateNormalBC())
                    processResult = false;
                if(ItemFound != null)
                    ItemFound(25, 00);

                if (processResult && !validateCompressibleBC())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(26, 00);

                if (processResult && !validateNormal7C())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(28, 00);

                if (processResult && !validateCompressible7C())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(29, 00);

                // The X, XX, SL and SI stages add to m_genericItemsDictList; a GenericItem whose
                // Id already exists is attached as a child rather than replacing the first one.
                if (processResult && !validateXBlock())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(31, 00);

                if (processResult && !validateXXBlock())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(32, 00);

                if (processResult && !validateSLBlock())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(33, 00);

                if (processResult && !validateSIBlock())
                    processResult = false;
                if (ItemFound != null)
                    ItemFound(34, 00);

                // A final 35 follows the SI stage's 34.
                if(ItemFound != null)
                    ItemFound(35, 00);

                if (processResult)
                    m_objLogFile.Info("validateObjectMarker: Maker Object validated successfully");
                else
                    m_objLogFile.Info("validateObjectMarker: Maker Object validated failed");
            }
            catch (Exception err)
            {
                m_objLogFile.Fatal("validateObjectMarker: Exception validating file objects; Exception : " + err.Message);
            }

            return processResult;
        }


        /// <summary>
        /// To process siblock
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateSIBlock()
        {
            // Each SI candidate is copied into memory and checked as: an Int16 count at offset 2,
            // an Int32 at offset 4 that must be zero, 16 bytes per entry after an 8-byte header,
            // and a trailer at the end of the next 64-byte span whose first Int16 repeats that
            // length and whose Int64 eight bytes in is the Id.
            int itemCount = 0;
            int newSLBlockLen = 0;
            int SLBlockLen = 0;
            int xBlockTotalSize = 0;
            int i = 0;
            // At most this many bytes are read per marker, and the count limits below follow from
            // it.
            int sectionbuffsize = 8192;
            long segmentOffset = 0;
            long allocSize = 0;
            long chkSize = 0;
            long extra = 0;
            long Id = 0;
            int finalCnt = 0;
            int initialCnt = 0;

            long newbytecount = 0;
            byte[] buffer = null;
            Stream ms = null;
            BinaryReader objMemReader ;
            
            GenericItem newItem;
            GenericItem Item = null;
            try
            {
                // initialCnt feeds the rejected count in the summary log.
                initialCnt = m_arrSIBlockMarkLst.Count;
                // Reverse order keeps RemoveAt(i) from disturbing indices still to be visited.
                for (i = m_arrSIBlockMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                        return false;
                    try
                    {
                        buffer = null; ms = null; objMemReader = null;
                        itemCount = 0;
                        newSLBlockLen = 0;
                        chkSize = 0;
                        SLBlockLen = 0;
                        xBlockTotalSize = 0;
                        extra = 0;
                        allocSize = 0;
                        segmentOffset = 0;
                        Id = 0;

                        // A negative offset cannot be sought, so it is dropped before any read.
                        if ((long)m_arrSIBlockMarkLst[i] < 0)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }   

                        m_fileStream.Position = (long)m_arrSIBlockMarkLst[i];

                        // Reads 8192 bytes, or only the rest of the file when the marker lies
                        // within 8192 bytes of the end. Example: a 10,000-byte file with a marker
                        // at 5,000 gives 5,000 bytes.
                        newbytecount = (long)m_arrSIBlockMarkLst[i] + sectionbuffsize < m_fileStream.Length ? sectionbuffsize : m_fileStream.Length - (long)m_arrSIBlockMarkLst[i];

                        // A read shorter than requested rejects the marker.
                        buffer = m_BinaryReader.ReadBytes((int)newbytecount);
                        if (buffer.Length != newbytecount)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms = new MemoryStream(buffer);
                        if (ms == null)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        objMemReader = new BinaryReader(ms);
                        if (objMemReader == null)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                                                
                        // Bytes 0 and 1 are skipped; the count is at offset 2 and the four-byte
                        // value at offset 4.
                        ms.Position = 2;

                        itemCount = objMemReader.ReadInt16();
                        xBlockTotalSize = objMemReader.ReadInt32();

                        // The count must be at least 2 and fit in the buffer after 8 header bytes
                        // and 16 trailer bytes at 16 bytes per entry; with a full 8192-byte buffer
                        // that limit is (8192 - 24) / 16 = 510, the same as the fixed cap.
                        if (
                            itemCount < 0x02
                            || itemCount > ( newbytecount - 0x08 - 0x10) / 0x10
                            || itemCount > 510
                            ||xBlockTotalSize != 0
                            )
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }                       
                     
                        
                        // Expected data length is 8 header bytes plus 16 per entry, so 2 entries
                        // give 40.
                        newSLBlockLen = 0x08 + (itemCount * 0x10);
                        if (newSLBlockLen < 0 || newSLBlockLen > newbytecount)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        segmentOffset = newSLBlockLen;
                        // Rounds the data length plus 16 up to whole 64-byte units and puts the
                        // trailer in the last 16 bytes of that span. Example: 40 + 16 = 56 needs
                        // one unit, trailer at 64 - 16 = 48; 7 entries give 120, 120 + 16 = 136
                        // needs three units, trailer at 176.
                        chkSize = (segmentOffset + 0x10) / 0x40 + ((segmentOffset + 0x10) % 0x40 == 0 ? 0 : 1);
                        allocSize = chkSize * 0x40 - 0x10;

                        // If the trailer lies beyond a short buffer, ReadInt16 throws and the
                        // catch below drops the marker.
                        ms.Position = allocSize;
                       
                        // The trailer's first Int16 must equal the computed length, tying the
                        // count to the stored size.
                        SLBlockLen = objMemReader.ReadInt16();
                        if (SLBlockLen != segmentOffset)
                        {
                            m_arrSIBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The Int64 eight bytes into the trailer becomes the item's Id and
                        // dictionary key.
                        ms.Position = allocSize + 8;

                        Id = objMemReader.ReadInt64();

                        newItem = new GenericItem();
                        newItem.FileOffset = (long)m_arrSIBlockMarkLst[i];
                        newItem.Id = Id;
                        newItem.itemType = BlockType.SIBlockType;
                        // size records the data length, not the 64-byte-aligned span.
                        newItem.size = SLBlockLen;
                        // A known Id keeps its first item; this candidate joins that item's
                        // ChildNodes unless the same offset and size already appear as the item
                        // itself or one of its children, so a repeated marker adds nothing.
                        if (m_genericItemsDictList.TryGetValue( Id, out Item))
                        {
                            bool Found = Item.FileOffset == newItem.FileOffset && Item.size == newItem.size;
                            if(Item.ChildNodes != null)
                            {
                                foreach (GenericItem aux in Item.ChildNodes)
                                {
                                    if (aux.FileOffset == newItem.FileOffset &&
                                        aux.size == newItem.size)
                                    {
                                        Found = true;
                                        break;
                                    }
                                }
                            }
                            if (!Found)
                            {
                                if (Item.ChildNodes == null)
                                    Item.ChildNodes = new ArrayList();

                                Item.ChildNodes.Add(newItem);
                            }
                        }
                        else
                        {
                            // An Id seen for the first time becomes a top-level entry.
                            m_genericItemsDictList.Add(newItem.Id, newItem);
                        }




                    }
                    catch (Exception err)
                    {
                        // Any exception, including a read past the buffer, drops only this marker.
                        m_arrSIBlockMarkLst.RemoveAt(i);
                    }
                    
                }
                // finalCnt is the number of markers that survived.
                finalCnt = m_arrSIBlockMarkLst.Count;
                m_objLogFile.Info("validateSIBlock : SIBlock markers verified successfully; Initial Count = "
                                                + initialCnt.ToString()
                                                + " Final Count = "
                                                + finalCnt.ToString()
                                                + " Rejected Node = "
                                                + (initialCnt - finalCnt));
            }
            catch (Exception err)
            {
                // Returns false after logging; markers not yet visited remain in the list.
                m_objLogFile.Fatal("validateSIBlock : Exception validating SIBlock marker object; Exception : " + err.Message);
                return false;
            }
            return true;
        
  
        }

        /// <summary>
        /// To process slblock
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateSLBlock()
        {
            // Follows validateSIBlock step for step, differing in the entry size (24 bytes), the
            // minimum count (1), the cap (340) and the BlockType recorded.
            int itemCount = 0;
            int newSLBlockLen = 0;
            int SLBlockLen = 0;
            int xBlockTotalSize = 0;
            int i = 0;
            int sectionbuffsize = 8192;
            long segmentOffset = 0;
            long allocSize = 0;
            long chkSize = 0;
            long extra = 0;
            long Id = 0;
            int finalCnt = 0;
            int initialCnt = 0;

            long newbytecount = 0;
            byte[] buffer = null;
            Stream ms = null;
            BinaryReader objMemReader ;
            
            GenericItem newItem;
            GenericItem Item = null;
            try
            {
                initialCnt = m_arrSLBlockMarkLst.Count;
                for (i = m_arrSLBlockMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                        return false;
                    try
                    {
                        buffer = null; ms = null; objMemReader = null;
                        itemCount = 0;
                        newSLBlockLen = 0;
                        chkSize = 0;
                        SLBlockLen = 0;
                        xBlockTotalSize = 0;
                        extra = 0;
                        allocSize = 0;
                        segmentOffset = 0;
                        Id = 0;

                        if ((long)m_arrSLBlockMarkLst[i] < 0)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }   

                        m_fileStream.Position = (long)m_arrSLBlockMarkLst[i];
                        // Reads 8192 bytes, or only the rest of the file near its end.
                        newbytecount = (long)m_arrSLBlockMarkLst[i] + sectionbuffsize < m_fileStream.Length ? sectionbuffsize : m_fileStream.Length - (long)m_arrSLBlockMarkLst[i];

                        if ((long)m_arrSLBlockMarkLst[i] + newbytecount > m_fileStream.Length)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }   


                        // A read shorter than requested rejects the marker.
                        buffer = m_BinaryReader.ReadBytes((int)newbytecount);
                        if (buffer.Length != newbytecount)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms = new MemoryStream(buffer);
                        if (ms == null)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        objMemReader = new BinaryReader(ms);
                        if (objMemReader == null)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        
                        // The count is at offset 2 and the four-byte value at offset 4.
                        ms.Position = 2;

                        itemCount = objMemReader.ReadInt16();
                        xBlockTotalSize = objMemReader.ReadInt32();

                        // With a full 8192-byte buffer, (8192 - 24) / 24 = 340, equal to the fixed
                        // cap; one entry is enough here, unlike the SI check, and the Int32 at
                        // offset 4 must be zero.
                        if (
                            itemCount < 0x01
                            || itemCount > (newbytecount - 0x08 - 0x10) / 0x18
                            || itemCount > 340
                            || xBlockTotalSize != 0
                            )
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }                    

                        // One entry gives 8 + 24 = 32 bytes; two give 56.
                        newSLBlockLen = 0x08 + (itemCount * 0x18);
                        if (newSLBlockLen < 0 || newSLBlockLen > newbytecount)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        segmentOffset = newSLBlockLen;
                        // Example: 56 + 16 = 72 rounds up to two 64-byte units, so the trailer
                        // sits at 128 - 16 = 112.
                        chkSize = (segmentOffset + 0x10) / 0x40 + ((segmentOffset + 0x10) % 0x40 == 0 ? 0 : 1);
                        allocSize = chkSize * 0x40 - 0x10;

                        ms.Position = allocSize;
                       
                        // The stored length must match the length derived from the count.
                        SLBlockLen = objMemReader.ReadInt16();
                        if (SLBlockLen != segmentOffset)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms.Position = allocSize + 8;

                        // The Int64 eight bytes into the trailer is the dictionary key.
                        Id = objMemReader.ReadInt64();

                        newItem = new GenericItem();
                        newItem.FileOffset = (long)m_arrSLBlockMarkLst[i];
                        newItem.Id = Id;
                        newItem.itemType = BlockType.SLBlockType;
                        newItem.size = SLBlockLen;
                        // Duplicate Ids collect alternates in ChildNodes, skipping an identical
                        // offset and size.
                        if (m_genericItemsDictList.TryGetValue( Id, out Item))
                        {
                            bool Found = Item.FileOffset == newItem.FileOffset && Item.size == newItem.size;
                            if(Item.ChildNodes != null)
                            {
                                foreach (GenericItem aux in Item.ChildNodes)
                                {
                                    if (aux.FileOffset == newItem.FileOffset &&
                                        aux.size == newItem.size)
                                    {
                                        Found = true;
                                        break;
                                    }
                                }
                            }
                            if (!Found)
                            {
                                if (Item.ChildNodes == null)
                                    Item.ChildNodes = new ArrayList();

                                Item.ChildNodes.Add(newItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(newItem.Id, newItem);
                        }




                    }
                    catch (Exception err)
                    {
                        // An exception rejects only this marker.
                        m_arrSLBlockMarkLst.RemoveAt(i);
                    }
                   
                }
                finalCnt = m_arrSLBlockMarkLst.Count;
                m_objLogFile.Info("validateSLBlock : SLBlock markers verified successfully; Initial Count = "
                                                + initialCnt.ToString()
                                                + " Final Count = "
                                                + finalCnt.ToString()
                                                + " Rejected Node = "
                                                + (initialCnt - finalCnt));
            }
            catch (Exception err)
            {
                // Returning false makes validateObjectMarker skip validateSIBlock.
                m_objLogFile.Fatal("validateSLBlock : Exception validating SLBlock marker object; Exception : " + err.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To process xxblock
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateXXBlock()
        {
            // Same buffer, trailer and dictionary steps as the SL and SI validators, but entries
            // are 8 bytes and the Int32 at offset 4 is a total size that must fall within a range
            // instead of being zero.
            int itemCount = 0;
            int xxItemSize = 0;
            int xBlockLen = 0;
            int xBlockTotalSize = 0;
            int i = 0;
            int sectionbuffsize = 8192;
            long segmentOffset = 0;
            long allocSize = 0;
            long chkSize = 0;
            long extra = 0;
            long Id = 0;
            int finalCnt = 0;
            int initialCnt = 0;

            long newbytecount = 0;
            byte[] buffer = null;
            Stream ms = null;
            BinaryReader objMemReader ;
            
            GenericItem newItem;
            GenericItem Item = null;
            try
            {
                initialCnt = m_arrXXBlockMarkLst.Count;
                for (i = m_arrXXBlockMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                        return false;
                    try
                    {
                        buffer = null; ms = null; objMemReader = null;
                        itemCount = 0;
                        xxItemSize = 0;
                        chkSize = 0;
                        xBlockLen = 0;
                        xBlockTotalSize = 0;
                        extra = 0;
                        allocSize = 0;
                        segmentOffset = 0;
                        Id = 0;

                        if ((long)m_arrXXBlockMarkLst[i] < 0)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }   

                        m_fileStream.Position = (long)m_arrXXBlockMarkLst[i];
                        // Reads 8192 bytes, or only the rest of the file near its end.
                        newbytecount = (long)m_arrXXBlockMarkLst[i] + sectionbuffsize < m_fileStream.Length ? sectionbuffsize : m_fileStream.Length - (long)m_arrXXBlockMarkLst[i];
                        buffer = m_BinaryReader.ReadBytes((int)newbytecount);
                        if(buffer.Length != newbytecount)
                        {
                           m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms = new MemoryStream(buffer);
                        if(ms == null)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        objMemReader = new BinaryReader(ms);
                        if (objMemReader == null)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        
                        ms.Position = 2;

                        itemCount = objMemReader.ReadInt16();
                        xBlockTotalSize = objMemReader.ReadInt32();

                        // For a full buffer the entry limit is (8192 - 24) / 8 + 1 = 1022, so the
                        // fixed cap of 514 decides; the Int32 total size must lie between 8347697
                        // and 834769600 inclusive.
                        if (
                            itemCount < 0x02
                            || itemCount > ((newbytecount - 0x08 - 0x10) / 0x8) + 1
                            || itemCount > 514
                            || xBlockTotalSize < 8347697
                            || xBlockTotalSize > 834769600
                            )
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                    
          
                        // 8 header bytes plus 8 per entry, so 514 entries give 4120.
                        xxItemSize = 0x08 + (itemCount * 8);
                        if (xxItemSize < 0 || xxItemSize > newbytecount)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        segmentOffset = xxItemSize;
                        // Example: 4120 + 16 = 4136 rounds up to 65 units of 64, so the trailer is
                        // at 4160 - 16 = 4144, inside a full buffer.
                        chkSize = (segmentOffset + 0x10) / 0x40 + ((segmentOffset + 0x10) % 0x40 == 0 ? 0 : 1);
                        allocSize = chkSize * 0x40 - 0x10;

                        ms.Position = allocSize;
                       
                        // The stored length must match the length derived from the count.
                        xBlockLen = objMemReader.ReadInt16();
                        if (xBlockLen != segmentOffset)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms.Position = allocSize + 8;

                        // The Int64 eight bytes into the trailer is the dictionary key.
                        Id = objMemReader.ReadInt64();

                        newItem = new GenericItem();
                        newItem.FileOffset = (long)m_arrXXBlockMarkLst[i];
                        newItem.Id = Id;
                        newItem.itemType = BlockType.XXBlockType;
                        newItem.size = xBlockLen;
                        // Duplicate Ids collect alternates in ChildNodes, skipping an identical
                        // offset and size.
                        if (m_genericItemsDictList.TryGetValue( Id, out Item))
                        {
                            bool Found = Item.FileOffset == newItem.FileOffset && Item.size == newItem.size;
                            if(Item.ChildNodes != null)
                            {
                                foreach (GenericItem aux in Item.ChildNodes)
                                {
                                    if (aux.FileOffset == newItem.FileOffset &&
                                        aux.size == newItem.size)
                                    {
                                        Found = true;
                                        break;
                                    }
                                }
                            }
                            if (!Found)
                            {
                                if (Item.ChildNodes == null)
                                    Item.ChildNodes = new ArrayList();

                                Item.ChildNodes.Add(newItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(newItem.Id, newItem);
                        }




                    }
                    catch (Exception err)
                    {
                        // An exception rejects only this marker.
                        m_arrXXBlockMarkLst.RemoveAt(i);
                    }
                    
                }
                finalCnt = m_arrXXBlockMarkLst.Count;
                m_objLogFile.Info("validateXXBlock : XXBlock markers verified successfully; Initial Count = "
                                                + initialCnt.ToString()
                                                + " Final Count = "
                                                + finalCnt.ToString()
                                                + " Rejected Node = "
                                                + (initialCnt - finalCnt));
            }
            catch (Exception err)
            {
                // Returning false makes validateObjectMarker skip the SL and SI stages.
                m_objLogFile.Fatal("validateXXBlock : Exception validating XXBlock marker object; Exception : " + err.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To process xblock
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        bool validateXBlock()
        {
            // Same flow as validateXXBlock, with a buffer bound that subtracts 0x0C and divides by
            // 4, a cap of 1021 entries and a total-size range just below the XX range.
            int itemCount = 0;
            int xxItemSize = 0;
            int xBlockLen = 0;
            int xBlockTotalSize = 0;
            int i = 0;
            int sectionbuffsize = 8192;
            long segmentOffset = 0;
            long allocSize = 0;
            long chkSize = 0;
            long extra = 0;
            long Id = 0;
            int finalCnt = 0;
            int initialCnt = 0;

            long newbytecount = 0;
            byte[] buffer = null;
            Stream ms = null;
            BinaryReader objMemReader;

            GenericItem newItem;
            GenericItem Item = null;
            try
            {
                initialCnt = m_arrXBlockMarkLst.Count;
                for (i = m_arrXBlockMarkLst.Count - 1; i >= 0; i--)
                {
                    if (m_StopFlag)
                        return false;
                    try
                    {
                        buffer = null; ms = null; objMemReader = null;
                        itemCount = 0;
                        xxItemSize = 0;
                        chkSize = 0;
                        xBlockLen = 0;
                        xBlockTotalSize = 0;
                        extra = 0;
                        allocSize = 0;
                        segmentOffset = 0;
                        Id = 0;

                        if ((long)m_arrXBlockMarkLst[i] < 0)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        m_fileStream.Position = (long)m_arrXBlockMarkLst[i];
                        newbytecount = (long)m_arrXBlockMarkLst[i] + sectionbuffsize < m_fileStream.Length ? sectionbuffsize : m_fileStream.Length - (long)m_arrXBlockMarkLst[i];

                        buffer = m_BinaryReader.ReadBytes((int)newbytecount);
                        if (buffer.Length != newbytecount)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms = new MemoryStream(buffer);
                        if (ms == null)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        objMemReader = new BinaryReader(ms);
                        if (objMemReader == null)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }


                        ms.Position = 2;

                        itemCount = objMemReader.ReadInt16();
                        xBlockTotalSize = objMemReader.ReadInt32();

                        // For a full buffer, (8192 - 20) / 4 + 1 = 2044, so the cap of 1021
                        // decides; the accepted total size 8181 to 8347696 ends one below the XX
                        // lower bound 8347697, so no total size passes both checks.
                        if (
                            itemCount < 0x02
                            || itemCount > ((newbytecount - 0x08 - 0x0C) / 0x4) + 1
                            || itemCount > 1021
                            || xBlockTotalSize < 8181
                            || xBlockTotalSize > 8347696
                            )
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        
                        // Entries still count 8 bytes each here: 1021 entries give 8 + 8168 = 8176
                        // bytes.
                        xxItemSize = 0x08 + (itemCount * 0x8);
                        if (xxItemSize < 0 || xxItemSize > newbytecount)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        segmentOffset = xxItemSize;
                        // Example: 3 entries give 32, and 32 + 16 = 48 fits one unit, so the
                        // trailer is at 48; the 1021-entry case gives 8176 + 16 = 8192, exactly
                        // 128 units, so the trailer is at 8176 and the Id read ends at byte 8192.
                        chkSize = (segmentOffset + 0x10) / 0x40 + ((segmentOffset + 0x10) % 0x40 == 0 ? 0 : 1);
                        allocSize = chkSize * 0x40 - 0x10;

                        ms.Position = allocSize;

                        // The stored length must match the length derived from the count.
                        xBlockLen = objMemReader.ReadInt16();
                        if (xBlockLen != segmentOffset)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        ms.Position = allocSize + 8;

                        // The Int64 eight bytes into the trailer is the dictionary key.
                        Id = objMemReader.ReadInt64();

                        newItem = new GenericItem();
                        newItem.FileOffset = (long)m_arrXBlockMarkLst[i];
                        newItem.Id = Id;
                        newItem.itemType = BlockType.XBlockType;
                        newItem.size = xBlockLen;
                        // Duplicate Ids collect alternates in ChildNodes, skipping an identical
                        // offset and size.
                        if (m_genericItemsDictList.TryGetValue(Id, out Item))
                        {
                            bool Found = Item.FileOffset == newItem.FileOffset && Item.size == newItem.size;
                            if (Item.ChildNodes != null)
                            {
                                foreach (GenericItem aux in Item.ChildNodes)
                                {
                                    if (aux.FileOffset == newItem.FileOffset &&
                                        aux.size == newItem.size)
                                    {
                                        Found = true;
                                        break;
                                    }
                                }
                            }
                            if (!Found)
                            {
                                if (Item.ChildNodes == null)
                                    Item.ChildNodes = new ArrayList();

                                Item.ChildNodes.Add(newItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(newItem.Id, newItem);
                        }




                    }
                    catch (Exception err)
                    {
                        // An exception rejects only this marker.
                        m_arrXBlockMarkLst.RemoveAt(i);
                    }

                }
                finalCnt = m_arrXBlockMarkLst.Count;
                m_objLogFile.Info("validateXBlock : XBlock markers verified successfully; Initial Count = "
                                                + initialCnt.ToString()
                                                + " Final Count = "
                                                + finalCnt.ToString()
                                                + " Rejected Node = "
                                                + (initialCnt - finalCnt));
            }
            catch (Exception err)
            {
                // Returning false makes validateObjectMarker skip the XX, SL and SI stages.
                m_objLogFile.Fatal("validateXBlock : Exception validating XBlock marker object; Exception : " + err.Message);
                return false;
            }
            return true;
        }

    	/// <summary>
    	/// Not implementeds
    	/// </summary>
    	/// <returns></returns>
    	[MethodImplAttribute(MethodImplOptions.NoInlining)]
    	private bool validateStrong7C()
    	{
    		return true;
    	}
    }
}
