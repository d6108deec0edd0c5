/*
 * Turns raw blocks of the open file into decoded byte pages, and checks each page's header and
 * index table before a message item keeps it. getEncryptionType classifies a block from its first
 * eight bytes into a numeric code. decryptNodePageSimple reads Size bytes at the block's offset
 * and decodes them by that code; decryptNodePage appends the result to the item's ByteArrPages,
 * and readListArrayBlock joins several looked-up blocks into one page. readPageMetaData then
 * parses a stored page, found by its index in ByteArrPages, and appends its table to PDataPages.
 * Methods that read the file first position the shared m_fileStream cursor, so each call leaves it
 * moved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using PrinoVex.Recovery.Email;
using log4net;
using log4net.Appender;
using log4net.Layout;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region page recovery functions

        /// <summary>
        /// Validates page p_iPageIndex of p_contItemObj.ByteArrPages and, on success, appends its
        /// parsed index table to PDataPages and returns true. An out-of-range index, a bad table or
        /// an exception gives false, and nothing is appended. The header layout read here is: bytes
        /// 0-1 the index offset, 2-3 the page type, 4-7 a reference value. At the index offset sit
        /// a 2-byte count, 2 skipped bytes, then count+1 two-byte record offsets.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readPageMetaData(int p_iPageIndex, ref MessageItem p_contItemObj)
        {
            int iIndexArrayValue = 0;
            int iMinIndexValue = 0;
            int iIndexOffsetValue = 0;
            int iTypeValue = 0;
            int iRefValue = 0;
            int iMapPageNo = 0;
            int iMapRecordNo = 0;

            byte[] arrPage = null;
            Stream objMemoryStream = null;
            BinaryReader objMemoryBinaryReader = null;

            try
            {
                // Checked before indexing, so a bad index returns false instead of throwing into
                // the catch.
                if (p_iPageIndex < 0 || p_iPageIndex >= p_contItemObj.ByteArrPages.Count)
                    return false;
                arrPage = (byte[])p_contItemObj.ByteArrPages[p_iPageIndex];
                objMemoryStream = new MemoryStream(arrPage);
                objMemoryBinaryReader = new BinaryReader(objMemoryStream);
                // A null entry makes the MemoryStream constructor throw, which the catch turns
                // into false. A page under 8 bytes cannot hold the header read below.
                if (arrPage != null && arrPage.Length < 8)
                    //to assure that there is a least one index record
                    return false;
                MessageItem.PageData objPageData = new MessageItem.PageData();
                objMemoryStream.Seek(0, SeekOrigin.Begin);
                objMemoryBinaryReader.ReadByte();
                objMemoryBinaryReader.ReadByte();
                objMemoryStream.Seek(0, SeekOrigin.Begin);

                // The 16-bit value is narrowed to short, so an offset of 0x8000 or more turns
                // negative and fails the range test below; for example, 0x9000 becomes -28672.
                objPageData.IndexOffset = (short)(objMemoryBinaryReader.ReadUInt16() & 0xFFFF);
                iIndexOffsetValue = objPageData.IndexOffset;

                iTypeValue = objMemoryBinaryReader.ReadUInt16() & 0xFFFF;
                iRefValue = objMemoryBinaryReader.ReadInt32();

                //read index count
                if (objPageData.IndexOffset >= 0 && objPageData.IndexOffset < arrPage.Length - 1 - 2)
                {
                    // The bound Length - 3 keeps the two-byte count inside the page; for example,
                    // a 4096-byte page allows offsets up to 4092.
                    objMemoryStream.Seek(objPageData.IndexOffset, SeekOrigin.Begin);
                    // Narrowed to short like the offset; this count decides how many record
                    // offsets are read below.
                    objPageData.IndexCount = (short)(objMemoryBinaryReader.ReadInt16() & 0xFFFF);
                }
                else
                {
                    return false;
                }
                // Slot 0 holds 0, the start of the page, so a record slot number taken from a
                // reference value indexes IndexArray directly.
                objPageData.IndexArray = new ArrayList();

                //added indexArray entry
                if (objPageData.IndexOffset + 4 < arrPage.Length)
                {
                    // Skips the two count bytes and two more bytes to reach the first record
                    // offset.
                    objMemoryStream.Seek(objPageData.IndexOffset + 4, SeekOrigin.Begin);
                    objPageData.IndexArray.Add(0);//0 for base Index if is read later further
                }
                else
                    return false;
                // Reads IndexCount+1 offsets, and the last one must match the index offset, as
                // checked below. The loop stops early if the page runs out, which leaves the array
                // short.
                for (int iIndex = 1; iIndex < objPageData.IndexCount + 2; iIndex++)
                {
                    if (objMemoryStream.Position + 2 > objMemoryStream.Length)
                        break;
                    iIndexArrayValue = objMemoryBinaryReader.ReadInt16() & 0xFFFF;

                    if (iIndex == 1)
                        iMinIndexValue = iIndexArrayValue;
                    // The first offset is always taken. Later ones are taken only if positive, not
                    // past the index table and not smaller than the last one taken, so the offsets
                    // must be non-decreasing. A rejected value is skipped, which makes the count
                    // test below fail.
                    if ((iIndexArrayValue > 0 && iIndexArrayValue <= objPageData.IndexOffset && iMinIndexValue <= iIndexArrayValue) || iIndex == 1)
                    {
                        iMinIndexValue = iIndexArrayValue;
                        objPageData.IndexArray.Add(iIndexArrayValue);
                    }
                }
                // Passes only when every read offset was accepted, giving IndexCount+1 read
                // offsets plus the base slot. Example: IndexOffset 256, IndexCount 2 and offsets
                // 12, 64, 256 give [0, 12, 64, 256]. The count is 4 = 2+2 and the last entry
                // equals IndexOffset, so the page is kept.
                if (objPageData.IndexArray.Count != (objPageData.IndexCount + 2))//1 for minIndex, 1 for base Index
                    return false;
                // The last offset may equal IndexOffset or be one less; any other value rejects
                // the page.
                if (objPageData.IndexOffset != ((int)objPageData.IndexArray[objPageData.IndexArray.Count - 1]))//last entry is BaseIndex
                    if (objPageData.IndexOffset != ((int)objPageData.IndexArray[objPageData.IndexArray.Count - 1]) + 1)//sometimes 1 bytes to big from file break
                        return false;

                // 48364 is 0xBCEC. For this type the header reference is split by readRefValue
                // into a page number and a record slot. The page is kept only if that slot lies on
                // this same page and begins with an 8-byte table header whose first byte is 0xB5.
                if (iTypeValue == 48364)//contact card page
                {
                    p_contItemObj.IndexOffset = iIndexOffsetValue;
                    p_contItemObj.Type = iTypeValue;
                    p_contItemObj.RefValue = iRefValue;
                    readRefValue(p_contItemObj.RefValue, ref iMapPageNo, ref iMapRecordNo);
                    // The table must lie on this page, in an existing IndexArray slot. Otherwise the
                    // page is rejected.
                    if (iMapPageNo == p_iPageIndex && iMapRecordNo >= 0 && iMapRecordNo < objPageData.IndexArray.Count)
                    {
                        // Jumps to the record's start. If it lies too close to the end of the
                        // page, the reads below throw and the catch returns false.
                        objMemoryStream.Position = (int)objPageData.IndexArray[iMapRecordNo];
                        #region read EntryInformationTable

                        // Four one-byte fields, then a 32-bit reference, are stored on the item's
                        // b5HeaderObj. They stay written even if the type test below rejects the
                        // page.
                        p_contItemObj.b5HeaderObj.Type = objMemoryBinaryReader.ReadByte();
                        p_contItemObj.b5HeaderObj.IdentifierSize = objMemoryBinaryReader.ReadByte();
                        p_contItemObj.b5HeaderObj.ValueSize = objMemoryBinaryReader.ReadByte();
                        p_contItemObj.b5HeaderObj.Level = objMemoryBinaryReader.ReadByte();
                        p_contItemObj.b5HeaderObj.RefValue = objMemoryBinaryReader.ReadInt32();

                        #endregion read EntryInformationTable
                    }
                    else
                        return false;
                    if (p_contItemObj.b5HeaderObj.Type != 0x00b5)
                        //if entry header table is not cb as struct table value then there is problem with contact card page
                        return false;
                    // The table header's own reference is split the same way, and its page and
                    // slot are stored on the item as MapPageNo and MapRecordNo.
                    readRefValue(p_contItemObj.b5HeaderObj.RefValue, ref iMapPageNo, ref iMapRecordNo);
                    p_contItemObj.MapPageNo = iMapPageNo;
                    p_contItemObj.MapRecordNo = iMapRecordNo;
                }
                // 0x7cec equals 31980. Property pages record the same header fields on the item as
                // contact-card pages, but face no table check here.
                if (iTypeValue == 0x7cec)//property page
                {
                    p_contItemObj.IndexOffset = iIndexOffsetValue;
                    p_contItemObj.Type = iTypeValue;
                    p_contItemObj.RefValue = iRefValue;
                    int iPropPageNo = 0;
                    int iPropRecordNo = 0;

                    readRefValue(iRefValue, ref iPropPageNo, ref iPropRecordNo);
                }
                // Reached by every page that passed the generic index checks, whatever its type,
                // so each successful call adds exactly one PDataPages entry.
                p_contItemObj.PDataPages.Add(objPageData);
                return true;
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal("readPageMetaData : Exception reading page Metadata(PageIndex,Contact'sFileOffset)=(" + p_iPageIndex.ToString() + "," + p_contItemObj.FileOffset.ToString() + "); Exception : " + exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes one block with decryptNodePageSimple and appends the bytes to ByteArrPages,
        /// where readPageMetaData later finds them by index. A block whose read length did not
        /// match its Size still succeeds here and appends an empty array, which readPageMetaData
        /// then rejects for being under 8 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool decryptNodePage(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            //try to recover a page from a node

            byte[] arrPage = null;

            try
            {
                if (!decryptNodePageSimple(p_iEncryption, p_IndexNodeObj, ref arrPage))
                    return false;

                p_contItemObj.ByteArrPages.Add(arrPage);
                return true;
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one page from a list block: an 8-byte header whose bytes 2-3 give an entry count,
        /// followed by that many 32-bit block ids. Each id is looked up in the shared
        /// m_uniqueIndexDictList, every block is decoded, and the results are concatenated into
        /// p_page. Returns false if an id is missing, a block fails or the code is not 0, 1 or 2.
        /// On p_contItemObj it only resets DescIDNodes to a new empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readListArrayBlock(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj, ref byte[] p_page)
        {
            BTreeIndexLeafNode indexNodeObjfound;
            ArrayList indexNodeSubGroup = null;
            int noOfIndexEntires = 0;
            long iVal = 0;
            int blockCount = 0;

            try
            {
                // Uses the shared file cursor. The header and all ids are read before any block is
                // decoded, because decryptNodePageSimple moves this same cursor to each block's
                // offset.
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);

                m_BinaryReader.ReadInt16();
                // The & 0xFFFF keeps the count in 0..65535, so it is never negative.
                noOfIndexEntires = m_BinaryReader.ReadInt16() & 0xFFFF;
                m_BinaryReader.ReadInt32();

                p_contItemObj.DescIDNodes = new ArrayList();
                indexNodeSubGroup = new ArrayList();

                for (blockCount = 0; blockCount < noOfIndexEntires; blockCount++)
                {
                    // An id whose 4 bytes end exactly at the end of the file is still read.
                    if ((m_BinaryReader.BaseStream.Position + 4) > m_BinaryReader.BaseStream.Length)
                        break;
                    iVal = 0;
                    indexNodeObjfound = new BTreeIndexLeafNode();
                    iVal = m_BinaryReader.ReadInt32();
                    // An id of zero or below, or one absent from the dictionary, ends the loop
                    // early. That leaves the group short, so the count check below fails.
                    if (iVal > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(iVal, out  indexNodeObjfound))
                        indexNodeSubGroup.Add(indexNodeObjfound);
                    else
                        break;
                }
                // With a count of 0 this passes, and the method returns true with an empty p_page.
                if (indexNodeSubGroup != null && indexNodeSubGroup.Count != noOfIndexEntires)
                    return false;

                // Only codes 0, 1 and 2 are allowed here, though decryptNodePageSimple also
                // accepts 8, 9 and 10.
                if (p_iEncryption != 1 && p_iEncryption != 2 && p_iEncryption != 0)
                    return false;
                if (noOfIndexEntires == indexNodeSubGroup.Count)
                {
                    ArrayList listpages = new ArrayList();
                    int totallen = 0;
                    byte[] arrPage = new byte[0];

                    foreach (BTreeIndexLeafNode objnode in indexNodeSubGroup)
                    {
                        // A block that fails to decode fails the whole page.
                        if (decryptNodePageSimple(p_iEncryption, objnode, ref arrPage))
                        {
                            // A block that came back empty after a length mismatch adds 0 bytes
                            // without failing.
                            listpages.Add(arrPage);
                            totallen += arrPage.Length;
                        }
                        else
                            return false;
                    }

                    // Blocks are laid end to end in id order. For example, decoded lengths 8176,
                    // 8176 and 100 give a 16452-byte page, with the second block at offset 8176
                    // and the third at 16352.
                    p_page = new byte[totallen];
                    int iTLen = 0;
                    for (int iPage = 0; iPage < listpages.Count; iPage++)
                    {
                        Array.Copy((byte[])listpages[iPage], 0, p_page, iTLen, ((byte[])listpages[iPage]).Length);
                        iTLen += ((byte[])listpages[iPage]).Length;
                    }

                    return true;
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exp.Message);
                return false;
            }
            return false;

        }

        /// <summary>
        /// Reads p_IndexNodeObj.Size bytes at its Offset through the shared file cursor and decodes
        /// them by code. Codes 0 and 8 copy the bytes raw, 1 and 9 use compressibleDecryption, and
        /// 2 and 10 use strongDecryption. Other codes, including 3, 4 and 7, which
        /// getEncryptionType can produce, return false. A result whose length differs from Size is
        /// swapped for an empty array, and the call still returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool decryptNodePageSimple(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref byte[] p_page)
        {
            Stream objTempDecompressedStream = null;
            BinaryReader objTempDecompressedBinaryReader = null;
            // Cleared first, so a rejected code returns with p_page null rather than with the
            // caller's previous array.
            p_page = null;
            try
            {
                if (p_iEncryption != 0 && p_iEncryption != 1 && p_iEncryption != 2 && p_iEncryption != 8 && p_iEncryption != 9 && p_iEncryption != 10)
                    return false;

                m_fileStream.Position = p_IndexNodeObj.Offset;

                if (p_iEncryption == 0 || p_iEncryption == 8)
                {
                    // BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead
                    // of throwing, so a block running past the end of the file is caught by the
                    // length test.
                    p_page = m_BinaryReader.ReadBytes((int)p_IndexNodeObj.Size);
                    if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                        p_page = new byte[0];
                }
                else if (p_iEncryption == 1 || p_iEncryption == 9)
                {
                    if (!compressibleDecryption(p_IndexNodeObj.Size, out p_page, out objTempDecompressedStream, out objTempDecompressedBinaryReader))
                        return false;
                    if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                        p_page = new byte[0];
                }
                else if (p_iEncryption == 2 || p_iEncryption == 10)
                {
                    if (!strongDecryption(p_IndexNodeObj.Size, out p_page, out objTempDecompressedStream, out objTempDecompressedBinaryReader))
                        return false;
                    if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
                        p_page = new byte[0];
                }
                return true;
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exp.Message);
                return false;
            }
        }

        #endregion page recovery

        #region recover support functions

        /// <summary>
        /// Classifies the block at p_IndexNodeObj.Offset from its first 8 bytes: a 16-bit node
        /// type, a second 16-bit field and a 32-bit size. Size ranges are tested first. A 0x0201 or
        /// 0x0101 block with a fitting size and an in-range second field gets 4 or 3 before that
        /// field is compared with page type values. The field then yields 0, 1, 8 or 9, and
        /// anything else yields 7. A read error logs, returns false and leaves p_iEncryption
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getEncryptionType(ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj)
        {
            //returns the type of encryption for encryption Type for particular offset

            int iNodeType = 0;
            int iEncdType = 0;
            long iNodeSize = 0;

            try
            {
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                m_BinaryReader.ReadByte();
                m_BinaryReader.ReadByte();
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                //reading assumed page 
                iNodeType = (int)(m_BinaryReader.ReadUInt16() & 0xFFFF);
                // Read from the same offset as the page type that readPageMetaData takes from a
                // decoded page; 48364 is 0xBCEC and 31980 is 0x7CEC.
                iEncdType = (int)(m_BinaryReader.ReadUInt16() & 0xFFFF);
                // Example: node type 0x0101, second field 3 and size 16352 give 3. The same block
                // with size 8000 fails both range tests, matches no field value and gives 7.
                iNodeSize = m_BinaryReader.ReadUInt32();

                //error , block 256 and > 1 , header part 513
                if (iNodeType == 0x0201 && iNodeSize > 8335420 && iNodeSize <= 4294967295 && iEncdType > 0 && iEncdType <= 515)
                    p_iEncryption = 4;
                //block part 257
                else if (iNodeType == 0x0101 && iNodeSize > 8180 && iNodeSize <= 8335420 && iEncdType > 0 && iEncdType <= 1019)
                    p_iEncryption = 3;
                else if (iEncdType == 48364)//contact card page encd page
                    p_iEncryption = 0;
                else if (iEncdType == 37887)//compressed encd page
                    p_iEncryption = 1;
                else if (iEncdType == 31980)// Property List encd page
                    p_iEncryption = 8;
                else if (iEncdType == 7423)//strong and compressed encd page
                    p_iEncryption = 9;
                else
                    p_iEncryption = 7;
                // Every branch above sets a code, so true means p_iEncryption was written.
                return true;
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal("getEncryptionType : Exception reading encryption type; Exception : " + exp.Message);
                return false;
            }
        }

        #endregion recover support functions

        #region marked items storage

        /// <summary>
        /// Writes three CSV dumps of the shared lookup dictionaries into a fixed debug folder on
        /// drive C, and does nothing when that folder is missing. Each file has its own try block
        /// whose errors are swallowed, so one failed dump does not stop the others. CreateText
        /// replaces any earlier file of the same name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void printNodeDetails()
        {
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook"))
            {
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Unique Index Nodes.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("btree_Index_leaf_node");
                    objWriter.WriteLine("Unique Node No,offset,size");

                    // For each entry, writes the key alone on one line, then key, offset and size,
                    // then one line per child prefixed with the parent's key.
                    foreach (KeyValuePair<long, BTreeIndexLeafNode> objKeyValue in m_uniqueIndexDictList)
                    {
                        objWriter.WriteLine("{0}", objKeyValue.Key);
                        objWriter.WriteLine("{0},{1},{2}", objKeyValue.Key, objKeyValue.Value.Offset, objKeyValue.Value.Size);

                        if (objKeyValue.Value.ChildNodes != null)
                            foreach (BTreeIndexLeafNode objChildNode in objKeyValue.Value.ChildNodes)
                                objWriter.WriteLine("{0},{1},{2}", objKeyValue.Key, objChildNode.Offset, objChildNode.Size);
                    }
                    // Closing the writer flushes the buffered rows to the file.
                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;
                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Unique desc Nodes.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("btree_desc_leaf_node");
                    objWriter.WriteLine("Unique Node No,desc_id,list_id,parent_id");

                    // Same layout as the index dump, but the rows carry the desc, list and parent
                    // ids instead of offset and size.
                    foreach (KeyValuePair<long, BTreeDescLeafNode> objKeyValue in m_uniqueDescDictList)
                    {
                        objWriter.WriteLine("{0}", objKeyValue.Key);
                        objWriter.WriteLine("{0},{1},{2},{3}", objKeyValue.Key, objKeyValue.Value.DescID, objKeyValue.Value.ListID, objKeyValue.Value.ParentID);

                        if (objKeyValue.Value.ChildNodes != null)
                            foreach (BTreeDescLeafNode objChildNode in objKeyValue.Value.ChildNodes)
                                objWriter.WriteLine("{0},{1},{2},{3}", objKeyValue.Key, objChildNode.DescID, objChildNode.ListID, objChildNode.ParentID);
                    }
                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;
                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Generic Items list.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("ID,file offset,ItemType,Size,No of Childs");

                    foreach (KeyValuePair<long, GenericItem> objKeyValue in m_genericItemsDictList)
                    {
                        objWriter.WriteLine("{0}", objKeyValue.Key);
                        // The last column counts children and is 0 when ChildNodes is null. Child
                        // rows follow with 0 in that column.
                        objWriter.WriteLine("{0},{1},{2},{3},{4}", objKeyValue.Value.Id, objKeyValue.Value.FileOffset, objKeyValue.Value.itemType, objKeyValue.Value.size, objKeyValue.Value.ChildNodes != null ? objKeyValue.Value.ChildNodes.Count : 0);

                        if (objKeyValue.Value.ChildNodes != null)
                            foreach (GenericItem objChildNode in objKeyValue.Value.ChildNodes)
                                objWriter.WriteLine("{0},{1},{2},{3},{4}", objChildNode.Id, objChildNode.FileOffset, objChildNode.itemType, objChildNode.size, 0);
                    }

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;
                }
                catch (Exception exp)
                {
                }
            }
        }

        /// <summary>
        /// Writes each marker offset list to its own one-column CSV under the Markers subfolder of
        /// the debug folder, only when that subfolder exists. Each list has its own try block with
        /// errors swallowed, so a failure in one does not skip the rest. Every file starts with an
        /// offset header, then holds one value per line in the list's enumeration order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void printVerifiedMarkerDetails()
        {            
            if (Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook\Markers"))
            {
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrIndexMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    // Each element is read as a long, and a value that cannot be cast throws into
                    // the catch, ending only this file.
                    foreach (long endOffSet in m_arrIndexMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);
                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrDescMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrDescMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrAMapMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrAMapMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrPMapMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrPMapMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    // The three BCTab lists and then the three 7CTab lists follow the same
                    // pattern, one file each.
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrBCTabNormalMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrBCTabNormalMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrBCTabCompMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrBCTabCompMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrBCTabHighMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrBCTabHighMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arr7CTabNormalMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arr7CTabNormalMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arr7CTabCompMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arr7CTabCompMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arr7CTabHighMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arr7CTabHighMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    // The block marker lists finish the dump, again one file per list.
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrXBlockMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrXBlockMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrXXBlockMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrXXBlockMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrSLBlockMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrSLBlockMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
                try
                {
                    FileInfo objDescNodeFile = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Markers\Verified_m_arrSIBlockMarkLst.csv");
                    StreamWriter objWriter = objDescNodeFile.CreateText();
                    objWriter.WriteLine("offset");

                    foreach (long endOffSet in m_arrSIBlockMarkLst)
                        objWriter.WriteLine("{0}", endOffSet);

                    objWriter.Close();
                    objWriter = null;
                    objDescNodeFile = null;

                }
                catch (Exception exp)
                {
                }
            }
        }

        #endregion marked items storage
    }
}
