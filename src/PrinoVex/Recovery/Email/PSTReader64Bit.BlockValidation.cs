/*
 * Finds candidate block offsets in a file and keeps only those whose header fields and trailer
 * agree. findObjectsMarker resets every marker list and reads the whole file in overlapping
 * chunks, recording the offsets of the 16-bit values 0x8080 and 0x8181. validateSLBlock,
 * validateXXBlock, validateXBlock, validateCompressible7C and validateNormal7C each walk one
 * marker list from its last entry back. Each one checks the counts and sizes at the offset and a
 * trailer 16 bytes before a 64-byte boundary, and removes any offset that fails or throws. Offsets
 * that pass become GenericItem entries in the shared m_genericItemsDictList, keyed by the block id
 * read from the trailer. All of these methods move the shared m_fileStream position, read through
 * m_BinaryReader and end early with false when m_StopFlag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Define the functionality specific to 64 Bit PST
    /// </summary>
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Filters m_arrSLBlockMarkLst down to offsets that hold a consistent block, and registers
        /// each one that passes in m_genericItemsDictList as an SLBlockType item. The block has an
        /// Int16 entry count at byte 2 and a 32-bit field at byte 4 that must be zero. Its length
        /// is an 8-byte header plus 24 bytes per entry, and a trailer follows it. Returns true once
        /// every marker has been checked, and false on stop or on an exception outside the
        /// per-marker handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateSLBlock()
        {
            int lTotalEntryCount = 0;
            int lActualDataLength = 0;
            int i = 0;
            int lDataLength = 0;
            long lDataLength64 = 0;
            long lBlockSize = 0;
            long lBlockID = 0;
            long lOffset = 0;
            long lPadding = 0;
            int lInitialCount = 0;
            int lFinalCount = 0;
            long lBytesToRead = 0;
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;

            try
            {
                // Kept only so the closing log line can report how many markers were rejected.
                lInitialCount = m_arrSLBlockMarkLst.Count;
                // The loop walks from the last index down, so RemoveAt(i) only shifts entries that
                // were already processed; a forward loop would skip the entry after each removal.
                i = m_arrSLBlockMarkLst.Count - 1;
                for (; i >= 0; i--)
                {
                    // Stopping returns at once, leaving the list partly filtered and writing no
                    // log line.
                    if (m_StopFlag) return false;
                    try
                    {
                        // Per-marker values are cleared so nothing from the previous offset
                        // carries into this offset's checks or the item built from it.
                        ar = null;
                        s = null;
                        br = null;
                        lTotalEntryCount = 0;
                        lActualDataLength = 0;
                        lDataLength64 = 0;
                        lDataLength = 0;
                        lBlockSize = 0;
                        lOffset = 0;
                        lPadding = 0;
                        lBlockID = 0;

                        // A negative offset cannot be assigned to Stream.Position, so it is
                        // dropped before the stream is touched.
                        if ((long)m_arrSLBlockMarkLst[i] < 0)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The following m_BinaryReader.ReadBytes is expected to read from this
                        // position on the shared file stream.
                        m_fileStream.Position = (long)m_arrSLBlockMarkLst[i];

                        // The window is 8192 bytes, or whatever remains after the marker when
                        // fewer bytes follow it; a marker 100 bytes before the end gives a
                        // 100-byte window.
                        lBytesToRead = (((long)m_arrSLBlockMarkLst[i]) + 8192 < m_fileStream.Length) ? 8192 : m_fileStream.Length - (long)m_arrSLBlockMarkLst[i];

                        if ((long)m_arrSLBlockMarkLst[i] + lBytesToRead > m_fileStream.Length)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // A short read leaves a partial buffer, so the marker is dropped instead
                        // of being parsed from incomplete data.
                        ar = m_BinaryReader.ReadBytes((int)lBytesToRead);
                        if (ar.Length != lBytesToRead)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // Parsing works on an in-memory copy, so the checks below can seek freely
                        // without moving the file stream.
                        s = new MemoryStream(ar);
                        if (s == null)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        br = new BinaryReader(s);
                        if (br == null)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The header's Int16 entry count sits at byte 2, followed by a 32-bit
                        // field at byte 4.
                        s.Position = 0x02;
                        lTotalEntryCount = br.ReadInt16();

                        lPadding = (long)br.ReadUInt32();

                        // Rejects a count outside 1..340 or a nonzero value at byte 4. With a full
                        // 8192-byte window, (8192 - 24) / 24 is 340, so both count limits agree. A
                        // shorter window near the file end lowers the first limit: a 1000-byte
                        // window allows at most 40.
                        if (lTotalEntryCount < 1 || (lTotalEntryCount > ((lBytesToRead - 8 - 16) / 24)) || lTotalEntryCount > 340 || lPadding != 0)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }


                        // The expected data length is the 8-byte header plus 24 bytes per entry; 3
                        // entries give 80.
                        lActualDataLength = 8 + (lTotalEntryCount * 24);
                        if (lActualDataLength < 0 || lActualDataLength > lBytesToRead)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        lDataLength64 = lActualDataLength;

                        // The data plus a 16-byte trailer is rounded up to whole 64-byte units: 80
                        // + 16 = 96 is 1 full unit with a remainder, so 2 units.
                        lBlockSize = (lDataLength64 + 16) / 64 + ((lDataLength64 + 16) % 64 == 0 ? 0 : 1);

                        // The trailer starts 16 bytes before the rounded end, at 128 - 16 = 112
                        // for 2 units. At 340 entries, 8168 + 16 rounds up to 128 units, which
                        // puts the trailer at 8176, still inside a full window. A shorter window
                        // can put it past the buffer; the read then throws and the catch drops the
                        // marker.
                        lOffset = (lBlockSize * 64 - 16);
                        s.Position = lOffset;
                        lDataLength = br.ReadInt16();

                        // The trailer's first Int16 must repeat the length derived from the header
                        // count; if the two disagree, the offset is dropped.
                        if (lDataLength != lDataLength64)
                        {
                            m_arrSLBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        // The block id is the Int64 8 bytes into the trailer, and it becomes the
                        // dictionary key.
                        s.Position = lOffset + 8;
                        lBlockID = br.ReadInt64();

                        GenericItem objGenericItem = new GenericItem();
                        // The marker offset itself is recorded as the block position. size is the
                        // data length, not the rounded block size.
                        objGenericItem.FileOffset = (long)m_arrSLBlockMarkLst[i];
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType.SLBlockType;
                        objGenericItem.size = lDataLength;

                        GenericItem objExGItem = null;
                        // When the id is already present, the new block is attached as a child of
                        // the first item with that id, unless that item or a child has the same
                        // file offset and size. This keeps a second pass over the same markers from
                        // adding duplicates.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objExGItem))
                        {
                            bool lAlreadyExists = objExGItem.FileOffset == objGenericItem.FileOffset && objExGItem.size == objGenericItem.size;
                            if (objExGItem.ChildNodes != null)
                            {
                                foreach (GenericItem aux in objExGItem.ChildNodes)
                                {
                                    if (aux.FileOffset == objGenericItem.FileOffset && aux.size == objGenericItem.size) { lAlreadyExists = true; break; }
                                }
                            }
                            if (lAlreadyExists == false)
                            {
                                // ChildNodes is created only when a second distinct item arrives
                                // for an id.
                                if (objExGItem.ChildNodes == null)
                                    objExGItem.ChildNodes = new System.Collections.ArrayList();
                                objExGItem.ChildNodes.Add(objGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        }


                    }
                    catch (Exception ex)
                    {
                        // A failure on one marker, such as a read past the end of a short buffer,
                        // drops only that marker, and the pass continues with the next lower
                        // index.
                        m_arrSLBlockMarkLst.RemoveAt(i);
                    }

                }

                // Markers are only ever removed in this method, so initial minus final is the
                // number rejected.
                lFinalCount = m_arrSLBlockMarkLst.Count;
                m_objLogFile.Info("validateSLBlock : SLBlock markers verified successfully; Initial Count = " + lInitialCount.ToString() + " Final Count = " + lFinalCount.ToString() + " Rejected Node = " + (lInitialCount - lFinalCount).ToString());
                return true;
            }

            catch (Exception ex)
            {
                // Reached only when code outside the per-marker try throws; the caller then gets
                // false.
                m_objLogFile.Fatal("validateSLBlock : Exception validating SLBlock marker object; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Filters m_arrXXBlockMarkLst in the same order as validateSLBlock, for blocks with 8-byte
        /// entries and a 32-bit total at byte 4. An offset passes only with 2 to 514 entries, a
        /// total between 8347697 and 834769600, and a trailer length that matches. Each offset that
        /// passes is registered as an XXBlockType item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateXXBlock()
        {
            int lTotalEntryCount = 0;
            int lActualDataLength = 0;
            int i = 0;
            int lDataLength = 0;
            long lDataLength64 = 0;
            long lBlockSize = 0;
            long lBlockID = 0;
            long lOffset = 0;
            long lTotalSize = 0;
            int lInitialCount = 0;
            int lFinalCount = 0;
            long lBytesToRead = 0;
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;

            try
            {
                // Used only for the rejected-count log line at the end.
                lInitialCount = m_arrXXBlockMarkLst.Count;
                i = m_arrXXBlockMarkLst.Count - 1;
                // Same backward walk as the other validators, so each RemoveAt leaves the
                // unvisited lower indices in place.
                for (; i >= 0; i--)
                {
                    if (m_StopFlag) return false;
                    try
                    {
                        ar = null;
                        s = null;
                        br = null;
                        lTotalEntryCount = 0;
                        lActualDataLength = 0;
                        lDataLength64 = 0;
                        lDataLength = 0;
                        lBlockSize = 0;
                        lOffset = 0;
                        lTotalSize = 0;
                        lBlockID = 0;

                        // A negative offset cannot be seeked to, so it is dropped first.
                        if ((long)m_arrXXBlockMarkLst[i] < 0)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        m_fileStream.Position = (long)m_arrXXBlockMarkLst[i];
                        // A marker at or past the end of the file gives a window of zero or less.
                        // ReadBytes then throws, or returns nothing so that the first header read
                        // throws, and the catch drops the marker.
                        lBytesToRead = (((long)m_arrXXBlockMarkLst[i]) + 8192 < m_fileStream.Length) ? 8192 : m_fileStream.Length - (long)m_arrXXBlockMarkLst[i];

                        ar = m_BinaryReader.ReadBytes((int)lBytesToRead);
                        // An incomplete read rejects the marker rather than parsing partial data.
                        if (ar.Length != lBytesToRead)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        s = new MemoryStream(ar);
                        if (s == null)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        br = new BinaryReader(s);
                        if (br == null)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The entry count is at byte 2 and the total at byte 4. The total is read
                        // unsigned, so a value above the int range stays positive for the range
                        // test.
                        s.Position = 0x02;
                        lTotalEntryCount = br.ReadInt16();
                        lTotalSize = br.ReadUInt32();

                        // The lower total bound is one more than validateXBlock's upper bound of
                        // 8347696, so no block passes both size tests. A full window allows (8192
                        // - 24) / 8 + 1 = 1022 entries, so the 514 cap is the limit that applies
                        // there.
                        if (lTotalEntryCount < 2 || (lTotalEntryCount > ((lBytesToRead - 8 - 16) / 8) + 1) || lTotalEntryCount > 514 || lTotalSize < 8347697 || lTotalSize > 834769600)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }


                        // The length is the 8-byte header plus 8 bytes per entry; 2 entries give
                        // 24.
                        lActualDataLength = 8 + (lTotalEntryCount * 8);
                        if (lActualDataLength < 0 || lActualDataLength > lBytesToRead)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        lDataLength64 = lActualDataLength;

                        // 24 + 16 = 40 rounds up to 1 unit of 64 bytes; 514 entries give 4120 + 16
                        // = 4136, which rounds up to 65 units.
                        lBlockSize = (lDataLength64 + 16) / 64 + ((lDataLength64 + 16) % 64 == 0 ? 0 : 1);

                        // The trailer sits 16 bytes before the rounded end: at 48 for 1 unit, and
                        // at 4144 for 65 units.
                        lOffset = (lBlockSize * 64 - 16);
                        s.Position = lOffset;
                        lDataLength = br.ReadInt16();

                        // The header and the trailer must agree on the length, or the offset is
                        // dropped.
                        if (lDataLength != lDataLength64)
                        {
                            m_arrXXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        s.Position = lOffset + 8;
                        // Every validator keys m_genericItemsDictList by this trailer id, so items
                        // of different block types can end up under one entry.
                        lBlockID = br.ReadInt64();

                        GenericItem objGenericItem = new GenericItem();
                        objGenericItem.FileOffset = (long)m_arrXXBlockMarkLst[i];
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType.XXBlockType;
                        objGenericItem.size = lDataLength;

                        GenericItem objExGItem = null;
                        // Duplicate handling matches validateSLBlock: a repeated id is added under
                        // the first item unless that offset and size are already present there or
                        // among its children.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objExGItem))
                        {
                            bool lAlreadyExists = objExGItem.FileOffset == objGenericItem.FileOffset && objExGItem.size == objGenericItem.size;
                            if (objExGItem.ChildNodes != null)
                            {
                                foreach (GenericItem aux in objExGItem.ChildNodes)
                                {
                                    if (aux.FileOffset == objGenericItem.FileOffset && aux.size == objGenericItem.size) { lAlreadyExists = true; break; }
                                }
                            }
                            if (lAlreadyExists == false)
                            {
                                if (objExGItem.ChildNodes == null)
                                    objExGItem.ChildNodes = new System.Collections.ArrayList();
                                objExGItem.ChildNodes.Add(objGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        }


                    }
                    catch (Exception ex)
                    {
                        // An exception rejects only this marker; the walk continues downward.
                        m_arrXXBlockMarkLst.RemoveAt(i);
                    }

                }

                lFinalCount = m_arrXXBlockMarkLst.Count;
                // The rejected count is initial minus final, since this loop only removes entries.
                m_objLogFile.Info("validateXXBlock : XXBlock markers verified successfully; Initial Count = " + lInitialCount.ToString() + " Final Count = " + lFinalCount.ToString() + " Rejected Node = " + (lInitialCount - lFinalCount).ToString());
                return true;
            }

            catch (Exception ex)
            {
                // Only failures outside the per-marker try reach this point, and they make the
                // method return false.
                m_objLogFile.Fatal("validateXXBlock : Exception validating XXBlock marker object; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Filters m_arrXBlockMarkLst for blocks with 2 to 1021 eight-byte entries and a signed
        /// 32-bit total at byte 4 between 8177 and 8347696. It uses the same window, 64-byte
        /// rounding, trailer length check and id-keyed registration as validateXXBlock, and records
        /// XBlockType items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateXBlock()
        {
            int lTotalEntryCount = 0;
            int lActualDataLength = 0;
            int i = 0;
            int lDataLength = 0;
            long lDataLength64 = 0;
            long lBlockSize = 0;
            long lBlockID = 0;
            long lOffset = 0;
            long lTotalSize = 0;
            int lInitialCount = 0;
            int lFinalCount = 0;
            long lBytesToRead = 0;
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;

            try
            {
                lInitialCount = m_arrXBlockMarkLst.Count;
                i = m_arrXBlockMarkLst.Count - 1;
                for (; i >= 0; i--)
                {
                    if (m_StopFlag) return false;
                    try
                    {
                        ar = null;
                        s = null;
                        br = null;
                        lTotalEntryCount = 0;
                        lActualDataLength = 0;
                        lDataLength64 = 0;
                        lDataLength = 0;
                        lBlockSize = 0;
                        lOffset = 0;
                        lTotalSize = 0;
                        lBlockID = 0;

                        // Negative offsets are removed before any seek.
                        if ((long)m_arrXBlockMarkLst[i] < 0)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        m_fileStream.Position = (long)m_arrXBlockMarkLst[i];
                        // The window is 8192 bytes, or the rest of the file after the marker; a
                        // window of zero or less makes a later read throw, and the marker is
                        // dropped.
                        lBytesToRead = (((long)m_arrXBlockMarkLst[i]) + 8192 < m_fileStream.Length) ? 8192 : m_fileStream.Length - (long)m_arrXBlockMarkLst[i];

                        ar = m_BinaryReader.ReadBytes((int)lBytesToRead);
                        // A short read drops the marker.
                        if (ar.Length != lBytesToRead)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        s = new MemoryStream(ar);
                        if (s == null)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        br = new BinaryReader(s);
                        if (br == null)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        // The layout matches validateXXBlock: entry count at byte 2, total at byte
                        // 4.
                        s.Position = 0x02;
                        lTotalEntryCount = br.ReadInt16();

                        // The total is read as signed here, so a value with the top bit set comes
                        // out negative and fails the lower bound.
                        lTotalSize = br.ReadInt32();

                        // (8161 + 16) is 8177. With a full window, (8192 - 24) / 8 + 1 is 1022, so
                        // the 1021 cap is the tighter limit.
                        if (lTotalEntryCount < 2 || (lTotalEntryCount > ((lBytesToRead - 8 - 16) / 8) + 1) || lTotalEntryCount > 1021 || lTotalSize < (8161 + 16) || lTotalSize > 8347696)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }


                        // 1021 entries give 8 + 8168 = 8176 bytes.
                        lActualDataLength = 8 + (lTotalEntryCount * 8);
                        if (lActualDataLength < 0 || lActualDataLength > lBytesToRead)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }
                        lDataLength64 = lActualDataLength;

                        // 8176 + 16 = 8192 is an exact multiple of 64, so no unit is added for a
                        // remainder: 128 units.
                        lBlockSize = (lDataLength64 + 16) / 64 + ((lDataLength64 + 16) % 64 == 0 ? 0 : 1);

                        // For 128 units the trailer is at 8176, so the id at bytes 8184..8191 ends
                        // exactly at the end of a full window.
                        lOffset = (lBlockSize * 64 - 16);
                        s.Position = lOffset;
                        lDataLength = br.ReadInt16();

                        // A length mismatch between the header and the trailer drops the offset.
                        if (lDataLength != lDataLength64)
                        {
                            m_arrXBlockMarkLst.RemoveAt(i);
                            continue;
                        }

                        s.Position = lOffset + 8;
                        lBlockID = br.ReadInt64();

                        GenericItem objGenericItem = new GenericItem();
                        objGenericItem.FileOffset = (long)m_arrXBlockMarkLst[i];
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType.XBlockType;
                        objGenericItem.size = lDataLength;

                        GenericItem objExGItem = null;
                        // A repeated id becomes a child of the first item, unless the same offset
                        // and size were already recorded.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objExGItem))
                        {
                            bool lAlreadyExists = objExGItem.FileOffset == objGenericItem.FileOffset && objExGItem.size == objGenericItem.size;
                            if (objExGItem.ChildNodes != null)
                            {
                                foreach (GenericItem aux in objExGItem.ChildNodes)
                                {
                                    if (aux.FileOffset == objGenericItem.FileOffset && aux.size == objGenericItem.size) { lAlreadyExists = true; break; }
                                }
                            }
                            if (lAlreadyExists == false)
                            {
                                if (objExGItem.ChildNodes == null)
                                    objExGItem.ChildNodes = new System.Collections.ArrayList();
                                objExGItem.ChildNodes.Add(objGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        }


                    }
                    catch (Exception ex)
                    {
                        // Any exception for this offset removes just this entry.
                        m_arrXBlockMarkLst.RemoveAt(i);
                    }

                }

                lFinalCount = m_arrXBlockMarkLst.Count;
                m_objLogFile.Info("validateXBlock : XBlock markers verified successfully; Initial Count = " + lInitialCount.ToString() + " Final Count = " + lFinalCount.ToString() + " Rejected Node = " + (lInitialCount - lFinalCount).ToString());
                return true;
            }

            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateXBlock : Exception validating XBlock marker object; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true without reading the file or touching any marker list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateStrong7C()
        {
            return true;
        }

        /// <summary>
        /// Filters m_arr7CTabCompMarkLst, where each marker sits 2 bytes into its block.
        /// compressibleDecryption supplies the bytes that are checked as a table: an Int16 data
        /// offset at byte 0, an entry count at that offset, a run of Int16 values that may not
        /// exceed the data offset, and a terminator. The trailer length and block id are then read
        /// from the raw file bytes of the rounded block. Each block that passes is registered as a
        /// _7CCompType item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateCompressible7C()
        {
            int lDataOffset = 0;
            int lTotalEntryCount = 0;
            int lValueCount = 0;
            int lValueHndlCount = 0;
            int lValue = 0;
            int lMarkerIndex = 0;
            int lRowValuesOffset = 0;
            int lRowValuesLength = 0;
            int lDataLength = 0;
            long lBlockID = 0;
            long lBlockSize = 0;
            long lOffset = 0;
            long lTerminator = 0;
            int lInitialCount = 0;
            int lFinalCount = 0;
            long lBytesToRead = 0;
            bool lValueFoundinWrongRange = false;
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;
            byte[] arMain = null;
            Stream sMain = null;
            BinaryReader brMain = null;

            try
            {
                lInitialCount = m_arr7CTabCompMarkLst.Count;
                lMarkerIndex = m_arr7CTabCompMarkLst.Count - 1;
                for (; lMarkerIndex >= 0; lMarkerIndex--)
                {
                    if (m_StopFlag) return false;
                    try
                    {
                        // The block starts 2 bytes before the marker, so a marker in the first 2
                        // bytes of the file has no block start and is dropped.
                        if ((long)m_arr7CTabCompMarkLst[lMarkerIndex] - 2 < 0)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        ar = null;
                        s = null;
                        br = null;
                        arMain = null;
                        sMain = null;
                        brMain = null;

                        // compressibleDecryption is called with the file positioned at the block
                        // start.
                        m_fileStream.Position = (long)m_arr7CTabCompMarkLst[lMarkerIndex] - 2;
                        // The window is 0x1ff0 (8176) bytes, or what is left after the marker near
                        // the end of the file. It is measured from the marker, although reading
                        // starts 2 bytes earlier.
                        lBytesToRead = (((long)m_arr7CTabCompMarkLst[lMarkerIndex]) + 0x1ff0 < m_fileStream.Length) ? 0x1ff0 : m_fileStream.Length - (long)m_arr7CTabCompMarkLst[lMarkerIndex];

                        // compressibleDecryption fills ar, s and br through out parameters. On
                        // false the marker is dropped; otherwise br is what the table checks below
                        // parse.
                        if (!compressibleDecryption((int)lBytesToRead, out ar, out s, out br))
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        lDataOffset = 0;
                        lTotalEntryCount = 0;
                        lValueCount = 0;
                        lValueHndlCount = 0;
                        lValue = 0;
                        lOffset = 0;
                        lBlockID = 0;
                        lBlockSize = 0;
                        lRowValuesOffset = 0;
                        lRowValuesLength = 0;
                        lTerminator = 0;
                        s.Position = 0;
                        // The Int16 at byte 0 is the data offset. It must leave at least 8 bytes
                        // of the window after it, so a full 8176-byte window allows at most 8168.
                        lDataOffset = br.ReadInt16();

                        if (lDataOffset < 0 || lDataOffset > (lBytesToRead - 2 - 6))
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = lDataOffset;

                        // The count stored at the data offset must be at least 1, and that many
                        // Int16 values must fit in the rest of the window.
                        lTotalEntryCount = br.ReadInt16();

                        if (lTotalEntryCount < 1 || lTotalEntryCount > (lBytesToRead - lDataOffset) / 2)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        // Two is added to the stored count; both the terminator position and the
                        // value loop use the enlarged count.
                        lTotalEntryCount += 2;

                        lValueCount = lTotalEntryCount * 2;
                        // This is the terminator position: the data offset plus 2 bytes per
                        // enlarged count. A data offset of 100 with a stored count of 3 gives 100
                        // + 5 * 2 = 110.
                        lValueHndlCount = lDataOffset + lValueCount;

                        if (lValueHndlCount < 0 || lValueHndlCount > lBytesToRead)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = lValueHndlCount;
                        lTerminator = br.ReadInt16();

                        // The terminator must equal the data offset or one less than it; any other
                        // value rejects the marker.
                        if (lTerminator != lDataOffset - 1 && lTerminator != lDataOffset)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }


                        // Row values start just past the terminator, at 112 in the example. That
                        // offset plus the 16-byte trailer is rounded up to 64-byte units: 112 + 16
                        // = 128 gives exactly 2.
                        lRowValuesOffset = lValueHndlCount + 2;
                        lRowValuesLength = (lRowValuesOffset + 16) / 64 + ((lRowValuesOffset + 16) % 64 == 0 ? 0 : 1);

                        // The trailer sits 16 bytes before the rounded end: 128 - 16 = 112 in the
                        // example.
                        lOffset = (lRowValuesLength * 64 - 16);

                        // Re-reads the raw bytes from the block start, exactly the rounded block
                        // (lOffset + 16, which is 128 in the example). The trailer is therefore
                        // taken from the file as stored, not from the buffer that
                        // compressibleDecryption returned.
                        m_fileStream.Position = (long)m_arr7CTabCompMarkLst[lMarkerIndex] - 2;
                        arMain = m_BinaryReader.ReadBytes((int)lOffset + 16);

                        // If the file ends before the rounded block does, the read comes back
                        // short and the marker is dropped.
                        if (arMain.Length != lOffset + 16)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        sMain = new MemoryStream(arMain);
                        if (sMain == null)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        brMain = new BinaryReader(sMain);
                        if (brMain == null)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        // The trailer length and the block id both come from brMain, the raw copy.
                        // The id at lOffset + 8 is the last 8 bytes of arMain.
                        sMain.Position = lOffset;

                        lDataLength = brMain.ReadInt16();

                        sMain.Position = lOffset + 8;
                        lBlockID = brMain.ReadInt64();

                        // The value run starts just after the stored count. With the enlarged
                        // count, the loop reads up to and including the terminator: for a data
                        // offset of 100 and a count of 5 it reads offsets 102, 104, 106, 108 and
                        // 110.
                        s.Position = lDataOffset + 2;

                        lValueFoundinWrongRange = false;
                        for (int i = 0; i < lTotalEntryCount; i++)
                        {
                            lValue = br.ReadInt16();
                            // Every value must lie in 0..lDataOffset; a single value outside that
                            // range rejects the whole marker.
                            if (lValue < 0 || lValue > lDataOffset)
                            {
                                lValueFoundinWrongRange = true;
                                break;
                            }
                        }
                        if (lValueFoundinWrongRange == true)
                        {
                            m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }

                        GenericItem objGenericItem = new GenericItem();
                        // The block start, 2 bytes before the marker, is recorded. The SL, XX and
                        // X validators record the marker offset itself.
                        objGenericItem.FileOffset = (long)m_arr7CTabCompMarkLst[lMarkerIndex] - 2;
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType._7CCompType;
                        // size holds the trailer length exactly as read from the raw bytes.
                        objGenericItem.size = lDataLength;

                        GenericItem objExGItem = null;
                        // A repeated id is attached under the first item unless that offset and
                        // size are already there.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objExGItem))
                        {
                            bool lAlreadyExists = objExGItem.FileOffset == objGenericItem.FileOffset && objExGItem.size == objGenericItem.size;
                            if (objExGItem.ChildNodes != null)
                            {
                                foreach (GenericItem aux in objExGItem.ChildNodes)
                                {
                                    if (aux.FileOffset == objGenericItem.FileOffset && aux.size == objGenericItem.size) { lAlreadyExists = true; break; }
                                }
                            }
                            if (lAlreadyExists == false)
                            {
                                if (objExGItem.ChildNodes == null)
                                    objExGItem.ChildNodes = new System.Collections.ArrayList();
                                objExGItem.ChildNodes.Add(objGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception while handling this marker, including a read past the end
                        // of either buffer, removes only this marker.
                        m_arr7CTabCompMarkLst.RemoveAt(lMarkerIndex);
                    }
                }
                lFinalCount = m_arr7CTabCompMarkLst.Count;
                // Only removals happen in the loop, so the logged difference is the number of
                // markers rejected.
                m_objLogFile.Info("validateCompressible7C : Compressible 7C markers verified successfully; Initial Count = " + lInitialCount.ToString() + " Final Count = " + lFinalCount.ToString() + " Rejected Node = " + (lInitialCount - lFinalCount).ToString());
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateCompressible7C : Exception validating compressible 7C marker object; Exception : " + ex.Message);
                return false;
            }
            // This return follows the try, so a completed pass reaches it; the catch returns false
            // before getting here.
            return true;
        }

        /// <summary>
        /// Filters m_arr7CTabNormalMarkLst with the same table checks as validateCompressible7C,
        /// but parses the raw file bytes directly. It also accepts a stored count of 0. The
        /// trailer, read from the same buffer, must give as its length the offset just past the
        /// terminator. Each block that passes is registered as a _7CNorType item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool validateNormal7C()
        {
            int lDataOffset = 0;
            int lTotalEntryCount = 0;
            int lValueCount = 0;
            int lValueHndlCount = 0;
            int lValue = 0;
            int lMarkerIndex = 0;
            int lRowValuesOffset = 0;
            int lRowValuesLength = 0;
            int lDataLength = 0;
            long lBlockID = 0;
            long lBlockSize = 0;
            long lOffset = 0;
            long lTerminator = 0;
            int lInitialCount = 0;
            int lFinalCount = 0;
            long lBytesToRead = 0;
            bool lValueFoundinWrongRange = false;
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;

            try
            {
                // Used only for the rejected-count log line.
                lInitialCount = m_arr7CTabNormalMarkLst.Count;
                lMarkerIndex = m_arr7CTabNormalMarkLst.Count - 1;
                for (; lMarkerIndex >= 0; lMarkerIndex--)
                {
                    if (m_StopFlag) return false;
                    try
                    {
                        ar = null;
                        s = null;
                        br = null;
                        lDataOffset = 0;
                        lTotalEntryCount = 0;
                        lValueCount = 0;
                        lValueHndlCount = 0;
                        lValue = 0;
                        lOffset = 0;
                        lBlockID = 0;
                        lBlockSize = 0;
                        lRowValuesOffset = 0;
                        lRowValuesLength = 0;
                        lTerminator = 0;

                        // The block starts 2 bytes before the marker, so there must be at least 2
                        // bytes in front of it.
                        if ((long)m_arr7CTabNormalMarkLst[lMarkerIndex] - 2 < 0)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        m_fileStream.Position = (long)m_arr7CTabNormalMarkLst[lMarkerIndex] - 2;
                        // The window is 8192 bytes measured from the marker, while reading starts
                        // 2 bytes before it; near the end of the file it is the remainder after
                        // the marker.
                        lBytesToRead = (((long)m_arr7CTabNormalMarkLst[lMarkerIndex]) + 8192 < m_fileStream.Length) ? 8192 : m_fileStream.Length - (long)m_arr7CTabNormalMarkLst[lMarkerIndex];
                        ar = m_BinaryReader.ReadBytes((int)lBytesToRead);
                        // A short read drops the marker.
                        if (ar.Length != lBytesToRead)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s = new MemoryStream(ar);
                        if (s == null)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        br = new BinaryReader(s);
                        if (br == null)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = 0;
                        // The Int16 at byte 0 is the data offset. A full 8192-byte window allows
                        // at most 8184, which leaves 8 bytes after it.
                        lDataOffset = br.ReadInt16();

                        if (lDataOffset < 0 || lDataOffset > lBytesToRead - 2 - 6)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = lDataOffset;

                        lTotalEntryCount = br.ReadInt16();

                        // A stored count of 0 passes here. After 2 is added, the terminator sits 4
                        // bytes past the data offset.
                        if (lTotalEntryCount < 0 || lTotalEntryCount > (lBytesToRead - lDataOffset) / 2)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        // The enlarged count drives both the terminator position and the value
                        // loop below.
                        lTotalEntryCount += 2;

                        lValueCount = lTotalEntryCount * 2;
                        lValueHndlCount = lDataOffset + lValueCount;

                        if (lValueHndlCount < 0 || lValueHndlCount > lBytesToRead)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = lValueHndlCount;
                        // The terminator must equal the data offset or one less than it.
                        lTerminator = br.ReadInt16();

                        if (lTerminator != lDataOffset - 1 && lTerminator != lDataOffset)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }


                        // For a data offset of 50 and a stored count of 1: the count becomes 3,
                        // the terminator is at 56 and the row values at 58. Then 58 + 16 = 74
                        // rounds up to 2 units, which puts the trailer at 112.
                        lRowValuesOffset = lValueHndlCount + 2;
                        lRowValuesLength = (lRowValuesOffset + 16) / 64 + ((lRowValuesOffset + 16) % 64 == 0 ? 0 : 1);

                        lOffset = (lRowValuesLength * 64 - 16);

                        // The trailer comes from the same buffer. If the rounded block runs past a
                        // short window, the read throws and the catch drops the marker.
                        s.Position = lOffset;

                        lDataLength = br.ReadInt16();

                        // The trailer length must equal the offset just past the terminator, 58 in
                        // the example. So size below always holds that value.
                        if (lDataLength != lRowValuesOffset)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }
                        s.Position = lOffset + 8;
                        lBlockID = br.ReadInt64();

                        // The value run, from just after the stored count through the terminator,
                        // must stay within 0..lDataOffset.
                        s.Position = lDataOffset + 2;

                        lValueFoundinWrongRange = false;
                        for (int i = 0; i < lTotalEntryCount; i++)
                        {
                            lValue = br.ReadInt16();
                            if (lValue < 0 || lValue > lDataOffset)
                            {
                                lValueFoundinWrongRange = true;
                                break;
                            }
                        }
                        if (lValueFoundinWrongRange == true)
                        {
                            m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                            continue;
                        }

                        GenericItem objGenericItem = new GenericItem();
                        // The block start, 2 bytes before the marker, is recorded.
                        objGenericItem.FileOffset = (long)m_arr7CTabNormalMarkLst[lMarkerIndex] - 2;
                        objGenericItem.Id = lBlockID;
                        objGenericItem.itemType = BlockType._7CNorType;
                        objGenericItem.size = lDataLength;

                        GenericItem objExGItem = null;
                        // Duplicate ids follow the same child-attachment rule as the other
                        // validators.
                        if (m_genericItemsDictList.TryGetValue(lBlockID, out objExGItem))
                        {
                            bool lAlreadyExists = objExGItem.FileOffset == objGenericItem.FileOffset && objExGItem.size == objGenericItem.size;
                            if (objExGItem.ChildNodes != null)
                            {
                                foreach (GenericItem aux in objExGItem.ChildNodes)
                                {
                                    if (aux.FileOffset == objGenericItem.FileOffset && aux.size == objGenericItem.size) { lAlreadyExists = true; break; }
                                }
                            }
                            if (lAlreadyExists == false)
                            {
                                if (objExGItem.ChildNodes == null)
                                    objExGItem.ChildNodes = new System.Collections.ArrayList();
                                objExGItem.ChildNodes.Add(objGenericItem);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(objGenericItem.Id, objGenericItem);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure removes only this marker, and the walk continues.
                        m_arr7CTabNormalMarkLst.RemoveAt(lMarkerIndex);
                    }
                }
                lFinalCount = m_arr7CTabNormalMarkLst.Count;
                m_objLogFile.Info("validateNormal7C : Normal 7C markers verified successfully; Initial Count = " + lInitialCount.ToString() + " Final Count = " + lFinalCount.ToString() + " Rejected Node = " + (lInitialCount - lFinalCount).ToString());
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("validateNormal7C : Exception validating Normal 7C marker object; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds all fourteen marker lists as empty ArrayLists, then scans the file from the
        /// start in 102400-byte chunks for the 16-bit values 0x8080 and 0x8181. Each hit's absolute
        /// offset is added to m_arrIndexMarkLst or m_arrDescMarkLst. Progress goes to ItemFound on
        /// a 0..50 scale. Returns false only when m_StopFlag is set; scan errors are logged, and
        /// the method still returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool findObjectsMarker()
        {
            Dictionary<long, long> dctDesc = new Dictionary<long, long>();
            Dictionary<long, long> dctIndex = new Dictionary<long, long>();
            Dictionary<long, long> dctAMap = new Dictionary<long, long>();
            Dictionary<long, long> dctPMap = new Dictionary<long, long>();
            Dictionary<long, long> dctBCTabNormal = new Dictionary<long, long>();
            Dictionary<long, long> dctBCTabComp = new Dictionary<long, long>();
            Dictionary<long, long> dctBCTabHigh = new Dictionary<long, long>();
            Dictionary<long, long> dct7CTabNormal = new Dictionary<long, long>();
            Dictionary<long, long> dct7CTabComp = new Dictionary<long, long>();
            Dictionary<long, long> dct7CTabHigh = new Dictionary<long, long>();
            Dictionary<long, long> dctXBlock = new Dictionary<long, long>();
            Dictionary<long, long> dctXXBlock = new Dictionary<long, long>();
            Dictionary<long, long> dctSLBlock = new Dictionary<long, long>();
            Dictionary<long, long> dctSIBlock = new Dictionary<long, long>();
            
            ushort lValue = 0;
            int lProgressBarValue = 0;
            int lPreProgressBarValue = 0;
            
            byte[] ar = null;
            Stream s = null;
            BinaryReader br = null;

            // New lists discard any offsets left from an earlier call.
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
                // The scan always starts at offset 0, whatever position earlier reads left on the
                // stream.
                m_fileStream.Position = 0;
                int i = 0;
                long lStreamOffset = 0;

                // The loop continues while the position is within m_fileSize and a read still
                // returns bytes; an empty read at the end of the file ends it.
                while (m_fileStream.Position <= m_fileSize &&
                    (ar = m_BinaryReader.ReadBytes(102400)).Length > 0)
                {
                    if (m_StopFlag) return false;
                    try
                    {
                        s = new MemoryStream(ar);
                        br = new BinaryReader(s);

                        // Every byte position is tested, not only even ones, so values at odd
                        // offsets are found. The last index is Length - 2, which keeps the 2-byte
                        // read inside the chunk.
                        for (i = 0; i < ar.Length - 1; i++)
                        {
                            s.Position = i;
                            // ReadUInt16 is little-endian, but each target value has two equal
                            // bytes, so byte order does not affect the match.
                            lValue = br.ReadUInt16();

                            switch (lValue)
                            {
                                case 0x8080:
                                    {
                                        // The recorded offset is the marker's own position, which
                                        // the validators measure the page from.
                                        lStreamOffset = (m_fileStream.Position - ar.Length) + i;
                                        // The value is boxed as a long, which the validators'
                                        // (long) casts on ArrayList entries depend on.
                                        m_arrIndexMarkLst.Add(lStreamOffset);
                                        break;
                                    }
                                case 0x8181:
                                    {
                                        // The stream sits at the end of the chunk just read. A
                                        // second chunk read from 102399 ends at 204799, so i = 5
                                        // gives 204799 - 102400 + 5 = 102404.
                                        lStreamOffset = (m_fileStream.Position - ar.Length) + i;
                                        m_arrDescMarkLst.Add(lStreamOffset);
                                        break;
                                    }
                            }
                        }

                        // Progress is scaled to 0..50: a position of 102400 in a 1,024,000-byte
                        // file gives 5.
                        lProgressBarValue = (int)((m_fileStream.Position * 50) / m_fileSize);

                        // ItemFound is raised only when the integer value grows, so small files or
                        // large chunks do not repeat the same step.
                        if (ItemFound != null && lProgressBarValue > lPreProgressBarValue)
                        {
                            ItemFound(lProgressBarValue, 0);
                            lPreProgressBarValue = lProgressBarValue;
                        }

                        // Each new chunk starts 1 byte before the end of the previous one, so a
                        // marker split across a chunk boundary is still seen and no offset is
                        // recorded twice; this is skipped at the end of the file so the loop can
                        // end.
                        if ((m_fileSize - m_fileStream.Position) > 0)
                        {
                            m_fileStream.Position = m_fileStream.Position - 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log records where the scan failed and the size it was measured
                        // against.
                        m_objLogFile.Fatal("findObjectsMarker: Exception at file offset : " +
                            m_fileStream.Position.ToString() + "file size : " + m_fileSize.ToString() + "; Exception 1: " + ex.Message);
                        // Either branch ends the scan. After continue, the while test position <=
                        // m_fileSize is false, because the position is already past m_fileSize.
                        if (m_fileSize < m_fileStream.Position) continue;
                        else break;
                    }
                }
                m_objLogFile.Info("findObjectsMarker: File scanned successfully");
            }

            catch (Exception ex)
            {
                // This failure is only logged; execution falls through and the method still
                // returns true.
                m_objLogFile.Fatal("findObjectsMarker: Exception scanning file; Exception 2: " + ex.Message);
            }
            dctDesc.Clear(); dctIndex.Clear(); dctAMap.Clear(); dctPMap.Clear(); dctBCTabNormal.Clear();
            dctBCTabComp.Clear(); dctBCTabHigh.Clear(); dct7CTabNormal.Clear(); dct7CTabComp.Clear();
            dct7CTabHigh.Clear(); dctXBlock.Clear(); dctXXBlock.Clear(); dctSLBlock.Clear(); dctSIBlock.Clear();
            return true;
        }
    }

}
