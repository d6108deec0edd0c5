/*
 * Reads the node-tree structures of a 64-bit personal-folder file. readTableContext takes one
 * subnode's page, reads its allocation table and table info header, and turns each fixed-width row
 * into a string-valued DataTable row keyed by property id in hex. The subnode readers walk leaf
 * and intermediate blocks and add resolved entries to a MessageItem's SLNodes and SINodes lists.
 * readXBlock and readXXBlock collect the data blocks behind a one-level or two-level block tree
 * into DescIDNodes and decrypt them into ByteArrPages. Only then do they call readPageMetaData for
 * each page and finally readMappingRecord. Each method resolves ids through m_uniqueIndexDictList,
 * the subnode and block readers share m_fileStream and m_BinaryReader, and failures are logged to
 * m_objLogFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using log4net;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region Read Table Context

        /// <summary>
        /// Read table context
        /// </summary>
        /// <param name="p_iEncryption">encryption type</param>
        /// <param name="childNode">child node object</param>
        /// <param name="p_dataTable">data table to fill oputput to</param>
        /// <returns>true if sucess, other wise false</returns>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readTableContext(int p_iEncryption, SubnodeLeafEntry childNode, out DataTable p_dataTable)
        {
            int iOffsetTCinfo = 0;
            int iSignture = 0;
            int IVal = 0, i = 0;
            byte[] bPages = null;
            Stream mStream = null;
            BinaryReader binReader = null;

            // p_dataTable gets an empty table before anything else, so every return path,
            // including the early true returns, hands back a non-null table.
            p_dataTable = new DataTable();

            BTreeIndexLeafNode dataNodeBTree;
            // A DescID of zero or below, or one not in m_uniqueIndexDictList, is not treated as an
            // error: the method falls through to the final return true with the empty table.
            if ((childNode.DescID > 0) && (m_uniqueIndexDictList.TryGetValue(childNode.DescID, out dataNodeBTree)))
            {
                bPages = null;
                mStream = null;
                binReader = null;
                // decryptNodePageSimple fills bPages with this node's page bytes. If it fails, the
                // whole table read fails before any stream is created.
                if (decryptNodePageSimple(p_iEncryption, dataNodeBTree, ref bPages) == false)
                {
                    return false;
                }
                mStream = new MemoryStream(bPages);
                binReader = new BinaryReader(mStream);
                // The header read next needs 8 bytes: two 16-bit values and one 32-bit value. A
                // shorter page fails rather than throwing at the read.
                if (bPages.Length < 8)
                {
                    return false;
                }
                mStream.Seek(0, SeekOrigin.Begin);
                //read  _HNID
                binReader.ReadByte();
                binReader.ReadByte();
                mStream.Seek(0, SeekOrigin.Begin);
                // The page header gives the allocation table offset, a signature and the reference
                // to the table info block, in that order.
                int iAllocTableOffset = binReader.ReadUInt16() & 0xFFFF;
                iSignture = binReader.ReadUInt16() & 0xFFFF;
                iOffsetTCinfo = binReader.ReadInt32();
                int iRawEntryCount = 0;
                // When the offset is outside 1..8175 or the signature is not 31980, nothing is
                // parsed and the method still returns true with an empty table.
                if ((iAllocTableOffset > 0) && (iAllocTableOffset < 8176) && (iSignture == 31980))
                {
                    mStream.Seek(iAllocTableOffset, SeekOrigin.Begin);
                    // The allocation table starts with a 16-bit entry count, followed by
                    // iEntryCount + 2 offsets. With offset 1000 and 10 entries, the bound is 1000
                    // + 12 * 2 = 1024, which passes the 8176 check.
                    int iEntryCount = binReader.ReadInt16();
                    if ((iAllocTableOffset + ((iEntryCount + 2) * 2)) > 8176)
                    {
                        return false;
                    }
                    int Value = 0;
                    ArrayList arrAllocTable = new ArrayList();
                    // Each offset is read as a signed 16-bit value but boxed as an int, so the
                    // later (int) casts unbox without error. Entries k and k + 1 bound the k-th
                    // heap item.
                    for (iRawEntryCount = 0; iRawEntryCount < (iEntryCount + 2); iRawEntryCount++)
                    {
                        Value = binReader.ReadInt16();
                        arrAllocTable.Add(Value);
                    }
                    int isIndex = 0;
                    int iRefIndex = 0;
                    // readRefValue fills a flag and an index from the table info reference. Both
                    // are used only to pick the allocation entries that bound the header.
                    readRefValue(iOffsetTCinfo, ref isIndex, ref iRefIndex);
                    int iIndexOffsetStart = 0;
                    int iIndexOffsetEnd = 0;
                    int iIndexOffsetLength = 0;
                    // Start and end offsets come from consecutive allocation entries, and only
                    // when the flag is 0 and both entries exist. Otherwise the header is read from
                    // offset 0.
                    if ((isIndex == 0) && (iRefIndex >= 0) && ((iRefIndex + 1) < arrAllocTable.Count))
                    {
                        iIndexOffsetStart = (int)arrAllocTable[iRefIndex];
                        iIndexOffsetEnd = (int)arrAllocTable[iRefIndex + 1];
                    }
                    MessageItem._7CHeader_Or_TCINFO b7CHeaderTCINFO = new MessageItem._7CHeader_Or_TCINFO();
                    // If no usable reference was found, the start stays 0 and the header is read
                    // from the page start instead of failing.
                    mStream.Seek(iIndexOffsetStart, SeekOrigin.Begin);
                    // The table info header is 22 bytes: a signature byte, a column count byte,
                    // four 16-bit rgib values and three 32-bit fields. The column descriptors
                    // follow at once, so these reads must keep this order.
                    b7CHeaderTCINFO.Signature = binReader.ReadByte();
                    b7CHeaderTCINFO.ColsCount = binReader.ReadByte();
                    b7CHeaderTCINFO.rgib = new short[4];
                    b7CHeaderTCINFO.rgib[0] = binReader.ReadInt16();
                    b7CHeaderTCINFO.rgib[1] = binReader.ReadInt16();
                    b7CHeaderTCINFO.rgib[2] = binReader.ReadInt16();
                    b7CHeaderTCINFO.rgib[3] = binReader.ReadInt16();
                    b7CHeaderTCINFO.b5Offset_Or_HidRowIndex = binReader.ReadInt32();
                    b7CHeaderTCINFO.Index2Offset_Or_HnidRows = binReader.ReadInt32();
                    b7CHeaderTCINFO.unknown_Or_HidIndex = binReader.ReadInt32();

                    // read the following _7cCol for each Column. b7CHeaderTCINFO.ColsCount
                    // this is TCOLDESC article 2.3.4.1
                    ArrayList arr7cCol = new ArrayList();
                    // Each 8-byte descriptor is always read so the stream keeps advancing. It is
                    // kept only when its DataOffset does not exceed rgib[2], and a dropped column
                    // yields neither cells nor a DataTable column.
                    for (i = 0; i < b7CHeaderTCINFO.ColsCount; i++)
                    {
                        MessageItem._7CCol_Or_TCOLDESC _7cCol = new MessageItem._7CCol_Or_TCOLDESC();
                        _7cCol.RefType = binReader.ReadInt16();
                        _7cCol.ItemType = binReader.ReadInt16();
                        _7cCol.DataOffset = binReader.ReadInt16();
                        _7cCol.Size = binReader.ReadByte();
                        _7cCol.CEB = binReader.ReadByte();
                        if ((int)_7cCol.DataOffset <= (int)b7CHeaderTCINFO.rgib[2])
                        {
                            arr7cCol.Add(_7cCol);
                        }
                    }

                    int iRowRefIndex = 0;
                    int iRowIsIndex = 0;
                    // The row-data reference is resolved through the same allocation table, only
                    // when the flag is 0 and its low five bits are clear. A zero reference (no
                    // rows) or a subnode id gives no rows.
                    readRefValue(b7CHeaderTCINFO.Index2Offset_Or_HnidRows, ref iRowIsIndex, ref iRowRefIndex);
                    iIndexOffsetStart = 0;
                    iIndexOffsetEnd = 0;
                    iIndexOffsetLength = 0;
                    // Unlike the header lookup, index 0 is rejected here. When nothing qualifies,
                    // start and length stay 0, so the table ends up with columns but no rows.
                    if ((iRowIsIndex == 0) && ((b7CHeaderTCINFO.Index2Offset_Or_HnidRows & 0x1F) == 0) && (iRowRefIndex > 0) && ((iRowRefIndex + 1) < arrAllocTable.Count))
                    {
                        iIndexOffsetStart = (int)arrAllocTable[iRowRefIndex];
                        iIndexOffsetEnd = (int)arrAllocTable[iRowRefIndex + 1];
                        iIndexOffsetLength = iIndexOffsetEnd - iIndexOffsetStart;
                    }

                    byte[] bHeapPage = null;
                    mStream.Seek(iIndexOffsetStart, SeekOrigin.Begin);
                    // ReadBytes returns fewer bytes than asked only when the page ends first. The
                    // next check turns that into a failure unless the length was zero.
                    bHeapPage = binReader.ReadBytes(iIndexOffsetLength);

                    if ((bHeapPage.Length != iIndexOffsetLength) && (iIndexOffsetLength > 0))
                    {
                        return false;
                    }

                    Stream mHeapPageStream = null;
                    BinaryReader binHeapPageReader = null;
                    // Row data gets its own stream so cell offsets count from the start of the row
                    // block, while mStream stays on the whole page for heap lookups.
                    mHeapPageStream = new MemoryStream(bHeapPage);
                    binHeapPageReader = new BinaryReader(mHeapPageStream);

                    // Row count is the row-data length divided by the row width in rgib[3]. For
                    // example, 120 bytes at 24 bytes per row gives 5 rows, and any remainder bytes
                    // are ignored. A row width of zero gives no rows instead of dividing by zero.
                    int iRows = (b7CHeaderTCINFO.rgib[3] > 0) ? iIndexOffsetLength / b7CHeaderTCINFO.rgib[3] : 0;

                    int iRawHNID = 0;
                    int iIndex1 = 0, iRefIndex1 = 0;


                    ArrayList arrRows = new ArrayList();
                    int iRowIndex = 0;
                    ArrayList arrDataElements;
                    // Each row becomes a list of data elements in kept-column order. That list is
                    // later matched to DataTable columns by name, not by position.
                    for (iRowIndex = 0; iRowIndex < iRows; iRowIndex++)
                    {
                        arrDataElements = new ArrayList();
                        foreach (MessageItem._7CCol_Or_TCOLDESC _7cCol in arr7cCol)
                        {
                            // A cell sits at its column offset plus the row index times the row
                            // width. With DataOffset 4 and a 24-byte row, row 2 reads from 4 + 2 *
                            // 24 = 52.
                            mHeapPageStream.Seek(_7cCol.DataOffset + (iRowIndex * b7CHeaderTCINFO.rgib[3]), SeekOrigin.Begin);
                            MessageItem._7CDataElement _7cDataElement = new MessageItem._7CDataElement();
                            _7cDataElement.RefType = _7cCol.RefType;
                            _7cDataElement.ItemType = _7cCol.ItemType;
                            // Data starts empty, so a cell whose type is in neither group below
                            // keeps zero bytes.
                            _7cDataElement.Data = new byte[0];
                            // A column with Size 0 adds no element to the row list, which leaves
                            // that cell empty in the DataTable row.
                            if (_7cCol.Size > 0)
                            {
                                if ((_7cDataElement.RefType == (short)PropertyType.PT_STRING8) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_UNICODE)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_CLSID)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_BINARY)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_OBJECT)) ||
                                       ((_7cDataElement.RefType == (short)PropertyType.PT_MV_I2)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_MV_LONG)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_MV_UNICODE)) ||
                                      ((_7cDataElement.RefType == (short)PropertyType.PT_MV_BINARY))
                                    )
                                {
                                    // For these types the cell holds a reference. Its first four
                                    // bytes go through readRefValue, and when they name allocation
                                    // entry k > 0, Data becomes the page bytes between entries k
                                    // and k + 1, e.g. 0x100 to 0x140 gives 64 bytes. Otherwise the
                                    // raw cell bytes stay.
                                    iIndex1 = 0;
                                    iRefIndex1 = 0;
                                    _7cDataElement.Data = binHeapPageReader.ReadBytes(_7cCol.Size);
                                    iRawHNID = BitConverter.ToInt32(_7cDataElement.Data, 0);
                                    readRefValue(iRawHNID, ref iIndex1, ref iRefIndex1);
                                    if ((iIndex1 == 0) && (iRefIndex1 > 0) && ((iRefIndex1 + 1) < arrAllocTable.Count))
                                    {
                                        iIndexOffsetStart = (int)arrAllocTable[iRefIndex1];
                                        iIndexOffsetEnd = (int)arrAllocTable[iRefIndex1 + 1];
                                        iIndexOffsetLength = iIndexOffsetEnd - iIndexOffsetStart;
                                        mStream.Seek(iIndexOffsetStart, SeekOrigin.Begin);
                                        // This reads from mStream, the whole page, not from the
                                        // row stream. The row stream's position does not matter
                                        // here because the next cell seeks it again.
                                        _7cDataElement.Data = binReader.ReadBytes(iIndexOffsetLength);
                                    }
                                }
                                else if ((_7cDataElement.RefType == (short)PropertyType.PT_SHORT) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_INT) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_FLOAT) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_DOUBLE) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_LONG) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_SYSTIME) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_ERROR) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_BOOLEAN) ||
                                      (_7cDataElement.RefType == (short)PropertyType.PT_U8) ||
                                      (_7cDataElement.RefType == 0x40) //Mv date type
                                    )
                                {
                                    // Fixed-size values are copied straight from the row, Size
                                    // bytes long.
                                    _7cDataElement.Data = binHeapPageReader.ReadBytes(_7cCol.Size);
                                    // A fixed column wider than 8 bytes is treated as a reference
                                    // and is resolved through the allocation table in the same way
                                    // as the variable-length group.
                                    if (_7cCol.Size > 8)
                                    {
                                        iIndex1 = 0;
                                        iRefIndex1 = 0;
                                        iRawHNID = BitConverter.ToInt32(_7cDataElement.Data, 0);
                                        readRefValue(iRawHNID, ref iIndex1, ref iRefIndex1);
                                        if ((iIndex1 == 0) && (iRefIndex1 > 0) && ((iRefIndex1 + 1) < arrAllocTable.Count))
                                        {
                                            iIndexOffsetStart = (int)arrAllocTable[iRefIndex1];
                                            iIndexOffsetEnd = (int)arrAllocTable[iRefIndex1 + 1];
                                            iIndexOffsetLength = iIndexOffsetEnd - iIndexOffsetStart;
                                            mStream.Seek(iIndexOffsetStart, SeekOrigin.Begin);
                                            _7cDataElement.Data = binReader.ReadBytes(iIndexOffsetLength);
                                        }
                                    }
                                }
                                arrDataElements.Add(_7cDataElement);
                            }
                        }
                        arrRows.Add(arrDataElements);
                    }

                    //Converting Rows TO data Table
                    try
                    {
                        string strVal;
                        // The table is rebuilt so its columns come only from the kept descriptors.
                        // A failure after this point returns false and leaves a partly filled
                        // table in p_dataTable.
                        p_dataTable = new DataTable();
                        foreach (MessageItem._7CCol_Or_TCOLDESC _7cCol in arr7cCol)
                        {
                            // Column names are the property id in lowercase hex, so 0x3001 becomes
                            // "3001"; a 16-bit value with the high bit set still prints four
                            // digits, such as "8001". Two descriptors with the same id make
                            // Columns.Add throw, which the catch turns into false.
                            p_dataTable.Columns.Add(_7cCol.ItemType.ToString("x"));
                        }

                        foreach (ArrayList list in arrRows)
                        {
                            DataRow dtRow = p_dataTable.NewRow();
                            // Each cell is written by column name and converted to a string
                            // according to its type. A type matched by none of the branches below
                            // leaves its cell empty.
                            foreach (MessageItem._7CDataElement _7cCol in list)
                            {
                                strVal = string.Empty;
                                iIndex1 = 0;
                                iRefIndex1 = 0;
                                string strColName = _7cCol.ItemType.ToString("x");
                                if (_7cCol.RefType == (short)PropertyType.PT_SHORT)
                                {
                                    // Every BitConverter call reads from index 0 and needs enough
                                    // bytes. A Data array that is too short throws, and the catch
                                    // then fails the whole table.
                                    IVal = BitConverter.ToInt16(_7cCol.Data, 0);
                                    dtRow[strColName] = IVal.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_INT)
                                {
                                    IVal = BitConverter.ToInt32(_7cCol.Data, 0);
                                    dtRow[strColName] = IVal.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_FLOAT)
                                {
                                    dtRow[strColName] = BitConverter.ToSingle(_7cCol.Data, 0).ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_DOUBLE)
                                {
                                    dtRow[strColName] = BitConverter.ToDouble(_7cCol.Data, 0).ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_LONG)
                                {
                                    dtRow[strColName] = BitConverter.ToInt64(_7cCol.Data, 0).ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_SYSTIME)
                                {
                                    // Type 0x0007 is a floating date, a double counted in days.
                                    DateTime timeStamp = DateTime.FromOADate(BitConverter.ToDouble(_7cCol.Data, 0));
                                    dtRow[strColName] = timeStamp.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_ERROR)
                                {
                                    IVal = BitConverter.ToInt32(_7cCol.Data, 0);
                                    dtRow[strColName] = IVal.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_BOOLEAN)
                                {
                                    // Only the first byte is tested, and any nonzero value is
                                    // stored as "1".
                                    if (BitConverter.ToBoolean(_7cCol.Data, 0))
                                        dtRow[strColName] = "1";
                                    else
                                        dtRow[strColName] = "0";
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_U8)
                                {
                                    dtRow[strColName] = BitConverter.ToInt64(_7cCol.Data, 0).ToString();
                                }
                                else if (_7cCol.RefType == 0x40) //Mv date type
                                {
                                    // FromFileTime reads the 64-bit value as 100-nanosecond
                                    // intervals since 1601 UTC and returns local time.
                                    DateTime timeStamp = DateTime.FromFileTime(BitConverter.ToInt64(_7cCol.Data, 0));
                                    dtRow[strColName] = timeStamp.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_STRING8)
                                {
                                    // Each byte is decoded as Latin-1 and re-encoded as UTF-8, so
                                    // every byte maps to the code point of the same value: 0xE9
                                    // becomes é.
                                    strVal = System.Text.Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, _7cCol.Data));
                                    dtRow[strColName] = strVal;
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_UNICODE)
                                {
                                    // Encoding.Unicode is UTF-16 little-endian, two bytes per
                                    // character.
                                    strVal = System.Text.Encoding.Unicode.GetString(_7cCol.Data);
                                    dtRow[strColName] = strVal;
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_CLSID)
                                {
                                    // The Guid constructor needs exactly 16 bytes. Any other
                                    // length throws, and that ends conversion for all remaining
                                    // rows and fails the table.
                                    Guid objGuid = new Guid(_7cCol.Data);
                                    dtRow[strColName] = objGuid.ToString();
                                }
                                else if (_7cCol.RefType == (short)PropertyType.PT_BINARY)
                                {
                                    StringBuilder strBuilder;
                                    // hexBytesToString renders the whole Data array, from index 0
                                    // to its length, into a StringBuilder that becomes the cell
                                    // value.
                                    hexBytesToString(_7cCol.Data, 0, _7cCol.Data.Length, out strBuilder);
                                    dtRow[strColName] = strBuilder;
                                }
                            }
                            p_dataTable.Rows.Add(dtRow);
                        }
                    }
                    catch (Exception exc)
                    {
                        // The log line records the descriptor id and the exception message; the
                        // caller only sees false.
                        m_objLogFile.Fatal("readTableContext : Exception converting table rows(DescID)=" + childNode.DescID.ToString() + "; Exception : " + exc.Message);
                        return false;
                    }
                }
                // Reached after a full conversion, and also when the allocation-offset or
                // signature check failed, in which case the table is still empty.
                return true;
            }
            // Reached when the descriptor id did not resolve, returning the empty table.
            return true;
        }

        #endregion

        #region Read Mapping Record

        /// <summary>
        /// Reading SLNodes from page header
        /// </summary>
        /// <param name="p_LIDNode">subnode leaf block node</param>
        /// <param name="p_contTblObj">message item object</param>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            // Only the entry count is kept from the header, masked to 0..65535 so a set high bit
            // cannot make it negative.
            m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
            m_BinaryReader.ReadInt16();//Read the block Type which is 0x0002
            int iCount = ((int)m_BinaryReader.ReadInt16()) & 0xFFFF;
            m_BinaryReader.ReadInt32();//Read the Reserved field which is 32bit value that must be set to zero. This field is used for block data alignment.
            int I = 0;
            BTreeIndexLeafNode objChildDataNode = new BTreeIndexLeafNode();
            BTreeIndexLeafNode objChildDesNode = new BTreeIndexLeafNode();
            // SLNodes is created once and then appended to, so repeated calls, such as one per
            // intermediate entry, collect into the same list.
            if (p_contTblObj.SLNodes == null)
            {
                p_contTblObj.SLNodes = new ArrayList();
            }
            ArrayList arrSLNodes = p_contTblObj.SLNodes;
            bool isChildDataAvailable = false;
            bool isChildDescAvailable = false;
            // Entries start 8 bytes after the block and are 24 bytes each: a 4-byte id, 4 reserved
            // bytes, an 8-byte DescID and an 8-byte ListID.
            long llFileOffset = p_LIDNode.Offset + 8;
            for (I = 0; I < iCount; I++)
            {
                // The loop stops before an entry that would reach the end of the file, even if
                // fewer than iCount entries were read.
                if ((llFileOffset + 24) >= m_fileStream.Length)
                {
                    break;
                }

                // Get leaf node structure
                m_fileStream.Seek(llFileOffset, SeekOrigin.Begin);
                SubnodeLeafEntry childSubNode = new SubnodeLeafEntry();
                childSubNode.FileOffset = m_fileStream.Position;
                // The id is widened and masked, so a set high bit still yields a positive value.
                childSubNode.Id = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                m_BinaryReader.ReadInt32(); //Read the Reserved field which is 32bit value that must be set to zero. This field is used for block data alignment.
                childSubNode.DescID = m_BinaryReader.ReadInt64(); // BID of Other object
                childSubNode.ListID = m_BinaryReader.ReadInt64(); // BID of Other object
                //set flag to search in double List
                childSubNode.DescID &= 0x7FFFFFFFFFFFFFFE;
                childSubNode.ListID &= 0x7FFFFFFFFFFFFFFE;
                llFileOffset += 24;
                isChildDescAvailable = childSubNode.DescID > 0 ? m_uniqueIndexDictList.TryGetValue(childSubNode.DescID, out objChildDesNode) : false;
                isChildDataAvailable = (childSubNode.ListID != 0) ? m_uniqueIndexDictList.TryGetValue(childSubNode.ListID, out objChildDataNode) : true;
                // An entry is kept only when its DescID resolves. A ListID of 0 counts as present,
                // while a nonzero ListID must resolve too; entries that fail are skipped without
                // ending the loop.
                if (isChildDescAvailable == true)
                {
                    if (isChildDataAvailable)
                    {
                        arrSLNodes.Add(childSubNode);
                    }
                }
            }
        }

        /// <summary>
        /// Reading SIEntries from page header
        /// </summary>
        /// <param name="p_LIDNode">subnode intermediate block node</param>
        /// <param name="p_contTblObj">message item object</param>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            // The header has the same 8-byte layout as a leaf block. Entries here are 16 bytes: an
            // 8-byte id followed by an 8-byte DescID.
            m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);

            m_BinaryReader.ReadInt16();//Read the block Type which is 0x0002
            int iCount = ((int)m_BinaryReader.ReadInt16()) & 0xFFFF;
            m_BinaryReader.ReadInt32();//Read the Reserved field which is 32bit value that must be set to zero. This field is used for block data alignment.
            int I = 0;

            BTreeIndexLeafNode objChildDataNode = new BTreeIndexLeafNode();
            BTreeIndexLeafNode objChildDesNode = new BTreeIndexLeafNode();
            if (p_contTblObj.SINodes == null)
            {
                p_contTblObj.SINodes = new ArrayList();
            }
            ArrayList arrSINodes = p_contTblObj.SINodes;
            bool isChildDescAvailable = false;
            long llFileOffset = p_LIDNode.Offset + 8;
            for (I = 0; I < iCount; I++)
            {
                // The loop stops before an entry that would reach the end of the file.
                if ((llFileOffset + 16) >= m_fileStream.Length)
                {
                    break;
                }
                // The seek is needed on every pass because readSubnodeLeafBlock below moves the
                // shared m_fileStream.
                m_fileStream.Seek(llFileOffset, SeekOrigin.Begin);
                SubnodeIntermediateEntry childSubNode = new SubnodeIntermediateEntry();
                childSubNode.FileOffset = m_fileStream.Position;
                childSubNode.Id = m_BinaryReader.ReadInt64();
                childSubNode.DescID = m_BinaryReader.ReadInt64(); // BID of Other object
                //set flag to search in double List
                childSubNode.DescID &= 0x7FFFFFFFFFFFFFFE;
                llFileOffset += 16;
                isChildDescAvailable = childSubNode.DescID > 0 ? m_uniqueIndexDictList.TryGetValue(childSubNode.DescID, out objChildDesNode) : false;
                if (isChildDescAvailable)
                {
                    // A resolved entry is recorded in SINodes, and the leaf block it points to is
                    // read into the same MessageItem's SLNodes. Unresolved entries are skipped
                    // without ending the loop.
                    arrSINodes.Add(childSubNode);
                    //read the SL Blocks which has all the items in this block 

                    readSubnodeLeafBlock(ref objChildDesNode, ref p_contTblObj);
                }
            }
        }

        /// <summary>
        /// Reading XX Record
        /// </summary>
        /// <param name="p_iMailItemType">mail item type</param>
        /// <param name="p_IndexNodeObj">index node object</param>
        /// <param name="p_contItemObj">message item object</param>
        /// <returns>true if sucess, other wise false</returns>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNode objChildDesNode;  //Data Btree i.e. X block
            BTreeIndexLeafNode objChildNode;     //X block i.e. XX block 
            ArrayList child_DescIdNodes = null;
            ArrayList childNodes = null;
            int iPrevWtStmCountParent = 0;
            uint iWtStmCountSum = 0;
            uint iWtStmCount = 0;
            long descID = 0;
            int iCount = 0;
            int iEncryption = 0;
            //read the WaterMarks
            try
            {
                // The XX header holds a 16-bit child count and a 32-bit total size, and that size
                // is stored as the item's Size.
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                m_BinaryReader.ReadInt16();//Read the block Type which is 0x0001
                iCount = ((int)m_BinaryReader.ReadInt16()) & 0xFFFF;
                iWtStmCount = m_BinaryReader.ReadUInt32();
                p_contItemObj.Size = (int)iWtStmCount;
                childNodes = new ArrayList();

                //Read the Btrees child of XX - block as we need encryption type from child

                m_fileStream.Seek(p_IndexNodeObj.Offset + 8, SeekOrigin.Begin);
                // Child ids are 8 bytes each from offset 8. Reading stops at end of file, or at
                // the first id that is zero after masking or is not in the lookup.
                for (int I = 0; (I < iCount) && ((m_fileStream.Position + 8) <= m_fileStream.Length); I++)
                {
                    descID = 0;
                    objChildNode = new BTreeIndexLeafNode();
                    descID = m_BinaryReader.ReadInt64(); //first one is Desc ID
                    descID &= 0x7FFFFFFFFFFFFFFE;
                    if (!((descID > 0) && (m_uniqueIndexDictList.TryGetValue(descID, out objChildNode)))) //Child Desc ID value
                    {
                        break;
                    }
                    childNodes.Add(objChildNode);
                }
                if (childNodes != null)
                {
                    // Any child id that did not resolve fails the whole read.
                    if (childNodes.Count != iCount)
                    {
                        return false;
                    }
                }

                //Read the Btree XX Branch Nodes

                p_contItemObj.DescIDNodes = new ArrayList();
                child_DescIdNodes = p_contItemObj.DescIDNodes;
                iPrevWtStmCountParent = 0;
                iWtStmCountSum = 0;

                // read child stream Block for XX Block        
                foreach (BTreeIndexLeafNode objChild in childNodes)
                {
                    // Each child block has the same header. Its count adds to the expected
                    // data-block total, so children with counts 3 and 4 expect 7 data blocks.
                    m_fileStream.Seek(objChild.Offset, SeekOrigin.Begin);
                    m_BinaryReader.ReadInt16();//Read the block Type which is 0x0001
                    iCount = ((int)m_BinaryReader.ReadInt16()) & 0xFFFF;
                    iWtStmCount = m_BinaryReader.ReadUInt32();
                    iPrevWtStmCountParent += iCount;
                    iWtStmCountSum += iWtStmCount;


                    //Encryption Check In Child


                    objChildDesNode = objChild;
                    // A child's data ids are collected only when getEncryptionType succeeds and
                    // yields 3. Any other child still adds to the expected total but not to the
                    // list, which then fails the count check below.
                    if (getEncryptionType(ref iEncryption, ref objChildDesNode) == true)
                    {
                        if (iEncryption == 3)
                        {
                            m_fileStream.Seek(objChild.Offset + 8, SeekOrigin.Begin);
                            for (int I = 0; (I < iCount) && ((m_fileStream.Position + 8) <= m_fileStream.Length); I++)
                            {
                                descID = 0;
                                objChildNode = new BTreeIndexLeafNode();
                                descID = m_BinaryReader.ReadInt64(); //first one is Desc ID
                                descID &= 0x7FFFFFFFFFFFFFFE;
                                if (!((descID > 0) && (m_uniqueIndexDictList.TryGetValue(descID, out objChildNode))))//Child List ID value
                                {
                                    break;
                                }
                                child_DescIdNodes.Add(objChildNode);
                            }
                        }
                    }
                }
                // The collected ids must match the sum of the child counts exactly.
                if (child_DescIdNodes != null && child_DescIdNodes.Count != iPrevWtStmCountParent)
                {
                    return false;
                }
                if (child_DescIdNodes != null && child_DescIdNodes.Count >= 1)
                {
                    // The encryption type of the first data block is used to decrypt every block.
                    objChildDesNode = (BTreeIndexLeafNode)child_DescIdNodes[0];
                    getEncryptionType(ref iEncryption, ref objChildDesNode);
                }
                else
                {
                    return false;
                }
                // Only the values 0, 1, 2, 8, 9 and 10 are accepted; any other value fails the
                // read before any decryption.
                if (!((iEncryption == 1) ||
                    (iEncryption == 2) ||
                    (iEncryption == 0) ||
                    (iEncryption == 9)
                    || (iEncryption == 10)
                    || (iEncryption == 8)))
                {
                    return false;
                }
                // An existing ByteArrPages is kept, so the page count check below also counts
                // pages that were already there.
                if (p_contItemObj.ByteArrPages == null)
                {
                    p_contItemObj.ByteArrPages = new ArrayList();
                }

                // Read All blocks ie X Blocks
                if ((iPrevWtStmCountParent == child_DescIdNodes.Count))
                {
                    foreach (BTreeIndexLeafNode objChild in child_DescIdNodes)
                    {
                        // The first decrypt failure stops the loop, and the page count comparison
                        // below then decides the result.
                        if (decryptNodePage(iEncryption, objChild, ref p_contItemObj) == false)
                        {
                            break;
                        }
                    }
                }
                int I1;
                // Metadata is read into a new PDataPages for each page by index. After that,
                // readMappingRecord builds the item, and a failure in either step returns false.
                if ((p_contItemObj.ByteArrPages.Count == iPrevWtStmCountParent))
                {
                    p_contItemObj.PDataPages = new ArrayList();
                    for (I1 = 0; I1 < p_contItemObj.ByteArrPages.Count; I1++)
                    {
                        if (readPageMetaData(I1, ref p_contItemObj) == false)
                        {
                            return false;   //Invalid meta Data
                        }
                    }
                    if (readMappingRecord(ref p_iMailItemType, ref p_contItemObj) == false)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception Ex)
            {
                // Any exception, such as a read past the end of the file, is logged with the block
                // offset and returns false.
                m_objLogFile.Fatal("readXXBlock : Exception recovering XXBlock (offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + Ex.Message);
                return false;
            }
            // Reached when the number of pages did not match the expected data-block total.
            return false;
        }

        /// <summary>
        /// read X record
        /// </summary>
        /// <param name="p_iMailItemType">mail item type</param>
        /// <param name="p_IndexNodeObj">index node object</param>
        /// <param name="p_contItemObj">message item object</param>
        /// <returns></returns>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNode childNode;
            ArrayList childNodes = null;
            int iCount = 0;
            int iWtStmCount = 0;
            long childID = 0;
            int I = 0, iEncryption = 0;
            try
            {
                // The header layout is the same as an XX block, but here the ids name data blocks
                // directly, and the 32-bit size is read as signed.
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                m_BinaryReader.ReadInt16();//Read the block Type which is 0x0001
                iCount = ((int)m_BinaryReader.ReadInt16()) & 0xFFFF;
                iWtStmCount = m_BinaryReader.ReadInt32();
                p_contItemObj.Size = iWtStmCount;
                // DescIDNodes is appended to rather than replaced, and its whole count is compared
                // with iCount below.
                if (p_contItemObj.DescIDNodes == null)
                {
                    p_contItemObj.DescIDNodes = new ArrayList();
                }
                childNodes = p_contItemObj.DescIDNodes;
                //read child stream as no other childeren available 
                for (I = 0; (I < iCount) && ((m_fileStream.Position + 8) <= m_fileStream.Length); I++)
                {
                    childID = 0;
                    childNode = new BTreeIndexLeafNode();
                    childID = m_BinaryReader.ReadInt64();
                    childID &= 0x7FFFFFFFFFFFFFFE;
                    // Reading stops at the first id that is zero after masking or not in the
                    // lookup, which then fails the count check.
                    if (!((childID > 0) && (m_uniqueIndexDictList.TryGetValue(childID, out childNode))))
                    {
                        break;
                    }
                    childNodes.Add(childNode);
                }
                if (childNodes != null && childNodes.Count != iCount)
                {
                    return false;
                }
                if (childNodes != null && childNodes.Count >= 1)
                {
                    childNode = (BTreeIndexLeafNode)childNodes[0];
                    // The first data block's encryption type is applied to all blocks and must be
                    // 0, 1, 2, 8, 9 or 10.
                    getEncryptionType(ref iEncryption, ref childNode);
                }
                else
                {
                    return false;
                }
                if (!((iEncryption == 1) ||
                    (iEncryption == 2) ||
                    (iEncryption == 0) ||
                    (iEncryption == 9)
                    || (iEncryption == 10)
                    || (iEncryption == 8)))
                {
                    return false;
                }

                if (p_contItemObj.ByteArrPages == null)
                {
                    p_contItemObj.ByteArrPages = new ArrayList();
                }
                if ((iCount == childNodes.Count))
                {
                    foreach (BTreeIndexLeafNode childNodeChk in childNodes)
                    {
                        // Unlike readXXBlock, any decrypt failure here returns false at once.
                        if (decryptNodePage(iEncryption, childNodeChk, ref p_contItemObj) == false)
                        {
                            return false;
                        }
                    }
                }
                int I1;
                if ((childNodes.Count == iCount))
                {
                    // An existing PDataPages is reused, and readPageMetaData runs for every page
                    // in ByteArrPages, including pages added before this call.
                    if (p_contItemObj.PDataPages == null)
                    {
                        p_contItemObj.PDataPages = new ArrayList();
                    }
                    for (I1 = 0; I1 < p_contItemObj.ByteArrPages.Count; I1++)
                    {
                        if (readPageMetaData(I1, ref p_contItemObj) == false)
                        {
                            return false;   //Invalid meta Data
                        }
                    }
                    // readMappingRecord runs only after metadata was read for every page; its
                    // result decides the return value.
                    if (readMappingRecord(ref p_iMailItemType, ref p_contItemObj) == false)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception Ex)
            {
                // Any exception is logged with the block offset and returns false.
                m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + Ex.Message);
                return false;
            }
            return false;
        }

        #endregion Read Mapping Record        
    }//class
}
