/*
 * Scans a 32-bit PST image for two-byte markers, checks candidate blocks found at 7C markers, and
 * exports recovered table data to CSV or, through a temporary PST store, to vCard.
 * findObjectsMarker, and findObjectsMarkerThread for one slice of the file, add absolute file
 * offsets of 0x8080 and 0x8181 words to the shared ArrayList fields. validateCompressible7C and
 * validateNormal7C walk m_arr7CTabCompMarkLst and m_arr7CTabNormalMarkLst backwards and remove
 * each offset whose header, item table or trailer fails a check. Each offset that passes becomes a
 * GenericItem in m_genericItemsDictList, keyed by node id. The scanners and validators read
 * through m_fileStream and m_BinaryReader or a passed stream, stop on m_StopFlag, and report
 * through ItemFound; the exporters report through ExportProgress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using log4net;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager    
    {
        #region MarkerValidation
        /// <summary>
        /// Validate Compressible 7C marker & 7C block
        /// </summary>
        /// <returns>True if exection of method is successful, false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateCompressible7C()
        {
            // Working values of the header walk, reset for each marker: HID_Offset is the first
            // Int16 of the block, No_offset the item count read at HID_Offset plus two,
            // Index_Offset the terminator position, XA_Offset the trailer position, XA_No_offset
            // the size read from the trailer and NodeId the key in m_genericItemsDictList.
            int HID_Offset = 0;
            int NID_Offset = 0;
            int Oth_Offset = 0;
            int No_offset = 0;
            int Index_Offset = 0;
            long XA_Offset = 0;
            int XA_No_offset = 0;
            long Buffer_offset = 0;
            long s_BufferLen = 0;
            long f_BufferLen = 0;
            long NodeId = 0;
            int iMarkerCount = 0;
            int iRemoveCount = 0;
            bool isDuplicate = false;

            // buffer, s_Stream and s_BinaryReader receive the block bytes produced by
            // compressibleDecryption, and the header checks run on them.
            byte[] buffer = null;
            Stream s_Stream = null;
            BinaryReader s_BinaryReader = null;

            //memory data stream for reading block data
            byte[] blockBuffer = null;
            // blockBuffer and its stream and reader hold raw file bytes up to the end of the
            // 64-byte aligned trailer, and only the trailer values are taken from them.
            Stream blockStream = null;
            BinaryReader blockReader = null;

            try
            {
                // The starting count is kept so the closing log line can give the number of
                // rejected markers as the difference from the final count.
                iMarkerCount = m_arr7CTabCompMarkLst.Count;
                // The loop runs from the last index down so that RemoveAt only shifts entries that
                // were already visited, and no marker is skipped.
                for (int count = m_arr7CTabCompMarkLst.Count - 1; count >= 0; count--)
                {
                    // A stop request returns false at once, so the list is left partly pruned and
                    // no summary is logged.
                    if (m_StopFlag)
                    {
                        return false;
                    }

                    // Any exception inside this block, such as a ReadInt16 past the end of a
                    // memory stream, removes only the current marker, and the loop goes on with
                    // the next one.
                    try
                    {
                        #region Validate offsets from 7C block header
                        // The block is taken to start two bytes before the stored marker offset,
                        // so a marker at offset 0 or 1 would place that start before the file and
                        // is dropped.
                        if ((((long)m_arr7CTabCompMarkLst[count]) - 2) < 0)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Reset memory stream variables
                        buffer = null;
                        s_Stream = null;
                        s_BinaryReader = null;
                        blockBuffer = null;
                        blockStream = null;
                        blockReader = null;

                        // Positions the shared file stream at the block start, because
                        // compressibleDecryption reads from the current position of that stream.
                        m_fileStream.Position = (((long)m_arr7CTabCompMarkLst[count]) - 2);

                        // Reads 8180 bytes unless fewer remain after the marker. For example, with
                        // file length 20000 and marker 15000, 23180 is not below 20000, so
                        // f_BufferLen becomes 5000. The length is measured from the marker, not
                        // from the block start two bytes earlier.
                        f_BufferLen = ((long)m_arr7CTabCompMarkLst[count] + 8180) < m_fileStream.Length ? 8180 : (m_fileStream.Length - (long)m_arr7CTabCompMarkLst[count]);
                        //Get compressible 7C marker node data into memory stream
                        if (!compressibleDecryption((int)f_BufferLen, out buffer, out s_Stream, out s_BinaryReader))
                        {
                            // A false return from compressibleDecryption rejects the marker
                            // without any of the header checks below.
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Reset Variables
                        HID_Offset = 0;
                        // Every derived value is cleared so that nothing from the previous marker
                        // can leak into this one.
                        NID_Offset = 0;
                        Oth_Offset = 0;
                        No_offset = 0;
                        Index_Offset = 0;
                        Buffer_offset = 0;
                        NodeId = 0;
                        XA_No_offset = 0;
                        XA_Offset = 0;
                        Buffer_offset = 0;
                        s_BufferLen = 0;
                        bool bRejected = false;

                        //Start Reading from 7c marker
                        s_Stream.Position = 0;
                        // The first Int16 of the decoded block is HID_Offset. It must lie in
                        // 0..f_BufferLen-8, which is 0..8172 for a full 8180-byte read, or the
                        // marker is dropped.
                        HID_Offset = s_BinaryReader.ReadInt16();

                        //Offset validation failed
                        if (HID_Offset < 0 || HID_Offset > (f_BufferLen - 2 - 6))
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Get no. of items
                        s_Stream.Position = HID_Offset;
                        // The Int16 at HID_Offset is the item count. It must be at least 1 and no
                        // more than the number of Int16 slots left after HID_Offset, so a count of
                        // 0 is rejected here but accepted in validateNormal7C.
                        No_offset = s_BinaryReader.ReadInt16();

                        if (No_offset < 1 || No_offset > ((f_BufferLen - HID_Offset) / 2))
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        // With the two added, Index_Offset lands just past the count word and
                        // count+1 entries. For HID_Offset 100 and count 3, No_offset is 5,
                        // NID_Offset is 10, the entries sit at 102 to 108, and the terminator sits
                        // at Index_Offset 110.
                        No_offset += 2;

                        // NID offset
                        NID_Offset = No_offset * 2;

                        // Derive index offset
                        Index_Offset = HID_Offset + NID_Offset;
                        // Check index offset
                        if (Index_Offset < 0 || Index_Offset > f_BufferLen)
                        {
                            // An Index_Offset equal to f_BufferLen passes this test, but the
                            // two-byte read that follows then throws and the per-marker catch
                            // drops the marker.
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Move to index offset
                        s_Stream.Position = Index_Offset;
                        // Read Terminator
                        Oth_Offset = s_BinaryReader.ReadInt16();

                        // |NID_Offset| = |No_offset| * 2 =>
                        // |Index_Offset| - |HID_Offset| = |No_offset| * 2 =>
                        // As |Index_Offset| = |HID_Offset| + |No_offset| * 2

                        // Alternate way to check the data terminator
                        if (Oth_Offset != (HID_Offset - 1) && Oth_Offset != (HID_Offset))
                        {
                            // The terminator must equal HID_Offset or HID_Offset-1; with
                            // HID_Offset 100, only the values 99 and 100 are accepted.
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Data offset is at the end of the buffer
                        //Actual Data Length	=	Index_Offset + 2;
                        s_BufferLen = Index_Offset + 2;

                        // Derive xAttr offset
                        XA_Offset = (s_BufferLen + 16) / 64 + ((s_BufferLen + 16) % 64 == 0 ? 0 : 1);
                        // Derive xAttr address
                        XA_Offset = (XA_Offset * 64) - 16;

                        // Read complate 7C block and its xAttr
                        m_fileStream.Position = (long)m_arr7CTabCompMarkLst[count] - 2;

                        // s_BufferLen = Index_Offset+2 is the data length. That length plus 16
                        // trailer bytes is rounded up to a multiple of 64, and the trailer starts
                        // 16 bytes before that end: 112 gives 128 and XA_Offset 112; 120 gives
                        // 136, rounded to 192, and XA_Offset 176. The file stream is repositioned
                        // because compressibleDecryption moved it, and the whole aligned block is
                        // read from the raw file.
                        blockBuffer = m_BinaryReader.ReadBytes(((int)XA_Offset) + 16);

                        //Unable to read complete block data
                        if (blockBuffer.Length != (XA_Offset + 16))
                        {
                            // A short read, near the end of the file, means the trailer is not
                            // fully present, so the marker is dropped.
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Initialize memory streams
                        blockStream = new MemoryStream(blockBuffer);
                        //Check if memory stream has been created sucessfully
                        if (blockStream == null)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }
                        //Initialize binary reader
                        blockReader = new BinaryReader(blockStream);
                        //Check if binary reader object has been created successfully
                        if (blockReader == null)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Positon at xAttr 
                        blockStream.Position = XA_Offset;

                        // Real XA offset
                        XA_No_offset = blockReader.ReadInt16();

                        // Move to NodeId
                        blockStream.Position = XA_Offset + 8;

                        // NodeId
                        NodeId = blockReader.ReadInt64();
                        #endregion Validate offsets from 7C block header

                        // Check Consistency
                        s_Stream.Position = HID_Offset + 2;
                        // The trailer Int16 at XA_Offset was kept as the size and the Int64 at
                        // XA_Offset+8 as the node id. Unlike validateNormal7C, this method does
                        // not compare that size with s_BufferLen.
                        bRejected = false;
                        // Reads No_offset Int16 values starting at HID_Offset+2, ending on the
                        // terminator at Index_Offset; each must lie within 0..HID_Offset. For
                        // HID_Offset 100 and count 3, this reads 102, 104, 106, 108 and 110.
                        for (int index = 0; index < No_offset; index++)
                        {
                            NID_Offset = s_BinaryReader.ReadInt16();
                            if (NID_Offset < 0 || NID_Offset > HID_Offset)
                            {
                                bRejected = true;
                                break;
                            }
                        }

                        if (bRejected == true)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(count);
                            continue;
                        }

                        // FileOffset records the block start two bytes before the marker, and size
                        // records the length found in the trailer.
                        GenericItem item = new GenericItem();
                        item.FileOffset = ((long)m_arr7CTabCompMarkLst[count]) - 2;
                        item.Id = NodeId;
                        item.itemType = BlockType._7CCompType;
                        item.size = (int)XA_No_offset;

                        GenericItem lookupItem = null;
                        // The first block seen for a node id becomes the dictionary entry. A later
                        // block with the same id is attached under it unless the entry or one of
                        // its children already has the same offset and size.
                        if (m_genericItemsDictList.TryGetValue(NodeId, out lookupItem))
                        {
                            // A block counts as a duplicate when the entry or one of its children
                            // has the same file offset and size.
                            isDuplicate = lookupItem.FileOffset == item.FileOffset && lookupItem.size == item.size;
                            if (lookupItem.ChildNodes != null)
                            {
                                foreach (GenericItem localItem in lookupItem.ChildNodes)
                                {
                                    if (localItem.FileOffset == item.FileOffset
                                        && localItem.size == item.size)
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                            }
                            // A block with a new offset or size is added as another candidate for
                            // the node, and the ChildNodes list is created on first use.
                            if (!isDuplicate)
                            {
                                if (lookupItem.ChildNodes == null)
                                {
                                    lookupItem.ChildNodes = new ArrayList();
                                }
                                lookupItem.ChildNodes.Add(item);
                            }
                        }
                        else
                        {
                            // TryGetValue has just shown the key is absent, so Add cannot fail on
                            // a duplicate id here.
                            m_genericItemsDictList.Add(item.Id, item);
                        }
                    }
                    catch (Exception e1)
                    {

                        // An unexpected error while reading this marker rejects it in the same way
                        // as a failed check.
                        m_arr7CTabCompMarkLst.RemoveAt(count);
                    }
                }

                // Markers still in the list are the ones that passed; the difference from
                // iMarkerCount is logged as the rejected count.
                iRemoveCount = m_arr7CTabCompMarkLst.Count;
                m_objLogFile.Info("validateCompressible7C : Compressible 7C markers verified successfully"
                    + "; Initial Count = " + iMarkerCount + " Final Count = " + iRemoveCount + " Rejected Node = " + (iMarkerCount - iRemoveCount));
            }
            catch (Exception e)
            {
                // A failure outside the per-marker handling makes the whole validation return
                // false.
                m_objLogFile.Fatal("validateCompressible7C : Exception validating compressible 7C marker object; Exception : " + e.Message);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Validate Normal Type 7C marker & 7C block
        /// </summary>
        /// <returns>True if exection of method is successful, false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool validateNormal7C()
        {
            // Applies the same header walk as validateCompressible7C, but to raw file bytes read
            // in one piece, with a 0..count range for the item count and an extra check that the
            // trailer size matches the data length.
            int HID_Offset = 0;
            int NID_Offset = 0;
            int Oth_Offset = 0;
            int No_offset = 0;
            int Index_Offset = 0;
            long XA_Offset = 0;
            int XA_No_offset = 0;
            long Buffer_offset = 0;
            long s_BufferLen = 0;
            long f_BufferLen = 0;
            long NodeId = 0;
            int iMarkerCount = 0;
            int iRemoveCount = 0;
            bool isDuplicate = false;
            bool bRejected = false;

            byte[] blockBuffer = null;
            Stream blockStream = null;
            BinaryReader blockReader = null;
            try
            {
                // The starting count is kept for the summary log line.
                iMarkerCount = m_arr7CTabNormalMarkLst.Count;
                //Set the file position at x7C marker by reducing two bytes (sizeof 7C - 2) from m_lst7CTabMarkLst stored markers start position
                for (int count = m_arr7CTabNormalMarkLst.Count - 1; count >= 0; count--)
                {
                    // A stop request returns false and leaves the list partly pruned.
                    if (m_StopFlag == true)
                    {
                        return false;
                    }

                    try
                    {
                        #region Validate offsets from 7C block header
                        // Buffers and derived values are cleared so that no state carries over
                        // between markers.
                        blockBuffer = null;
                        blockStream = null;
                        blockReader = null;
                        HID_Offset = 0;
                        NID_Offset = 0;
                        Oth_Offset = 0;
                        No_offset = 0;
                        Index_Offset = 0;
                        Buffer_offset = 0;
                        NodeId = 0;
                        XA_Offset = 0;
                        XA_Offset = 0;
                        Buffer_offset = 0;
                        s_BufferLen = 0;
                        XA_No_offset = 0;

                        // The block start is two bytes before the stored offset, so offsets 0 and
                        // 1 cannot be valid.
                        if ((((long)m_arr7CTabNormalMarkLst[count]) - 2) < 0)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Moves the shared file stream to the block start for the raw read below.
                        m_fileStream.Position = (((long)m_arr7CTabNormalMarkLst[count]) - 2);

                        // Reads 8192 bytes, or fewer near the end of the file. For example, with
                        // file length 10000 and marker 5000, 13192 is not below 10000, so 5000
                        // bytes are read.
                        f_BufferLen = ((long)m_arr7CTabNormalMarkLst[count] + 8192) < m_fileStream.Length ? 8192 : (m_fileStream.Length - (long)m_arr7CTabNormalMarkLst[count]);
                        //Read block data to memory
                        blockBuffer = m_BinaryReader.ReadBytes((int)f_BufferLen);
                        //Validate if memory stream data is valid
                        if (blockBuffer.Length != f_BufferLen)
                        {
                            // A read that returns fewer bytes than asked rejects the marker.
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }
                        //Initialize memory streams
                        blockStream = new MemoryStream(blockBuffer);
                        //Check if memory stream has been created sucessfully
                        if (blockStream == null)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }
                        //Initialize binary reader
                        blockReader = new BinaryReader(blockStream);
                        //Check if binary reader object has been created successfully
                        if (blockReader == null)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }
                        //Start Reading from start
                        blockStream.Position = 0;

                        //Derive HID Offset
                        HID_Offset = blockReader.ReadInt16();

                        //Offset validation failed
                        if (HID_Offset < 0 || HID_Offset > f_BufferLen - 2 - 6)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // HID_Offset has passed the 0..f_BufferLen-8 check, which is 0..8184 for a
                        // full 8192-byte read; the item count is read at that position.
                        blockStream.Position = HID_Offset;

                        //Get no. of items
                        //(Read Int16 => 2 Bytes)
                        No_offset = blockReader.ReadInt16();

                        // A count of 0 is allowed here. It gives No_offset 2 and puts the
                        // terminator at HID_Offset+4, after a single entry.
                        if (No_offset < 0 || No_offset > ((f_BufferLen - HID_Offset) / 2))
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Adding two makes Index_Offset point just past count+1 entries that
                        // follow the count word, as traced in validateCompressible7C.
                        No_offset += 2;

                        // NID offset
                        NID_Offset = No_offset * 2;

                        // Derive index offset
                        Index_Offset = HID_Offset + NID_Offset;
                        // Check index offset
                        if (Index_Offset < 0 || Index_Offset > f_BufferLen)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Move to index offset
                        blockStream.Position = Index_Offset;
                        // Read Terminator
                        Oth_Offset = blockReader.ReadInt16();

                        // |NID_Offset| = |No_offset| * 2 =>
                        // |Index_Offset| - |HID_Offset| = |No_offset| * 2 =>
                        // As |Index_Offset| = |HID_Offset| + |No_offset| * 2

                        // Alternate way to check the data terminator
                        if (Oth_Offset != (HID_Offset - 1) && Oth_Offset != (HID_Offset))
                        {
                            // The terminator must be HID_Offset or HID_Offset-1, or the marker is
                            // dropped.
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        //Data offset is at the end of the buffer
                        //Actual Data Length	=	Index_Offset + 2;
                        s_BufferLen = Index_Offset + 2;

                        // Derive xAttr offset
                        XA_Offset = (s_BufferLen + 16) / 64 + ((s_BufferLen + 16) % 64 == 0 ? 0 : 1);
                        // Derive xAttr address
                        XA_Offset = (XA_Offset * 64) - 16;

                        // Move to block size
                        blockStream.Position = XA_Offset;
                        // Real XA offset
                        XA_No_offset = blockReader.ReadInt16();

                        // Block size must match the data length
                        if (XA_No_offset != s_BufferLen)
                        {
                            // The trailer position comes from the same 64-byte rounding as in
                            // validateCompressible7C, and the size stored there must equal
                            // s_BufferLen: Index_Offset 110 requires 112. Reads past blockBuffer
                            // throw, and the per-marker catch drops the marker.
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Move to NodeId
                        blockStream.Position = XA_Offset + 8;

                        // NodeId
                        NodeId = blockReader.ReadInt64();
                        #endregion Validate offsets from 7C block header

                        // Check Consistency
                        blockStream.Position = HID_Offset + 2;
                        bRejected = false;
                        // Every entry from HID_Offset+2 up to and including the terminator must
                        // lie within 0..HID_Offset.
                        for (int index = 0; index < No_offset; index++)
                        {
                            NID_Offset = blockReader.ReadInt16();
                            if (NID_Offset < 0 || NID_Offset > HID_Offset)
                            {
                                bRejected = true;
                                break;
                            }
                        }

                        if (bRejected == true)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(count);
                            continue;
                        }

                        // Recorded as _7CNorType, with FileOffset at the block start and size
                        // equal to the checked data length.
                        GenericItem item = new GenericItem();
                        item.FileOffset = ((long)m_arr7CTabNormalMarkLst[count]) - 2;
                        item.Id = NodeId;
                        item.itemType = BlockType._7CNorType;
                        item.size = (int)XA_No_offset;

                        GenericItem lookupItem = null;
                        if (m_genericItemsDictList.TryGetValue(NodeId, out lookupItem))
                        {
                            // A block is a duplicate if the entry or any of its children has the
                            // same file offset and size; other blocks with the same node id become
                            // children.
                            isDuplicate = lookupItem.FileOffset == item.FileOffset && lookupItem.size == item.size;
                            if (lookupItem.ChildNodes != null)
                            {
                                foreach (GenericItem localItem in lookupItem.ChildNodes)
                                {
                                    if (localItem.FileOffset == item.FileOffset
                                        && localItem.size == item.size)
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                            }
                            if (!isDuplicate)
                            {
                                if (lookupItem.ChildNodes == null)
                                {
                                    lookupItem.ChildNodes = new ArrayList();
                                }
                                lookupItem.ChildNodes.Add(item);
                            }
                        }
                        else
                        {
                            // The first valid block for a node id becomes the entry that later
                            // duplicates are checked against.
                            m_genericItemsDictList.Add(item.Id, item);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any read error removes only this marker, and the scan continues
                        // downward.
                        m_arr7CTabNormalMarkLst.RemoveAt(count);
                        continue;
                    }
                }

                // The final count minus the initial count gives the number of rejected markers for
                // the log.
                iRemoveCount = m_arr7CTabNormalMarkLst.Count;
                m_objLogFile.Info("validateNormal7C : Normal 7C markers verified successfully"
                    + "; Initial Count = " + iMarkerCount + " Final Count = " + iRemoveCount + " Rejected Node = " + (iMarkerCount - iRemoveCount));
                return true;
            }
            catch (Exception e)
            {
                // Only a failure outside the per-marker handling returns false.
                m_objLogFile.Fatal("validateNormal7C : Exception validating Normal 7C marker object; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Scan 32-Bit PST file for potential HN & BTH markers
        /// </summary>
        /// <returns>True if exection of method is successful, false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool findObjectsMarker()
        {
            Dictionary<long, long> descNodeList = new Dictionary<long, long>();
            Dictionary<long, long> indNodeList = new Dictionary<long, long>();
            Dictionary<long, long> amapNodeList = new Dictionary<long, long>();
            Dictionary<long, long> pmapNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTabNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTabComesNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTabHighNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTab7CNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTab7CComesNodeList = new Dictionary<long, long>();
            Dictionary<long, long> BCTab7CHighNodeList = new Dictionary<long, long>();
            Dictionary<long, long> XBlockList = new Dictionary<long, long>();
            Dictionary<long, long> XXBlockList = new Dictionary<long, long>();
            Dictionary<long, long> SLBlockList = new Dictionary<long, long>();
            Dictionary<long, long> SIBlockList = new Dictionary<long, long>();

            ushort ContentMarker = 0;
            int iPercentage = 0;
            int iProgCounter = 0;
            byte[] buffer = null;
            Stream s_Stream = null;
            BinaryReader s_BinaryReader = null;

            // Each marker list is replaced with an empty ArrayList before the scan, so repeated
            // calls do not add to old results; this scan fills only m_arrIndexMarkLst and
            // m_arrDescMarkLst.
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

            try
            {
                // The scan always starts at the beginning of the file.
                m_fileStream.Position = 0;
                int iCount = 0;
                long lOffset=0;
                // Reads 102400-byte chunks. ReadBytes returns an empty array at the end of the
                // stream, which ends the loop even though the position test alone would still
                // pass.
                while (m_fileStream.Position <= m_fileSize && (buffer = m_BinaryReader.ReadBytes(102400)).Length > 0)
                {
                    if (m_StopFlag == true)
                    {
                        // A stop request returns false, and offsets found so far remain in the
                        // lists.
                        return false;
                    }

                    try
                    {
                        // A fresh memory stream over each chunk lets every byte position be read
                        // as a word without moving the file stream.
                        s_Stream = new MemoryStream(buffer);
                        s_BinaryReader = new BinaryReader(s_Stream);

                        //Looping in the buffer
                        for (iCount = 0; iCount < buffer.Length - 1; iCount++)
                        {
                            // Every byte position is tested, so markers at odd offsets are found
                            // too. The loop stops one byte before the end of the chunk because a
                            // word needs two bytes.
                            s_Stream.Position = iCount;

                            //Get the hex value and convert it to ushort, results in same value
                            ContentMarker = s_BinaryReader.ReadUInt16();

                            // Both marker values have two equal bytes, so the little-endian read
                            // matches them whatever the byte order.
                            switch (ContentMarker)
                            {
                                //Descriptor Marker
                                case 0x8080:
                                    {
                                        // The chunk start is the stream position minus the bytes
                                        // just read; the marker is stored at its own position.
                                        lOffset = m_fileStream.Position - buffer.Length + iCount;
                                        // Example: a chunk read from 1000 leaves the stream at
                                        // 103400, so a match at iCount 5 is stored as 103400 -
                                        // 102400 + 5 = 1005.
                                        m_arrIndexMarkLst.Add(lOffset);
                                        break;
                                    }
                                //Index Marker
                                case 0x8181:
                                    {
                                        // Same offset arithmetic as the other marker, added to the
                                        // other list.
                                        lOffset = m_fileStream.Position - buffer.Length + iCount;
                                        m_arrDescMarkLst.Add(lOffset);
                                        break;
                                    }
                            }
                        }

                        // The scan fills the first half of the progress scale: position 5,000,000
                        // of 20,000,000 gives 12.
                        iPercentage = (int)((m_fileStream.Position * 50) / m_fileSize);

                        // Progress is raised only when the whole-number percentage grows, so a
                        // small file does not repeat the same value.
                        if (ItemFound != null && iPercentage>iProgCounter)
                        {
                            ItemFound(iPercentage, 0);

                            iProgCounter = iPercentage;
                        }

                        // Steps back one byte before the next chunk so a marker spanning the
                        // chunk boundary is still seen, and no marker is read twice. The step-back
                        // is skipped at the end of the file, which stops the scan from re-reading
                        // the tail forever.
                        if ((m_fileSize - m_fileStream.Position) > 0)
                        {
                            m_fileStream.Position = (m_fileStream.Position - 1);
                        }
                    }
                    catch (Exception e1)
                    {
                        // Either branch ends the scan: continue goes back to the while test, which
                        // fails once Position is past m_fileSize.
                        m_objLogFile.Fatal("findObjectsMarker: Exception at file offset : " + m_fileStream.Position.ToString() + "file size : "
                            + m_fileSize.ToString() + "; Exception 1: " + e1.Message);
                        if (m_fileSize < m_fileStream.Position)
                        {
                            continue;
                        }
                        break;
                    }
                }

                // Reached after a normal end of the scan, and also after an error that broke out
                // of the loop.
                m_objLogFile.Info("findObjectsMarker: File scanned successfully");
            }
            catch (Exception e)
            {
                // An exception here is logged, but the method still returns true with whatever
                // offsets were collected.
                m_objLogFile.Fatal("findObjectsMarker: Exception scanning file; Exception 2: " + e.Message);
            }
            descNodeList.Clear();
            indNodeList.Clear();
            amapNodeList.Clear();
            pmapNodeList.Clear();
            BCTabNodeList.Clear();
            BCTabComesNodeList.Clear();
            BCTabHighNodeList.Clear();
            BCTab7CNodeList.Clear();
            BCTab7CComesNodeList.Clear();
            BCTab7CHighNodeList.Clear();
            XBlockList.Clear();
            XXBlockList.Clear();
            SLBlockList.Clear();
            SIBlockList.Clear();
            // Returns true unless a stop request ended the scan earlier.
            return true;
        }

        /// <summary>
        /// Worker for a parallel scan. param must be a threadParam giving a FileStream, the slice
        /// startPos..endPos and doneEvent. Offsets go into the same two lists as findObjectsMarker
        /// under lock(this), and doneEvent is set on stop, at a normal end and after an outer
        /// failure, so a waiting caller can continue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void findObjectsMarkerThread(object param)
        {
            ushort ContentMarker = 0;
            int iDiff = 0;
            int iCounter = 0;

            byte[] buffer = null;
            Stream ldataStream = null;
            BinaryReader ldata_reader = null;

            threadParam parameter = (threadParam)param;

            FileStream lfileStream = parameter.fstream;
            // All reads go through the stream supplied in the parameter, not through m_fileStream.
            BinaryReader lfileStreamBinaryReader = new BinaryReader(lfileStream); ;
            try
            {
                lfileStream.Position = parameter.startPos;
                int iCount = 0;
                long lOffset=0;
                // Reads 262144-byte chunks until the position passes endPos or the stream returns
                // no bytes.
                while (lfileStream.Position <= parameter.endPos && (buffer = lfileStreamBinaryReader.ReadBytes(262144)).Length > 0)
                {
                    if (m_StopFlag == true)
                    {
                        // The done event is set before returning on stop, so the thread waiting on
                        // it is not left blocked.
                        parameter.doneEvent.Set();
                        return;
                    }

                    try
                    {
                        ldataStream = new MemoryStream(buffer);
                        ldata_reader = new BinaryReader(ldataStream);

                        //Looping in the buffer
                        for (iCount = 0; iCount < buffer.Length - 1 && (lfileStream.Position - buffer.Length + iCount) < (parameter.endPos - 2); iCount++)
                        {
                            // The inner loop also stops once the absolute offset reaches endPos-2.
                            // For a slice 0..1000, the last position tested is 997.
                            ldataStream.Position = iCount;

                            //Get the hex value and convert it to ushort, results in same value
                            ContentMarker = ldata_reader.ReadUInt16();

                            switch (ContentMarker)
                            {
                                //Descriptor Marker
                                case 0x8080:
                                    {
                                        // The lock serialises Add calls on the shared lists, since
                                        // other workers append to them at the same time.
                                        lock (this)
                                        {
                                            lOffset = lfileStream.Position - buffer.Length + iCount;
                                            m_arrIndexMarkLst.Add(lOffset);
                                        }
                                        break;
                                    }
                                //Index Marker
                                case 0x8181:
                                    {
                                        lock (this)
                                        {
                                            lOffset = lfileStream.Position - buffer.Length + iCount;
                                            m_arrDescMarkLst.Add(lOffset);
                                        }
                                        break;
                                    }
                            }
                        }

                        // Each worker owns an integer share of 50 points: 50/m_iNoOfThreads, which
                        // is 12 for four threads. Halfway through a slice of 1,000,000 bytes, that
                        // gives 500,000 * 12 / 1,000,000 = 6.
                        iDiff = (int)(((lfileStream.Position - (parameter.startPos)) * (50 / m_iNoOfThreads)) / ((parameter.endPos) - (parameter.startPos)));

                        if (iDiff > iCounter)
                        {
                            lock (this)
                            {
                                // Only the increase since this worker's last report is added to
                                // the shared bar, so the totals of all workers add up without
                                // double counting.
                                m_iThreadProgressBar = m_iThreadProgressBar + (iDiff - iCounter);
                                if (ItemFound != null)
                                {
                                    ItemFound(m_iThreadProgressBar, 0);
                                }
                            }

                            iCounter = iDiff;
                        }

                        // Steps back one byte for a marker that spans a chunk boundary, but only
                        // while more than two bytes remain before endPos. With endPos 1000,
                        // position 998 steps back and position 999 does not.
                        if ((parameter.endPos - (lfileStream.Position - 1)) > 2)
                        {
                            lfileStream.Position = (lfileStream.Position - 1);
                        }
                    }
                    catch (Exception e1)
                    {
                        // After an error inside the slice, the loop steps back one byte and reads
                        // the next chunk; otherwise it ends the scan.
                        m_objLogFile.Fatal("findObjectsMarker: Exception at file offset : " + lfileStream.Position.ToString() + "file size : "
                            + m_fileSize.ToString() + "; Exception 1: " + e1.Message);
                        if (lfileStream.Position < parameter.endPos)
                        {
                            // After an error, goes on with the next chunk while still inside the
                            // slice, stepping back one byte as above.
                            lfileStream.Position = lfileStream.Position - 1;
                            continue;
                        }
                        break;
                    }
                }

                // Signals completion after a normal end of the slice.
                parameter.doneEvent.Set();

                // Logs the slice bounds, so each worker's range can be told apart in the log.
                m_objLogFile.Info("findObjectsMarker: File scanned successfully from " + parameter.startPos + " to " + parameter.endPos);
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("findObjectsMarker: Exception scanning file; Exception 2: " + e.Message);
                // The event is also set after an outer failure, so a waiter is released whether or
                // not the scan succeeded.
                parameter.doneEvent.Set();
            }
        }
        #endregion MarkerValidation

        #region Utilities
        /// <summary>
        /// Rewrites a CSV field value in place: CR LF pairs and lone LFs become ';', lone CRs
        /// become a space, double and single quotes become a backtick, and commas become ';'. Order
        /// matters: where Environment.NewLine is CR LF, replacing pairs first turns "a CR LF b"
        /// into "a;b", whereas replacing LF first would leave "a ;b".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void removeInvalidCharacters(ref string f_strTempValue)
        {
            // Any exception, including a null input, is swallowed and leaves the value as it was.
            try
            {
                if (f_strTempValue.Contains(Environment.NewLine))
                {
                    f_strTempValue = f_strTempValue.Replace(Environment.NewLine, ";");
                }
                if (f_strTempValue.Contains("\n"))
                {
                    f_strTempValue = f_strTempValue.Replace("\n", ";");
                }
                if (f_strTempValue.Contains("\r"))
                {
                    f_strTempValue = f_strTempValue.Replace("\r", " ");
                }
                if (f_strTempValue.Contains("\""))
                {
                    f_strTempValue = f_strTempValue.Replace("\"", "`");
                }
                if (f_strTempValue.Contains("'"))
                {
                    f_strTempValue = f_strTempValue.Replace("'", "`");
                }
                if (f_strTempValue.Contains(","))
                {
                    f_strTempValue = f_strTempValue.Replace(",", ";");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes p_dataTableObj to p_strDestPath as comma-separated text: a header line of column
        /// names, then one line per row, leaving out columns named in p_arrStrIgnoreColNames.
        /// Values are not quoted, so removeInvalidCharacters replaces the commas and line breaks
        /// that would otherwise split fields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool exportDataTableToCSV(DataTable p_dataTableObj, string p_strDestPath, string[] p_arrStrIgnoreColNames)
        {
            int iCount = 0;
            int iProCounter = 0;
            int iColCount = 0;
            int iColIndex = -1;
            bool[] bIgnoreColumns = null;
            string strTempValue = String.Empty;
            StreamWriter csvWriter = null;

            // A null table or an empty path returns false before any file is created.
            if (p_dataTableObj == null || p_strDestPath == String.Empty)
            {
                return false;
            }

            try
            {
                // StreamWriter with only a path overwrites an existing file at the destination.
                csvWriter = new StreamWriter(p_strDestPath);
                if (csvWriter == null)
                {
                    return false;
                }

                iColCount = p_dataTableObj.Columns.Count;

                #region Create Objects & Mark Ignored Columns
                // A table with no columns leaves an empty file and still counts as success.
                if (iColCount <= 0)
                {
                    csvWriter.Close();
                    return true;
                }
                //Create array of bool values for validating ignored columns
                bIgnoreColumns = new bool[iColCount];

                //Mark columns that should be ignored
                if (p_arrStrIgnoreColNames != null)
                {
                    // Names that match no column have IndexOf return -1 and are skipped.
                    foreach (string strColName in p_arrStrIgnoreColNames)
                    {
                        iColIndex = -1;
                        if ((iColIndex = (p_dataTableObj.Columns.IndexOf(strColName))) != -1)
                        {
                            bIgnoreColumns[iColIndex] = true;
                        }
                    }
                }
                #endregion Create Objects & Mark Ignored Columns

                #region Write colName to file
                int iCol = 0;
                for (iCol = 0; iCol < iColCount; iCol++)
                {
                    if (bIgnoreColumns[iCol] == false)
                    {
                        // Writing the DataColumn object writes its string form as the header cell.
                        csvWriter.Write(p_dataTableObj.Columns[iCol]);
                        if (iCol < iColCount - 1)
                        {
                            csvWriter.Write(",");
                        }
                    }
                }
                #endregion Write colName to file
                // Ends the header line before any row is written.
                csvWriter.Write(csvWriter.NewLine);

                foreach (DataRow row in p_dataTableObj.Rows)
                {
                    try
                    {
                        #region Handle Column Iteration
                        for (iCol = 0; iCol < iColCount; iCol++)
                        {
                            if (bIgnoreColumns[iCol] == false)
                            {
                                strTempValue = "";
                                // A DBNull value writes nothing, but the separator below is still
                                // written so later fields keep their column position.
                                if (Convert.IsDBNull(row[iCol]) == false)
                                {
                                    strTempValue = row[iCol].ToString();

                                    //Remove invalid charactors from row value
                                    removeInvalidCharacters(ref strTempValue);

                                    csvWriter.Write(strTempValue);
                                }

                                if (iCol < iColCount - 1)
                                {
                                    csvWriter.Write(",");
                                }
                            }
                        }
                        #endregion Handle Column Iteration

                        csvWriter.Write(csvWriter.NewLine);
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged with its zero-based number, and the next row is
                        // still written.
                        m_objLogFile.Fatal("exportDataTableToCSV: Exception exporting contacts no:" + iCount + "; Exception 1: " + ex.Message);
                    }


                    iCount++;
                    // Percent of rows done: with 3 rows, the reports are 33, 66 and 100.
                    // Rows.Count is at least 1 inside this loop, so the division cannot be by
                    // zero.
                    iProCounter = iCount * 100 / p_dataTableObj.Rows.Count;
                    if (ExportProgress != null)
                    {
                        ExportProgress(iProCounter,0);
                    }
                }

                csvWriter.Close();
                // A final 100 is sent after the file is closed, also when the table has no rows.
                iProCounter = 100;
                if (ExportProgress != null)
                {
                    ExportProgress(iProCounter,0);
                }

                return true;
            }
            catch (Exception ex)
            {
                // On failure the writer is closed and false is returned; the partly written file
                // stays on disk.
                if (csvWriter != null)
                {
                    csvWriter.Close();
                }
                m_objLogFile.Fatal("exportDataTableToCSV: Exception exporting contacts no:" + iCount + "; Exception 2: " + ex.Message);
                return false;
            }
        }
        #endregion Utilities

        #region Export Modules
        /// <summary>
        /// Creates a temporary PST store through Redemption, finds its Contacts folder, and passes
        /// each row of p_dTblObj to contactToVCard with that folder, p_strDestPath and a 1-based
        /// row number. The finally block logs off the session and deletes the temporary file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool exportAsVCard(string p_strDestPath, DataTable p_dTblObj)
        {
            //Redemption objects
            Redemption.RDOSession oSession = null;
            Redemption.RDOPstStore oPstStore = null;
            Redemption.RDOFolder ContactsFolder = null;

            int iCount = 0;
            int iProgCounter = 0;

            //Validate if data table object has been initialized
            if (p_dTblObj == null)
            {
                return false;
            }

            // The temporary PST goes in the user temp folder, named from today's date with
            // backslash, colon, slash and space replaced by '_' so the name is a valid file name.
            string tempPath = System.IO.Path.GetTempPath();
            string date = DateTime.Today.ToString();
            date = date.Replace("\\", "_").Replace(":", "_").Replace("/", "_").Replace(" ", "_");
            string strNewPstFilePath = tempPath + "PrinoVex Temp File " + date + ".pst";

            //Create PST file for temporary operations
            try
            {
                oSession = new Redemption.RDOSession();
                if (oSession == null)
                {
                    return false;
                }

                // Opens or creates the store at the temporary path with the display name shown;
                // the numeric argument is passed as it stands.
                oPstStore = (Redemption.RDOPstStore)oSession.LogonPstStore(strNewPstFilePath, 1, "PrinoVex AddressBook Recovery", null, null);
                if (oPstStore == null)
                {
                    return false;
                }
                oPstStore.ValidateIPMTree();
                m_objLogFile.Info("exportAsVCard: PST file created successfully");
            }
            catch (Exception ex)
            {
                // After a creation failure the temporary file is deleted, and execution then
                // continues to the folder search below.
                m_objLogFile.Fatal("exportAsVCard: Exception creating " + p_strDestPath + " PST file ; Exception 1: " + ex.Message);
                //Deleting Temporary PST File
                System.IO.FileInfo tempPstDeleteObj = new System.IO.FileInfo(strNewPstFilePath);
                if (tempPstDeleteObj != null)
                {
                    tempPstDeleteObj.Delete();
                }
            }


            //Add contacts to in-memory PST file
            try
            {
                //Enumerate through subfolders of root folder of new selected store
                foreach (Redemption.RDOFolder folder in ((Redemption.RDOFolder)oPstStore.IPMRootFolder).Folders)
                {
                    // The folder must be a direct subfolder of the IPM root, and its name must
                    // equal "Contacts" exactly.
                    if (folder.Name == "Contacts")
                    {
                        ContactsFolder = folder;
                        break;
                    }
                }


                if (ContactsFolder == null)
                {
                    // Without a Contacts folder nothing is exported; the finally block still logs
                    // off and deletes the temporary file.
                    return false;
                }

                iCount = 0;
                iProgCounter = 0;
                //Looping on the rows present in the datatable object
                foreach (DataRow row in p_dTblObj.Rows)
                {
                    try
                    {
                        // The counter is raised before the call, so numbering starts at 1 and a
                        // failing row still uses up its number.
                        iCount++;
                        contactToVCard(ContactsFolder, row, p_strDestPath, iCount);
                        // Progress is sent with the total row count as the second argument; with 4
                        // rows the reports are 25, 50, 75 and 100.
                        iProgCounter = iCount * 100 / p_dTblObj.Rows.Count;
                        if (ExportProgress != null)
                        {
                            ExportProgress(iProgCounter, p_dTblObj.Rows.Count);
                        }
                    }
                    catch (Exception ex1)
                    {
                        // A failed row is logged and the loop moves on to the next row.
                        m_objLogFile.Fatal("exportAsVCard: Exception adding contact No:" + iCount + "; Exception 2: " + ex1.Message);
                    }


                }

                // The store reference is dropped before the finally block logs off the session.
                oPstStore = null;
                iProgCounter = 100;
                if (ExportProgress != null)
                {
                    ExportProgress(iProgCounter, p_dTblObj.Rows.Count);
                }
                m_objLogFile.Info("exportAsVCard: contacts eported as VCard successfully");
                return true;
            }
            catch (Exception ex)
            {
                // A failure outside the per-row handling, such as during the folder search,
                // returns false.
                m_objLogFile.Fatal("exportAsPST: Exception adding contact No:" + iCount + "; Exception 3: " + ex.Message);
                return false;
            }
            finally
            {
                //Log off and delete the temporary PST file
                if (oSession != null && oSession.LoggedOn)
                {
                    // The session is logged off only if it exists and is still logged on, and this
                    // runs before the file delete.
                    oSession.Logoff();
                }
                // File.Delete does not throw when the file is absent, so this also runs cleanly
                // after the earlier delete in the creation catch.
                System.IO.File.Delete(strNewPstFilePath);
            }
        }
        #endregion Export Modules
    }
}
