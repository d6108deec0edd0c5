/*
 * Checks lists of candidate block offsets against the layout expected of a block, removes entries
 * that fail, and registers those that pass as GenericItem entries in m_genericItemsDictList, keyed
 * by the id read from each block's trailer. Compressible candidates are decoded through
 * m_arrCompressibleEncryption before their structure is checked, but the trailer is read from the
 * raw file bytes. A keyed decoder that uses three substitution tables, a writer that dumps the
 * marker lists to CSV files when a debug directory exists, and a merge of descriptor leaf entries
 * into a dictionary complete the group. Every read goes through the shared m_fileStream and
 * m_BinaryReader, so each validation leaves that stream at a position callers can't rely on.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

using System.Resources;
using System.Windows.Forms;
using log4net;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region Internal Methods

        /// <summary>
        /// Writes each marker list to its own CSV file, with an "offset" header row and then one
        /// value per line. Nothing is written unless the debug Markers directory already exists,
        /// and no failure is reported to the caller.
        /// </summary>
        private void printBeforeMarkerDetails()
        {
            // The directory is never created here, so its presence alone turns the dump on.
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers"))
            {
                // Each list has its own try block, so a failure on one file (locked, denied, bad
                // cast of an entry) skips only that list, and the remaining files are still
                // written.
                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrIndexMarkLst.csv");
                    // CreateText truncates an existing file, so each call replaces the previous
                    // dump instead of appending to it.
                    using (StreamWriter wr = file.CreateText())
                    {
                        // A single-column header keeps the output loadable as CSV; each row is one
                        // entry of the list, formatted as a decimal long.
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrIndexMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrDescMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrDescMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrAMapMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrAMapMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrPMapMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrPMapMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabNormalMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrBCTabNormalMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabCompMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrBCTabCompMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrBCTabHighMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrBCTabHighMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabNormalMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arr7CTabNormalMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabCompMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arr7CTabCompMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arr7CTabHighMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arr7CTabHighMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                // The XBlock, XXBlock, SLBlock and SIBlock lists follow the same pattern as the
                // table lists above, each in its own file.
                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrXBlockMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrXBlockMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrXXBlockMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrXXBlockMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrSLBlockMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrSLBlockMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }

                try
                {
                    FileInfo file = new FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Before_m_arrSIBlockMarkLst.csv");
                    using (StreamWriter wr = file.CreateText())
                    {
                        wr.WriteLine("offset");
                        foreach (long offset in m_arrSIBlockMarkLst)
                        {
                            wr.WriteLine("{0}", offset);
                        }
                        wr.Close();
                    }
                    file = null;
                }
                catch
                {
                }
            }
        }    
        private bool validateStrongBC()
        {
            return true;
        }

        /// <summary>
        /// Reads p_iSize bytes from the current position of m_BinaryReader and replaces each byte
        /// in place with its entry in m_arrCompressibleEncryption. On success it returns true and
        /// exposes the decoded bytes through a MemoryStream and a BinaryReader that start at offset
        /// 0. On a rejected size or an exception it returns false with all three outputs set to
        /// null.
        /// </summary>
        private bool compressibleDecryption(int p_iSize, out byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            try
            {
                int i, j, mod;

                // Sizes are accepted only in 1..8180. A zero or negative size, which
                // validateCompressibleBC produces when a marker lies at or past the end of the
                // file, is refused before anything is read.
                if (p_iSize > 0 && p_iSize <= 8180)
                {
                    // ReadBytes advances the shared file stream by the number of bytes it returns.
                    // Near the end of the file it can return fewer than p_iSize bytes, and the
                    // indexing below then throws, which the catch turns into a logged false.
                    p_byteBuffer = m_BinaryReader.ReadBytes(p_iSize);
                }
                else
                {
                    // C# requires every out parameter to be assigned before returning, so each
                    // failure path nulls all three.
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }

                
                // Together the two loops visit each of the p_iSize bytes once, in runs of 512. A
                // final partial run is bounded by the (i + j) < p_iSize test, so for a size of
                // 1000 the runs cover 0..511 and 512..999.
                for (i = 0; i < p_iSize; i += 512)
                {
                    for (j = 0; j < 512 && (i + j) < p_iSize; j++)
                    {
                        // A byte value is always below 512, so mod equals the byte itself, and the
                        // table is indexed directly by the encoded value.
                        mod = p_byteBuffer[i + j] % 512;
                        p_byteBuffer[i + j] = m_arrCompressibleEncryption[mod];
                    }
                }

                // The stream wraps the buffer that was decoded in place, so the caller's buffer,
                // stream and reader all see the same bytes.
                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                return true;
            }
            catch (Exception er)
            {
                // Any failure is logged at Fatal level and reported as false, so callers treat it
                // the same as a rejected size.
                m_objLogFile.Fatal("compressibleDecryption : Exception decrypting compressible decrypion; Exception : " + er.Message);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;
            }
            
        }

        /// <summary>
        /// Decodes p_iSize bytes read from the current position of m_BinaryReader, one byte at a
        /// time, using a key that depends on the byte's index. It has the same size limits, the
        /// same outputs and the same failure contract as compressibleDecryption.
        /// </summary>
        private bool strongDecryption(int p_iSize, out byte[] p_byteBuffer, out Stream p_strm, out BinaryReader p_arrayBinReader)
        {
            try
            {
                int i = 0;
                // The 16-bit counter is the byte index. Its low byte (lowKey) and high byte (highKey) key
                // each step. Sizes are capped at 8180, so the counter never wraps. For example, at
                // index 300 (0x012C), lowKey = 0x2C and highKey = 0x01.
                UInt16 counter = 0;
                byte bnew, highKey, lowKey;

                counter = 0;
                // The same 1..8180 bound as the compressible path. Together with the 16-bit
                // counter, it keeps the high key at 0x1F or below.
                if (p_iSize > 0 && p_iSize <= 8180)
                {
                    p_byteBuffer = m_BinaryReader.ReadBytes(p_iSize);
                }
                else
                {
                    p_byteBuffer = null;
                    p_strm = null;
                    p_arrayBinReader = null;
                    return false;
                }


                // The seven steps run in a fixed order: add lowKey, substitute through table 1,
                // add highKey, substitute through table 2, subtract highKey, substitute through
                // the compressible table, subtract lowKey. Reordering any of them changes the
                // output.
                for (i = 0; i < p_iSize; i++)
                {
                    lowKey = (byte)(counter & 0xff);
                    highKey = (byte)((counter & 0xff00) >> 8);
                    bnew = p_byteBuffer[i];

                    /// step4
                    bnew += lowKey;

                    //step3
                    bnew = m_arrHighEncryption1[bnew];

                    // All the additions and subtractions are on byte values and wrap modulo 256.
                    // For example, 0xF0 plus a lowKey of 0x2C gives 0x1C, which then indexes the
                    // next table.
                    bnew += highKey;
                    bnew = m_arrHighEncryption2[bnew];

                    //step 2
                    bnew -= highKey;
                    // The compressible table from compressibleDecryption is reused here as the
                    // third substitution.
                    bnew = m_arrCompressibleEncryption[bnew];

                    //step 1
                    bnew -= lowKey;

                    // The decoded byte overwrites the encoded one, so the buffer holds only
                    // decoded data once the loop ends.
                    p_byteBuffer[i] = bnew;

                    // The counter advances once per byte, so the key for byte i is derived from i
                    // alone and not from earlier data.
                    counter++;

                }


                p_strm = new MemoryStream(p_byteBuffer);
                p_arrayBinReader = new BinaryReader(p_strm);
                return true;
            }
            catch (Exception er)
            {
                m_objLogFile.Fatal("strongDecryption : Exception decrypting Strong decrypion; Exception : " + er.Message);
                p_byteBuffer = null;
                p_strm = null;
                p_arrayBinReader = null;
                return false;
            }
            
        }

        /// <summary>
        /// Walks m_arrBCTabCompMarkLst and keeps only offsets whose bytes, starting 2 bytes before
        /// the marker and once decoded, form a consistent block. The checks are: a header offset to
        /// a record table, a record count, a sentinel equal to that offset or one less, a raw
        /// trailer whose size field matches the computed data length, and record entries that stay
        /// within the header offset. Each surviving marker becomes a BCCompType GenericItem merged
        /// into m_genericItemsDictList by trailer id. Returns false when stopped or on an outer
        /// exception, and true otherwise.
        /// </summary>
        private bool validateCompressibleBC()
        {
            int NoOfRecords = 0, offset_item = 0, offset_ref = 0, value_ref = 0, blockSize = 0, minvalid = 0;
            long a = 0, b = 0, c = 0, d = 0;
            int i = 0, validcount = 0, totalcount = 0;
            long localpos = 0;
            bool rejected = false;
            byte[] buffer = null;
            Stream BCS = null;
            BinaryReader BCR = null;

            byte[] buffer1 = null;
            Stream BCS1 = null;
            BinaryReader BCR1 = null;
            
            try
            {
                // The starting count is recorded so the closing log line can report how many
                // markers were rejected.
                totalcount = m_arrBCTabCompMarkLst.Count;
                // Iterating from the end lets RemoveAt(j) drop the current entry without shifting
                // the indices still to be visited.
                for (int j = m_arrBCTabCompMarkLst.Count - 1; j >= 0; j--)
                {
                    // When m_StopFlag is set, the method stops at once and returns false. Markers
                    // already checked stay pruned and registered, and the rest are left unchecked.
                    if (m_StopFlag == true)
                    {
                        return false;
                    }

                    try
                    {
                        // The block starts 2 bytes before the marker, so a marker below 2 cannot
                        // have a block in front of it and is dropped.
                        if ((long)(m_arrBCTabCompMarkLst[j]) - 2 < 0)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        //Clear the variables. Start from the beginning
                        buffer = null;
                        BCS = null;
                        BCR = null;

                        buffer1 = null;
                        BCS1 = null;
                        BCR1 = null;


                        //position the stream on the correct position.
                        m_fileStream.Position = (long)(m_arrBCTabCompMarkLst[j]) - 2;

                        //Get the maximum size that we need to go through to be able to verify the 
                        //correctness of the BC.
                        //Maximum size can be 8180(since the array is the decompressed array)
                        localpos = (((long)(m_arrBCTabCompMarkLst[j]) + 8180) < m_fileStream.Length) ? 8180: (m_fileStream.Length - (long)(m_arrBCTabCompMarkLst[j]));

                        //Decrypt over here and then continue with the flow of the reading.
                        if (compressibleDecryption((int)localpos, out buffer, out BCS, out BCR) == false)
                        {
                            // Reached when the window size is outside 1..8180, for example when
                            // the marker sits at or past the end of the file and localpos is zero
                            // or negative, or when decoding throws.
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        //Clear the variables. Start from the begining.
                        offset_item = 0;
                        offset_ref = 0;
                        blockSize = 0;
                        minvalid = 0;

                        a = 0;
                        d = 0;

                        value_ref = 0;
                        c = 0;
                        b = 0;

                        NoOfRecords = 0;
                        
                        // All structure offsets below are relative to the start of the decoded
                        // window, which is 2 bytes before the marker.
                        BCS.Position = 0;

                        // The first Int16 is the offset of the record table. It must leave at
                        // least 8 bytes of the window after itself, so with localpos 8180 the
                        // largest accepted value is 8172.
                        offset_item = BCR.ReadInt16();
                        ///check for offset to cluster list within the block
                        if (offset_item < 0 || offset_item > (localpos - 2 - 6))
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        //this is to read next 2 bytes i.e number of item in cluster
                        BCS.Position = offset_item;
                        // The stored count must be at least 1 and must fit, as 2-byte entries, in
                        // the bytes after offset_item. The 2 added below are extra entries that
                        // belong to the table, so the count that is used is the stored count plus
                        // 2.
                        NoOfRecords = BCR.ReadInt16();

                        //Check for the number of records.
                        if (NoOfRecords < 1 || NoOfRecords > (localpos - offset_item) / 2)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        //actually the item number does not specify the actual number of items 
                        NoOfRecords += 2;


                        ///now we will travel about the matrix one by one starting with row wise
                        ///and then to column wise
                        ///we do not need to correct the hastable of XXBTree there is no hastable for XXBTree

                        offset_ref = NoOfRecords * 2;
                        // With offset_item 200 and a stored count of 4, NoOfRecords becomes 6 and
                        // offset_ref 12, so value_ref is 212: the 2-byte slot just past the table
                        // entries.
                        value_ref = offset_item + offset_ref;

                        // The slot must lie inside the decoded window before it is read as the
                        // sentinel.
                        if (value_ref < 0 || value_ref > localpos)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }


                        //get past the last element ie blank one and get the start of data
                        // VALUE_REF Values is the offset of the Block starts
                        c = (value_ref + 2);
                        // a is the number of 64-byte units needed for the data plus a 16-byte
                        // trailer, rounded up. Continuing the example, c = 214, c + 16 = 230, 230
                        // / 64 = 3 with remainder 38, so a = 4.
                        a = (c + 16) / 64 + (((c + 16) % 64) == 0 ? 0 : 1);
                        // d is where the 16-byte trailer starts, at the end of the a*64-byte
                        // block. For a = 4 it is 256 - 16 = 240.
                        d = (a * 64) - 16;

                        BCS.Position = value_ref;
                        // The sentinel after the table must equal offset_item or offset_item - 1.
                        // Any other value means the structure read so far is not a block.
                        minvalid = BCR.ReadInt16(); // This is required to check for the validity near to ndb header

                        if (minvalid != (offset_item - 1) && minvalid != offset_item)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        // The trailer is read from the raw, undecoded file bytes: a second read of
                        // d + 16 bytes starting at the same marker minus 2.
                        m_fileStream.Position = (long)(m_arrBCTabCompMarkLst[j]) - 2;
                        buffer1 = m_BinaryReader.ReadBytes((int)d + 16);

                        // A short read means the computed block would run past the end of the
                        // file, so the marker is dropped.
                        if (buffer1.Length != d + 16)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        BCS1 = new MemoryStream(buffer1);
                        if (BCS1 == null)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }
                        BCR1 = new BinaryReader(BCS1);
                        if (BCR1 == null)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        // The first trailer layout tried holds a 16-bit size at d and a 64-bit id
                        // at d + 8. In the example, the Int16 at 240 must equal 214.
                        BCS1.Position = d;
                        blockSize = BCR1.ReadInt16();

                        BCS1.Position = d + 8;
                        b = BCR1.ReadInt64();

                        // If the first layout doesn't match, a second one is tried: a 16-bit size
                        // at d + 4 and a 32-bit id at d + 8. That id is widened into b.
                        if (blockSize == 0 || blockSize != c)
                        {
                            BCS1.Position = d + 4;
                            blockSize = BCR1.ReadInt16();

                            BCS1.Position = d + 8;
                            b = BCR1.ReadInt32();
                        }

                        // After both layouts have been tried, the size must still equal c, the
                        // byte count of the data that precedes the trailer.
                        if (blockSize != c)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        ///since this stage has been travelled this must be XXBTree else it is XXHTree
                        ///now go to actual item position and travel the NoOfRecord times to find the allocated space of the item
                        ///also get the column index of the item for incrementing the item count

                        BCS.Position = offset_item + 2;
                        // The record entries start just after the count. Reading NoOfRecords of
                        // them ends at value_ref, so the last value read is the sentinel already
                        // checked above.
                        rejected = false;

                        // Every entry must be an offset between 0 and offset_item. The first one
                        // outside that range rejects the whole marker.
                        for (i = 0; i < NoOfRecords; i++)
                        {
                            ///calculate the offset of the next allocated space
                            value_ref = BCR.ReadInt16();

                            ///check for valid offset to the next allocated space
                            if ((value_ref < 0) || (value_ref > offset_item))
                            {
                                rejected = true;
                                break;
                            }
                        }
                        //reject this node
                        if (rejected)
                        {
                            m_arrBCTabCompMarkLst.RemoveAt(j);
                            continue;
                        }

                        // The node records where the block starts (marker - 2), the id from the
                        // trailer, its type and the size read from the trailer.
                        GenericItem newChildNode = new GenericItem();

                        //The file offset starts 2 index prior to the actual marker
                        newChildNode.FileOffset = (long)m_arrBCTabCompMarkLst[j] - 2;
                        newChildNode.Id = b;
                        newChildNode.itemType = BlockType.BCCompType;
                        newChildNode.size = blockSize;

                        GenericItem objTmpGenericItem;

                        // Markers that share an id are grouped under one dictionary entry. The
                        // first one seen becomes the top-level item, and later distinct ones
                        // become its child nodes.
                        if (m_genericItemsDictList.TryGetValue(b, out objTmpGenericItem) == true)
                        {
                            // A block counts as already known when the top-level item or any of
                            // its children has the same file offset and size. This keeps repeated
                            // markers for the same block from producing duplicate children.
                            bool nodeExists = objTmpGenericItem.FileOffset == newChildNode.FileOffset && objTmpGenericItem.size == newChildNode.size;
                            if (objTmpGenericItem.ChildNodes != null)
                            {
                                foreach (GenericItem g in objTmpGenericItem.ChildNodes)
                                {
                                    if (g.FileOffset == newChildNode.FileOffset && g.size == newChildNode.size)
                                    {
                                        nodeExists = true;
                                        break;
                                    }
                                }
                            }

                            if (nodeExists == false)
                            {
                                if (objTmpGenericItem.ChildNodes == null)
                                {
                                    objTmpGenericItem.ChildNodes = new ArrayList();
                                }
                                objTmpGenericItem.ChildNodes.Add(newChildNode);
                            }
                        }
                        else
                        {
                            // TryGetValue has just failed for this id, so Add cannot hit a
                            // duplicate key.
                            m_genericItemsDictList.Add(newChildNode.Id, newChildNode);
                        }
                    }
                    catch (Exception )
                    {
                        // Any exception for a single marker drops only that marker, and the loop
                        // goes on. This includes reading past the end of the in-memory buffers,
                        // where BinaryReader throws.
                        m_arrBCTabCompMarkLst.RemoveAt(j);
                    }
                }
                // The log line reports the starting count, the surviving count and their
                // difference as rejected markers.
                validcount = m_arrBCTabCompMarkLst.Count;
                m_objLogFile.Info("validateCompressibleBC : Compressible BC markers verified successfully; Initial Count = " + totalcount.ToString() + " Final Count = " + validcount.ToString() + " Rejected Node = " + (totalcount - validcount).ToString());
            }
            catch (Exception err)
            {
                // Only failures outside the per-marker try reach this point. They end validation
                // early with false, and markers not yet visited stay in the list.
                m_objLogFile.Fatal("validateCompressibleBC : Exception validating compressible BC marker object; Exception : " + err.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same structural checks as validateCompressibleBC to m_arrBCTabNormalMarkLst,
        /// but on undecoded bytes and with a single buffer that serves for both the structure and
        /// the trailer. Only the layout with a 16-bit size at d and a 64-bit id at d + 8 is
        /// accepted. Surviving markers become BCNorType GenericItems merged by id into
        /// m_genericItemsDictList.
        /// </summary>
        private bool validateNormalBC()
        {
            int nTypeId = 0, NoOfRecords = 0, offset_item = 0, value_ref = 0, blockSize = 0, minvalid = 0;
            long a = 0, b = 0, c = 0, d = 0;
            int i = 0, validcount=0, totalcount=0 ;

            bool rejected = false;
            byte[] buffer = null;
            Stream BCS = null;
            BinaryReader BCR = null;

            try
            {
                totalcount = m_arrBCTabNormalMarkLst.Count;
                //Loop through each node and validate the normal BC object.
                for (int j = m_arrBCTabNormalMarkLst.Count - 1; j >= 0; j--)
                {
                    if (m_StopFlag == true)
                    {
                        return false;
                    }

                    try
                    {
                        //Pre requisite to validate BC
                        buffer = null;
                        BCS = null;
                        BCR = null;

                        offset_item = 0;
                        nTypeId = 0;
                        blockSize = 0;
                        minvalid = 0;

                        a = 0;
                        d = 0;

                        value_ref = 0;
                        c = 0;
                        b = 0;

                        NoOfRecords = 0;


                        // A marker below 2 has no room for the 2 bytes that precede it in the
                        // block, so it is removed.
                        if ((long)(m_arrBCTabNormalMarkLst[j]) - 2 < 0)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        m_fileStream.Position = (long)(m_arrBCTabNormalMarkLst[j]) - 2;

                        // The window is 8192 bytes, or the bytes from the marker to the end of the
                        // file. For a marker at 1000 in a 5000-byte file, d = 4000, read starting
                        // at offset 998.
                        d = (((long)(m_arrBCTabNormalMarkLst[j]) + 8192) < m_fileStream.Length) ? 8192 : (m_fileStream.Length - (long)(m_arrBCTabNormalMarkLst[j]));

                        // d is reused later for the trailer position, so this window length is
                        // only needed until the checks before the trailer computation.
                        buffer = m_BinaryReader.ReadBytes((int)d);

                        // A short read means the window could not be filled from the file, so the
                        // marker is dropped.
                        if (buffer.Length != d)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        BCS = new MemoryStream(buffer);

                        //Initilizing the Start Point
                        if (BCS == null)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        BCR = new BinaryReader(BCS);

                        if (BCR == null)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        BCS.Position = 0;

                        // The record-table offset must leave at least 8 bytes of the window after
                        // it. For d = 8192, that caps it at 8184.
                        offset_item = BCR.ReadInt16();
                        ///check for offset to cluster list within the block
                        if (offset_item < 0 || offset_item > (d - 2 - 6))
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        //this is to read next 2 bytes i.e number of item in cluster
                        BCS.Position = offset_item;
                        // The stored count must be 1 or more and must fit in the rest of the
                        // window as 2-byte entries. The 2 added below are extra table entries.
                        NoOfRecords = BCR.ReadInt16();

                        ///check for valid number of record
                        if (NoOfRecords < 1 || NoOfRecords > (d - offset_item) / 2)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        //actually the item number does not specify the actual number of items 
                        NoOfRecords += 2;

                        // nTypeId is the byte length of the table entries. For offset_item 100 and
                        // a stored count of 3, it is (3 + 2) * 2 = 10, so value_ref = 110.
                        nTypeId = NoOfRecords * 2;
                        // VALUE_REF Values is the offset of the Block starts
                        value_ref = offset_item + nTypeId;

                        ///sanity check for invalid locaiton of TypeId
                        if (value_ref < 0 || value_ref > d)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        // Value_Ref contains the 2 byte offset to the allocation list in this block
                        BCS.Position = value_ref;
                        // The sentinel after the entries must be offset_item or offset_item - 1,
                        // or the marker is rejected.
                        minvalid = BCR.ReadInt16(); // This is required to check for the validity near to ndb header

                        if (minvalid != (offset_item - 1) && minvalid != offset_item)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        //this return value is the ptr offset for the BT value in the file based on the next avl data at end of the block
                        c = value_ref + 2;
                        // Continuing the example, c = 112 and c + 16 = 128, which is exactly two
                        // 64-byte units, so a = 2 and the trailer starts at d = 112.
                        a = (c + 16) / 64 + (((c + 16) % 64) == 0 ? 0 : 1);
                        d = (a * 64) - 16;

                        BCS.Position = d;
                        // The trailer's Int16 size must equal c. In the example, the value at
                        // offset 112 must be 112. A d beyond the buffer throws, and the per-marker
                        // catch removes the marker.
                        blockSize = BCR.ReadInt16();
                        if (blockSize != c)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        BCS.Position = d + 8;
                        // The 64-bit id at trailer offset 8 becomes the dictionary key for this
                        // block.
                        b = BCR.ReadInt64();


                        ///since this stage has been travelled this must be XXBTree else it is XXHTree
                        ///now go to actual item position and travel the NoOfRecord times to find the allocated space of the item
                        ///also get the column index of the item for incrementing the item count

                        BCS.Position = offset_item + 2;
                        rejected = false;
                        // Each table entry must lie in 0..offset_item. The last one read is the
                        // sentinel at value_ref.
                        for (i = 0; i < NoOfRecords; i++)
                        {
                            ///calculate the offset of the next allocated space
                            value_ref = BCR.ReadInt16();

                            ///check for valid offset to the next allocated space
                            if (value_ref < 0 || value_ref > offset_item)
                            {
                                rejected = true;
                                break;
                            }
                        }

                        //reject this node
                        if (rejected)
                        {
                            m_arrBCTabNormalMarkLst.RemoveAt(j);
                            continue;
                        }

                        GenericItem newChildNode = new GenericItem();

                        //The file offset starts 2 index prior to the actual marker
                        newChildNode.FileOffset = (long)m_arrBCTabNormalMarkLst[j] - 2;
                        newChildNode.Id = b;
                        newChildNode.itemType = BlockType.BCNorType;
                        newChildNode.size = blockSize;

                        GenericItem objTmpGenericItem;

                        // Same merge as in the compressible path: a new offset and size pair under
                        // an existing id is added as a child, an exact repeat is ignored, and an
                        // unseen id becomes a top-level entry.
                        if (m_genericItemsDictList.TryGetValue(b, out objTmpGenericItem) == true)
                        {
                            bool nodeExists = objTmpGenericItem.FileOffset == newChildNode.FileOffset && objTmpGenericItem.size == newChildNode.size;
                            if (objTmpGenericItem.ChildNodes != null)
                            {
                                foreach (GenericItem g in objTmpGenericItem.ChildNodes)
                                {
                                    if (g.FileOffset == newChildNode.FileOffset && g.size == newChildNode.size)
                                    {
                                        nodeExists = true;
                                        break;
                                    }
                                }
                            }

                            if (nodeExists == false)
                            {
                                if (objTmpGenericItem.ChildNodes == null)
                                {
                                    objTmpGenericItem.ChildNodes = new ArrayList();
                                }
                                objTmpGenericItem.ChildNodes.Add(newChildNode);
                            }
                        }
                        else
                        {
                            m_genericItemsDictList.Add(newChildNode.Id, newChildNode);
                        }

                    }
                    catch (Exception )
                    {
                        // A per-marker exception removes only that marker and leaves the rest of
                        // the pass running.
                        m_arrBCTabNormalMarkLst.RemoveAt(j);
                    }
                }

                // Same summary logging as the compressible validation, computed from the list
                // after pruning.
                validcount = m_arrBCTabNormalMarkLst.Count;
                m_objLogFile.Info("validateNormalBC : Normal BC markers verified successfully; Initial Count = " + totalcount.ToString() + " Final Count = " + validcount.ToString() + " Rejected Node = " + (totalcount - validcount).ToString());

            }
            catch (Exception err)
            {
                m_objLogFile.Fatal("validateNormalBC : Exception validating  Normal BC marker object; Exception : " + err.Message);
                return false;
            }

            return true;
        }

        private bool validatePMapNode()
        {
            return true;
        }

        private bool validateAMapNode()
        {
            return true;
        }

        /// <summary>
        /// Reads up to p_DNode.ItemCount descriptor entries of 32 bytes each from the current
        /// position of p_binReader. Each entry holds an Int64 Id, DescID and ListID, followed by an
        /// Int32 ParentID and Unknown2. Entries that pass the filter are merged into
        /// p_DictionaryList by Id. Returns false on a missing argument, a count outside 0..20, or a
        /// read failure. Entries added before a failure stay in the dictionary.
        /// </summary>
        private bool readDescLeafNode(Dictionary<long, BTreeDescLeafNode> p_DictionaryList, BtreeDescNode p_DNode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            BTreeDescLeafNode tempLeaf = new BTreeDescLeafNode();
            BTreeDescLeafNode BTemp = null;

            // p_DNode itself is not checked here, so callers must pass a non-null node.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }

            // A node holds at most 20 entries, so a count outside 0..20 is treated as corrupt
            // before anything is read.
            if (p_DNode.ItemCount < 0 || p_DNode.ItemCount > 20)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }

            try
            {
                for (int k = 0; k < 20 && k < p_DNode.ItemCount; k++)
                {
                    BTreeDescLeafNode item = new BTreeDescLeafNode();
                    // The offset is captured before the five reads, so it points at the start of
                    // this 32-byte entry in p_fileStrm.
                    item.FileOffset = p_fileStrm.Position;
                    item.Id = p_binReader.ReadInt64();
                    item.DescID = p_binReader.ReadInt64();
                    item.ListID = p_binReader.ReadInt64();
                    item.ParentID = p_binReader.ReadInt32();
                    item.Unknown2 = p_binReader.ReadInt32();
                    item.ChildNodes = null;

                    // Masking with long.MaxValue - 1 clears both the sign bit and the lowest bit.
                    // A DescID of 0x25 with its top bit set becomes 0x24.
                    item.DescID &= long.MaxValue - 1;
                    item.ListID &= long.MaxValue - 1;

                    // Entries with an Id below 33, a DescID below 4 or a negative ParentID are
                    // skipped. Their 32 bytes have still been consumed, so the next entry stays
                    // aligned.
                    if (item.Id >= 33 && item.DescID >= 4 && item.ListID >= 0 && item.ParentID >= 0)
                    {
                        // For an Id already present, the new entry is compared with the stored
                        // one, and the outcome decides whether it is ignored, added as a child, or
                        // swapped in.
                        if (p_DictionaryList.TryGetValue(item.Id, out tempLeaf) == true)
                        {
                            bool itemExists = false;
                            bool haveTwoItems = false;
                            // An entry is a repeat when DescID, ListID and ParentID all match.
                            // FileOffset and Unknown2 are not part of that comparison.
                            if (tempLeaf.DescID == item.DescID && tempLeaf.ListID == item.ListID && tempLeaf.ParentID == item.ParentID)
                            {
                                itemExists = true;
                            }
                            // When the new entry has the larger DescID, its fields are copied into
                            // BTemp first. The swap below overwrites item before it updates
                            // tempLeaf, so without this copy the new values would be lost.
                            if (tempLeaf.DescID < item.DescID)
                            {
                                //swap and check for childnodes also
                                BTemp = new BTreeDescLeafNode();
                                BTemp.DescID = item.DescID;
                                BTemp.ListID = item.ListID;
                                BTemp.ParentID = item.ParentID;
                                BTemp.FileOffset = item.FileOffset;
                                BTemp.Unknown2 = item.Unknown2;
                                haveTwoItems = true;
                            }

                            // A match is also looked for among the existing children, so an entry
                            // that was pushed down earlier is not added a second time.
                            if (itemExists == false && tempLeaf.ChildNodes != null)
                            {
                                //check stage 2 child nodes for the desclnodes
                                foreach (BTreeDescLeafNode g in tempLeaf.ChildNodes)
                                {
                                    if (g.DescID == item.DescID && g.ListID == item.ListID && g.ParentID == item.ParentID)
                                    {
                                        itemExists = true;
                                        break;
                                    }
                                }
                            }

                            if (itemExists == false)
                            {
                                // In a swap, the top-level entry takes the new, larger-DescID
                                // fields and the previous top-level fields move into item, which
                                // is then stored as a child. Within these merges, the top-level
                                // entry for an Id keeps the largest DescID recorded for that Id.
                                if (haveTwoItems == true && BTemp != null)
                                {
                                    item.DescID = tempLeaf.DescID;
                                    item.ListID = tempLeaf.ListID;
                                    item.ParentID = tempLeaf.ParentID;
                                    item.FileOffset = tempLeaf.FileOffset;
                                    item.Unknown2 = tempLeaf.Unknown2;

                                    tempLeaf.DescID = BTemp.DescID;
                                    tempLeaf.ListID = BTemp.ListID;
                                    tempLeaf.ParentID = BTemp.ParentID;
                                    tempLeaf.FileOffset = BTemp.FileOffset;
                                    tempLeaf.Unknown2 = BTemp.Unknown2;
                                }
                                // The child list is created only when the first distinct duplicate
                                // arrives, so entries without duplicates keep ChildNodes null.
                                if (tempLeaf.ChildNodes == null)
                                {
                                    tempLeaf.ChildNodes = new ArrayList();
                                }
                                tempLeaf.ChildNodes.Add(item);
                            }
                        }
                        else
                        {
                            // This Id is not yet a key, so Add cannot throw. A duplicate later in
                            // the same node goes through the TryGetValue branch above instead.
                            p_DictionaryList.Add(item.Id, item);
                        }
                    }
                }

                // Returns true even if every entry was filtered out and nothing was added.
                return true;

            }
            catch (Exception er)
            {
                // A short read or any other exception stops the loop. Entries merged before the
                // failure are kept, and false is returned.
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + er.Message);
                return false;
            }
        }
        #endregion Internal Methods
    }
}
