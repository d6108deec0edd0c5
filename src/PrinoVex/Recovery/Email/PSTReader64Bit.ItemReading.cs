/*
 * Turns the stored blocks of a PST item into in-memory MessageItem objects and DataTable rows.
 * readDescBlock detects a block's encryption type and hands it to the matching decoder.
 * readListBlock walks the sub-node list, pulling in attachment and recipient tables, nested
 * attachment objects and joined direct data. readNameToIDMapping fills the shared static
 * m_IDToNameDictList, which getActualName later uses to rename hex-named columns.
 * Read7CRowsFromMessageItem and ReadDataRowFromMessageItem turn decoded property values into
 * strings or byte arrays in columns keyed by lowercase hex property IDs. Every block and map
 * lookup goes through the static dictionaries on PSTReaderManager, so those must be filled before
 * these readers run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using System.Runtime.CompilerServices;
using log4net.Appender;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Copies the table rows of a decoded item into f_dataTableObj. One column is added per
        /// entry in _7CColumns, named by its type in lowercase hex (0x3001 gives "3001"), and each
        /// row element is written to the column named the same way from its ItemType, its bytes
        /// decoded by RefType. Columns are added even when there are no rows. A column name already
        /// in the table makes Columns.Add throw, and that exception is rethrown to the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Read7CRowsFromMessageItem(ref MessageItem f_contItemObj, ref DataTable f_dataTableObj)
        {
            string str = string.Empty;
            int iPropData = 0;
            try
            {
                //Check If the parameters passed are valid
                if (f_dataTableObj == null || f_contItemObj == null)
                    return;
                string strColName;
                //Define the columns for the table
                foreach (MessageItem._7CCol_Or_TCOLDESC tRow in f_contItemObj._7CColumns)
                    f_dataTableObj.Columns.Add(tRow.ItemType.ToString("x"));
                //Check if there are any rows to be added
                if (f_contItemObj._7CRows == null)
                    return;
                ArrayList alRow;
                DataRow dRow;
                //Start adding rows
                foreach (object obj in f_contItemObj._7CRows)
                {
                    // Each row is an ArrayList of _7CDataElement values, and each row fills one
                    // new DataRow of the table.
                    alRow = (ArrayList)obj;
                    dRow = f_dataTableObj.NewRow();
                    foreach (MessageItem._7CDataElement dElement in alRow)
                    {
                        // The try wraps each element on its own, so a value that fails to decode,
                        // or whose column does not exist, leaves that cell empty while the rest of
                        // the row is still filled and added.
                        try
                        {
                            str = string.Empty;
                            strColName = dElement.ItemType.ToString("x");
                            // Fixed-size values are read from the start of Data; 0x0002 reads two
                            // bytes as a signed 16-bit value, so bytes FF FF give "-1".
                            if (dElement.RefType == 0x0002)
                            {
                                iPropData = BitConverter.ToInt16(dElement.Data, 0);
                                dRow[strColName] = iPropData.ToString();
                            }
                            else if (dElement.RefType == 0x0003)
                            {
                                iPropData = BitConverter.ToInt32(dElement.Data, 0);
                                dRow[strColName] = iPropData.ToString();
                            }
                            else if (dElement.RefType == 0x0004)
                                dRow[strColName] = BitConverter.ToSingle(dElement.Data, 0).ToString();
                            else if (dElement.RefType == 0x0005)
                                dRow[strColName] = BitConverter.ToDouble(dElement.Data, 0).ToString();
                            else if (dElement.RefType == 0x0006)
                                dRow[strColName] = BitConverter.ToInt64(dElement.Data, 0).ToString();
                            else if (dElement.RefType == 0x0007)
                            {
                                // The value is a floating date, a double counted in days from
                                // 1899-12-30. A value out of range makes FromOADate throw, and the
                                // element is skipped.
                                DateTime dt = DateTime.FromOADate(BitConverter.ToDouble(dElement.Data, 0));
                                // The text form follows the current culture's date format, so the
                                // stored string depends on the machine running the read.
                                dRow[strColName] = dt.ToString();
                            }
                            else if (dElement.RefType == 0x000A)
                            {
                                // 0x000A is decoded the same way as 0x0003, as a signed 32-bit
                                // integer written as decimal text.
                                iPropData = BitConverter.ToInt32(dElement.Data, 0);
                                dRow[strColName] = iPropData.ToString();
                            }
                            else if (dElement.RefType == 0x000B)
                            {
                                // Only the first byte is tested: any nonzero value writes "1", and
                                // zero writes "0".
                                if (BitConverter.ToBoolean(dElement.Data, 0))
                                    dRow[strColName] = "1";
                                else
                                    dRow[strColName] = "0";
                            }
                            else if (dElement.RefType == 0x0014)
                                dRow[strColName] = BitConverter.ToInt64(dElement.Data, 0).ToString();
                            else if (dElement.RefType == 0x0040)
                            {
                                // Data holds a file time in 100-nanosecond ticks, and FromFileTime
                                // converts it to local time; a negative or too-large value throws
                                // and the cell stays empty.
                                DateTime dt = DateTime.FromFileTime(BitConverter.ToInt64(dElement.Data, 0));
                                dRow[strColName] = dt.ToString();
                            }
                            else if (dElement.RefType == 0x001E)
                            {
                                //ANSI string
                                str = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, dElement.Data));
                                // The conversion above maps each byte to the character with the
                                // same code point, so byte 0xE9 becomes 'é'; no other code page is
                                // consulted.
                                dRow[strColName] = str;
                            }
                            else if (dElement.RefType == 0x001F)
                            {
                                //UNICODE String
                                str = Encoding.Unicode.GetString(dElement.Data);
                                // Data is decoded as UTF-16 little-endian; an odd trailing byte is
                                // turned into a replacement character by the decoder.
                                dRow[strColName] = str;
                            }
                            else if (dElement.RefType == 0x0048)
                            {
                                // The Guid constructor needs exactly 16 bytes; any other length
                                // throws and the cell stays empty.
                                Guid gItem = new Guid(dElement.Data);
                                dRow[strColName] = gItem.ToString();
                            }
                            else if (dElement.RefType == (short)PropertyType.PT_BINARY)
                            {
                                StringBuilder strbinData;
                                // The cell receives the hex text built by hexBytesToString over
                                // the whole of Data.
                                hexBytesToString(dElement.Data, 0, dElement.Data.Length, out strbinData);
                                dRow[strColName] = strbinData;
                            }
                        }
                        catch (Exception exc)
                        {
                        }
                    }
                    // The row is added even when every element failed, which gives a row of empty
                    // cells.
                    f_dataTableObj.Rows.Add(dRow);
                }
            }
            catch (Exception exc)
            {
                throw;
            }
        }

        /// <summary>
        /// Renames the hex-named columns of the row's table to readable names. Each column whose
        /// name parses as hex is looked up in the shared m_IDToNameDictList: a numeric entry
        /// replaces the ID before the name lookup, and a string entry supplies the name directly.
        /// An ID with no known name gets a generated name built from a fixed prefix, a running
        /// count and the hex ID, so the second unknown 0x8123 gives a name ending in "2-8123". A
        /// column is renamed only if no column already has the target name. Returns false only for
        /// a null row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool getActualName(ref DataRow f_DataRowObj)
        {
            int unknownCount = 0;
            int iType = 0;
            DataColumn dCol = null;
            string strColName = string.Empty;
            if (f_DataRowObj == null)
                return false;
            for (int i = 0; i < f_DataRowObj.Table.Columns.Count; i++)
            {
                iType = 0;
                dCol = null;
                strColName = string.Empty;
                dCol = f_DataRowObj.Table.Columns[i];
                try
                {
                    // A name that does not parse as hex throws here, and that column is left as it
                    // is.
                    iType = int.Parse(dCol.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                catch (Exception exc)
                {
                    continue;
                }

                NameToIDEntry iNameToIDEntry;
                if (PSTReaderManager.m_IDToNameDictList.TryGetValue(iType, out iNameToIDEntry))
                {
                    // An iValue of -1 marks a string-named entry, as set in readNameToIDMapping.
                    // Any other value is an ID passed on to getItemNameFrmItemType, so key 0x8005
                    // with iValue 0x8208 is named as if the column were 0x8208.
                    if (iNameToIDEntry.iValue != (-1))
                        iType = iNameToIDEntry.iValue;
                    else
                        strColName = iNameToIDEntry.data;
                }
                if (strColName == string.Empty)
                    if (!getItemNameFrmItemType(iType, ref strColName))
                    {
                        // unknownCount restarts at zero on each call, so generated names are
                        // numbered only among the columns handled in one call.
                        unknownCount += 1;
                        strColName = "##PrinoVex#Recovered#Field##" + unknownCount.ToString() + "-" + iType.ToString("x");
                    }

                // When the target name is already taken, the column keeps its hex name.
                if (!f_DataRowObj.Table.Columns.Contains(strColName))
                    dCol.ColumnName = strColName;
            }
            return true;
        }

        /// <summary>
        /// Writes every property in f_contItemObj.DataItems into f_DataRowObj, adding any missing
        /// column to the row's table first. Binary properties get a byte[] column and all others a
        /// string column, both named by ItemType in lowercase hex. Values come from getItemValue
        /// through the reused oItem, and a property that fails to read or convert is skipped.
        /// getActualName runs last, so columns are renamed only after all values are in. A column
        /// renamed by an earlier call no longer matches its hex name, so the same property adds a
        /// fresh hex column.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ReadDataRowFromMessageItem(ref MessageItem f_contItemObj, ref DataRow f_DataRowObj)
        {
            string strPropVal = string.Empty;
            byte[] bPropVal = null;

            object oItem = new object();
            MessageItem.listdata ditem = new MessageItem.listdata();

            string stritem = string.Empty;
            foreach (object dataItem in f_contItemObj.DataItems)
            {
                strPropVal = "";
                ditem = (MessageItem.listdata)dataItem;
                stritem = ditem.ItemType.ToString("x");
                try
                {
                    if (ditem.RefType != (short)PropertyType.PT_BINARY)
                    {
                        // The column is added to the row's own table, so the already created row
                        // gains the new column as well.
                        if (f_DataRowObj.Table.Columns.IndexOf(stritem) == -1)
                            f_DataRowObj.Table.Columns.Add(stritem, typeof(string));
                        if (f_DataRowObj.Table.Columns.IndexOf(stritem) != -1)
                        {
                            getItemValue(ref f_contItemObj, ref ditem, ref oItem);
                            // If getItemValue yields something other than a string, the cast
                            // throws and the property is skipped.
                            strPropVal = (string)oItem;
                            f_DataRowObj[stritem] = strPropVal;
                        }
                    }
                    else if (ditem.RefType == (short)PropertyType.PT_BINARY)
                    {
                        if (f_DataRowObj.Table.Columns.IndexOf(stritem) == -1)
                            f_DataRowObj.Table.Columns.Add(stritem, typeof(byte[]));
                        if (f_DataRowObj.Table.Columns.IndexOf(stritem) != -1)
                        {
                            getItemValue(ref f_contItemObj, ref ditem, ref oItem);
                            bPropVal = (byte[])oItem;
                            f_DataRowObj[stritem] = bPropVal;
                        }
                    }
                }
                catch (Exception exc)
                {
                }
            }
            getActualName(ref f_DataRowObj);
        }

        /// <summary>
        /// Loads the named-property map from the given node into the shared m_IDToNameDictList. The
        /// descriptor block must resolve and decode. The list block is read when ListID is set, and
        /// a set ListID that cannot be read fails the call. Among the decoded properties, ItemType
        /// 0x03 supplies an index stream of 8-byte entries and 0x04 a string stream, and each must
        /// appear exactly once. Returns true once the map is filled and false on any failed check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNameToIDMapping(ref BTreeDescLeafNode p_contactObj)
        {
            MessageItem dT;
            BTreeIndexLeafNode indexGUIDStream;
            BTreeIndexLeafNode indexEntryStream;
            MessageItem.listdata dListItem;
            byte[] mapIndexStreamData = null;
            byte[] mapStringStreamData = null;
            Stream mapIndexStream = null;
            BinaryReader mapIndexReader = null;
            Stream mapStringStream = null;
            BinaryReader mapStringReader = null;
            int indexCount = 0;
            int guidCount = 0;
            int iMailItemType = 0;
            int iEncryption = 0;
            int iEntryCount = 0;
            int iActualCount = 0;
            long descID = 0;
            long listID = 0;
            object oItem = new object();
            descID = p_contactObj.DescID;
            listID = p_contactObj.ListID;
            dT = new MessageItem();
            mapIndexStreamData = new byte[0];
            mapStringStreamData = new byte[0];
            // Each lookup also requires the block to lie wholly inside the file, so offset 0x1000
            // with size 0x200 needs a file of at least 0x1200 bytes.
            if ((descID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(descID, out indexGUIDStream)) && ((indexGUIDStream.Offset + indexGUIDStream.Size) <= this.m_fileStream.Length))
            {
                if (!readDescBlock(ref iMailItemType, ref iEncryption, ref indexGUIDStream, ref dT))
                    return false;
                // readDescBlock reports the detected type through iEncryption. Storing it on dT
                // lets readListBlock choose decoders for attachment objects and direct data from
                // it.
                dT.EnryptionType = iEncryption;
            }
            else
                return false;

            // A ListID of 0 means there is no list block and is allowed; any other value that
            // cannot be resolved ends the call with false.
            if ((listID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(listID, out indexEntryStream)) && ((indexEntryStream.Offset + indexEntryStream.Size) <= this.m_fileStream.Length))
            {
                dT.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                if (!readListBlock(ref iEncryption, ref indexEntryStream, ref dT))
                    return false;
            }
            else if (listID != 0)
                return false;

            // If a property appears more than once, its last value is kept, but the counter still
            // rises and the check below then rejects the map.
            foreach (MessageItem.listdata item in dT.DataItems)
            {
                dListItem = item;
                if (dListItem.ItemType == 0x03)
                {
                    getItemValue(ref dT, ref dListItem, ref oItem);
                    mapIndexStreamData = (byte[])oItem;
                    indexCount++;
                }
                if (dListItem.ItemType == 0x04)
                {
                    getItemValue(ref dT, ref dListItem, ref oItem);
                    mapStringStreamData = (byte[])oItem;
                    guidCount++;
                }
            }
            // The index stream must hold at least two whole 8-byte entries, so 24 bytes give 3
            // entries while 20 bytes are rejected; the string stream needs at least 2 bytes.
            if ((mapIndexStreamData != null) && (mapStringStreamData != null)
                && (mapIndexStreamData.Length > 8) && (mapStringStreamData.Length > 1)
                && (indexCount == 1) && (guidCount == 1) && (mapIndexStreamData.Length % 8 == 0))
            {
                iEntryCount = mapIndexStreamData.Length / 8;

                mapIndexStream = new MemoryStream(mapIndexStreamData);
                mapIndexReader = new BinaryReader(mapIndexStream);
                mapStringStream = new MemoryStream(mapStringStreamData);
                mapStringReader = new BinaryReader(mapStringStream);
                mapIndexStream.Position = 0;
                mapStringStream.Position = 0;

                for (int i = 0; i < iEntryCount; i++)
                {
                    NameToIDEntry tempNameToIDEntry = new NameToIDEntry();
                    // Each entry is an int32 value or string offset, then a uint16 type whose low
                    // bit marks a string name, then a uint16 index raised by 0x8000 to form the
                    // key; a stored index 0x0005 becomes key 0x8005.
                    tempNameToIDEntry.iExtended = mapIndexReader.ReadInt32();
                    tempNameToIDEntry.iType = (int)(mapIndexReader.ReadUInt16());
                    tempNameToIDEntry.iMap = (int)(mapIndexReader.ReadUInt16()) + 0x8000;

                    if ((tempNameToIDEntry.iType & 0x01) == 0x01)
                    {
                        int iStringLength = 0;
                        // The offset must leave room for the 4-byte length prefix. If it does not,
                        // or if the length runs past the stream, data stays unset and the entry is
                        // still stored.
                        if ((tempNameToIDEntry.iExtended >= 0) && ((tempNameToIDEntry.iExtended + 4) < (mapStringStreamData.Length)))
                        {
                            mapStringStream.Position = tempNameToIDEntry.iExtended;
                            iStringLength = mapStringReader.ReadInt32();
                        }
                        if ((iStringLength > 0) && ((tempNameToIDEntry.iExtended) >= 0) && ((tempNameToIDEntry.iExtended) + iStringLength + 4 <= (mapStringStreamData.Length)))
                        {
                            tempNameToIDEntry.data = string.Empty;
                            tempNameToIDEntry.iValue = -1;
                            // The text follows its length prefix: with offset 0x10 and length
                            // 0x0C, it is the 12 bytes from 0x14, six UTF-16 characters.
                            tempNameToIDEntry.data = System.Text.Encoding.Unicode.GetString(mapStringStreamData, tempNameToIDEntry.iExtended + 4, iStringLength);
                        }
                    }
                    else
                    {
                        // A numeric entry carries its value in iExtended, and getActualName uses
                        // it as a replacement ID.
                        tempNameToIDEntry.iValue = tempNameToIDEntry.iExtended;
                    }

                    // The indexer overwrites existing keys, so a later entry with the same key
                    // replaces an earlier one, including an entry left by a previous call.
                    PSTReaderManager.m_IDToNameDictList[tempNameToIDEntry.iMap] = tempNameToIDEntry;
                }

                try
                {
                    // When a fixed diagnostics directory exists, the whole shared map is written
                    // there as a CSV file. The catch below swallows any failure, so writing the
                    // file cannot change the result.
                    if (System.IO.Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook"))
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(@"c:\Prinovex-Debug-Point-AddressBook\Name-To-ID mapping.csv");

                        System.IO.StreamWriter o;
                        o = fi.CreateText();
                        o.WriteLine("Name-To-ID mapping");
                        o.WriteLine("Sr. No,ID,Map,Type,Data/Value");
                        iActualCount = 0;
                        // String entries print their name in the last column, and numeric entries
                        // print iValue in hex.
                        foreach (KeyValuePair<int, NameToIDEntry> oPair in PSTReaderManager.m_IDToNameDictList)
                        {
                            if (oPair.Value.data != null)
                            {
                                o.WriteLine("{0},{1},{2},{3},{4}"
                                    , ++iActualCount
                                    , oPair.Value.iExtended.ToString("x")
                                    , oPair.Value.iMap.ToString("x")
                                    , oPair.Value.iType.ToString("x")
                                    , oPair.Value.data);
                            }
                            else
                            {
                                o.WriteLine("{0},{1},{2},{3},{4}"
                                    , ++iActualCount
                                    , oPair.Value.iExtended.ToString("x")
                                    , oPair.Value.iMap.ToString("x")
                                    , oPair.Value.iType.ToString("x")
                                    , oPair.Value.iValue.ToString("x"));
                            }
                        }
                        if (o != null)
                        {
                            o.Close();
                        }
                        o = null;
                        fi = null;
                    }
                }
                catch (Exception exc)
                {
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Replaces the shared m_dTblEmail with a new empty table named "Email", dropping the
        /// earlier table object instead of clearing it in place. Logs and returns false if
        /// construction throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool initMailTable()
        {
            try
            {
                PSTReaderManager.m_dTblEmail = new DataTable("Email");
                PSTReaderManager.m_dTblEmail.Columns.Clear();
                PSTReaderManager.m_dTblEmail.Rows.Clear();
                return true;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("initMailTable : Exception initializing mail table; Exception : " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a descriptor block by detecting its encryption type and dispatching to the
        /// matching reader: 0x00 and 0x01 go to the BC readers, 0x03 and 0x04 to readXBlock and
        /// readXXBlock, and 0x08 and 0x09 to the 7C readers. Types 0x02 and 0x0A, and any other
        /// value, fail. The detected type is written back through p_iEncryption even when the block
        /// then fails. Exceptions are logged and turned into false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readDescBlock(ref int p_iMailItemType, ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool isSuccess = true;
            try
            {
                // A failed detection still lets dispatch run on whatever value p_iEncryption
                // holds, and the result is false in either case.
                if (!getEncryptionType(ref p_iEncryption, ref p_IndexNodeObj))
                    isSuccess = false;

                //Encryption Type : None
                if (p_iEncryption == 0x00)
                {
                    if (!readNormalBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                //Encryption Type : Compressible Encryption
                else if (p_iEncryption == 0x01)
                {
                    if (!readCompressibleBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                else if (p_iEncryption == 0x02)
                {
                    isSuccess = false;
                }
                else if (p_iEncryption == 0x03)
                {
                    if (!readXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                else if (p_iEncryption == 0x04)
                {
                    if (!readXXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                //Encryption Type : None
                else if (p_iEncryption == 0x08)
                {
                    if (!readNormal7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                //Encryption Type : Compressible Encryption
                else if (p_iEncryption == 0x09)
                {
                    if (!readCompressible7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        isSuccess = false;
                }
                else if (p_iEncryption == 0x0A)
                {
                    isSuccess = false;
                }
                //Encryption Type : Unknown
                else
                {
                    isSuccess = false;
                }
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("readDescBlock : Exception recovering item(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exc.Message);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Decodes the node's pages with decoder mode 0x09 into a new ByteArrPages list, then reads
        /// the page metadata. Unlike readNormalBCBlock, it does not call readMappingRecord, so
        /// p_iMailItemType is left unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readCompressible7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new ArrayList();

                //Read Raw data
                if (!decryptNodePage(0x09, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_contItemObj))
                    return false;

                return true;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes the node's pages with mode 0, reads page metadata for page 0, and then calls
        /// readMappingRecord, which receives p_iMailItemType by reference. Each step depends on the
        /// one before, and ByteArrPages and PDataPages are given new lists before the steps that
        /// fill them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNormalBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                //Read Raw data
                if (!decryptNodePage(0, p_tempDNode, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("readNormalBCBlock : Exception recovering Normal BC Block(offset)=" + p_tempDNode.Offset.ToString() + "; Exception : " + exc.Message);
                return false;
            }
        }
        /// <summary>
        /// Reads a sub-node list block, and the sub-nodes it names, into p_contTblObj. The header
        /// at the block offset gives a 16-bit type, a 16-bit entry count and a 32-bit level. Only
        /// level 0 with type 0x0102 or 0x0002 and an in-range count is accepted; anything else
        /// returns false. Each sub-node is then routed by the low five bits of its ID, and every
        /// attachment object gathered under class 5 becomes one row of attachmentObjectTable. Any
        /// exception is logged and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readListBlock(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            try
            {
                // This replaces ListDNodesItemsData, so any dictionary the caller created is
                // discarded.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                // The two bytes read here are discarded; the reader then seeks back and reads the
                // header from the same offset.
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                m_BinaryReader.ReadByte();
                m_BinaryReader.ReadByte();

                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                int iType = m_BinaryReader.ReadUInt16() & 0xFFFF;
                int cEnt = m_BinaryReader.ReadUInt16() & 0xFFFF;
                // For example, header bytes 02 01 05 00 00 00 00 00 give type 0x0102, five entries
                // and level 0, which takes the first branch.
                int lvl = m_BinaryReader.ReadInt32();

                if (iType == 0x0102 && lvl == 0 && cEnt > 0 && cEnt < 0x1FF)
                    readSubnodeIntermediateBlock(ref p_LIDNode, ref p_contTblObj);
                else if (iType == 0x0002 && lvl == 0 && cEnt > 0 && cEnt < 0x0154)
                    readSubnodeLeafBlock(ref p_LIDNode, ref p_contTblObj);
                else
                    return false;

                int iTemp = 0;
                if (p_contTblObj.SLNodes != null)
                {
                    foreach (SubnodeLeafEntry childNode in p_contTblObj.SLNodes)
                    {
                        iTemp = 0;
                        // For ID 0x8051, 0x51 & 0x1F is 17, which routes the sub-node to the
                        // attachment table.
                        iTemp = (int)childNode.Id & 0x1F;
                        // Only the first attachment table and the first recipient table that are
                        // read in full are kept. Any later ones are ignored.
                        if (iTemp == 17 && p_contTblObj.attachmentTable == null)
                        {
                            if (!readTableContext(p_iEncryption, childNode, out p_contTblObj.attachmentTable))
                                p_contTblObj.attachmentTable = null;
                        }
                        else if (iTemp == 18 && p_contTblObj.recipientTable == null)
                        {
                            if (!readTableContext(p_iEncryption, childNode, out p_contTblObj.recipientTable))
                                p_contTblObj.recipientTable = null;
                        }
                        else if (iTemp == 5)
                        {
                            // The item's encryption type is kept when it is 0, 1, 2, 8, 9 or 10,
                            // and replaced by 1 otherwise. readDescBlock overwrites this value
                            // with the detected type whenever the descriptor block resolves.
                            int iMailTblType = 1;
                            if (p_contTblObj.EnryptionType == 0 || p_contTblObj.EnryptionType == 1 || p_contTblObj.EnryptionType == 2
                                || p_contTblObj.EnryptionType == 8 || p_contTblObj.EnryptionType == 9 || p_contTblObj.EnryptionType == 10)
                            {
                                iMailTblType = p_contTblObj.EnryptionType;
                            }
                            // readAttachmentObject reads through readDescBlock and readListBlock,
                            // so nested attachments are read recursively and stored under the
                            // sub-node ID.
                            readAttachmentObject(iMailTblType, ref p_contTblObj, childNode);
                        }
                        else if (iTemp == 31)
                            readLTPDirectData(p_iEncryption, ref p_contTblObj, childNode);
                    }
                }

                
                // attachmentObjectTable is kept across calls on the same item, so rows and columns
                // accumulate.
                if (p_contTblObj.attachmentObjectTable == null)
                    p_contTblObj.attachmentObjectTable = new DataTable();
                DataTable oTempTable = p_contTblObj.attachmentObjectTable;
                MessageItem.ListDNodeItem leafDNode;
                if (p_contTblObj.ListDNodesItemsData != null)
                {
                    foreach(KeyValuePair<long, MessageItem.ListDNodeItem> oPair in p_contTblObj.ListDNodesItemsData)
                    {
                        leafDNode = oPair.Value;
                        // Only entries stored by readAttachmentObject under class-5 IDs become
                        // rows. Direct-data entries from class 31 stay in the dictionary for the
                        // binary lookups below.
                        if ((oPair.Key & 0x1F) == 0x5)
                        {
                            MessageItem dT = leafDNode.ContDNode;
                            string strPropVal = string.Empty;
                            string strColName = string.Empty;
                            object oItem = new object();

                            DataRow oRow = oTempTable.NewRow();
                            MessageItem.listdata dItem = new MessageItem.listdata();
                            oRow = oTempTable.NewRow();

                            string strDataType = string.Empty;
                            foreach (object dataItem in dT.DataItems)
                            {
                                try
                                {
                                    strPropVal = "";
                                    strColName = "";

                                    dItem = (MessageItem.listdata)dataItem;
                                    // Columns are named by ItemType and RefType as four-digit hex,
                                    // so 0x3701 of type 0x0102 gives "3701,0102"; the same
                                    // property stored with another type gets its own column.
                                    strDataType = dItem.ItemType.ToString("x4") + "," + dItem.RefType.ToString("x4");
                                    if (oTempTable.Columns.IndexOf(strDataType) == -1 && dItem.RefType != (short)PropertyType.PT_BINARY)
                                        oTempTable.Columns.Add(strDataType, typeof(string));
                                    else if (oTempTable.Columns.IndexOf(strDataType) == -1 && dItem.RefType == (short)PropertyType.PT_BINARY)
                                        oTempTable.Columns.Add(strDataType, typeof(byte[]));
                                    if (oTempTable.Columns.IndexOf(strDataType) != -1)
                                    {
                                        if (dItem.RefType == (short)PropertyType.PT_BINARY)
                                        {
                                            // A binary value whose RefValue matches a key in the
                                            // attachment's own ListDNodesItemsData is taken from
                                            // that entry's RawData, the joined data built by
                                            // readLTPDirectData. Otherwise getItemValue reads it.
                                            // A matching entry with null RawData leaves the cell
                                            // empty.
                                            int iPoint = dItem.RefValue;

                                            MessageItem.ListDNodeItem tempDnode;

                                            if (dT.ListDNodesItemsData != null && dT.ListDNodesItemsData.TryGetValue(iPoint, out tempDnode))
                                            {
                                                if (tempDnode.RawData != null)
                                                {
                                                    oRow[strDataType] = tempDnode.RawData;
                                                }
                                            }
                                            else
                                            {
                                                getItemValue(ref dT, ref dItem, ref oItem);
                                                byte[] bTmp = (byte[])oItem;
                                                oRow[strDataType] = bTmp;
                                            }
                                        }
                                        else
                                        {
                                            getItemValue(ref dT, ref dItem, ref oItem);
                                            strPropVal = (string)oItem;
                                            oRow[strDataType] = strPropVal;
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                }
                            }
                            // Each property is tried on its own, so one failed value leaves a cell
                            // empty but the row is still added.
                            oTempTable.Rows.Add(oRow);
                        }                    
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("recoverMails : Exception recovering item(offset)=" + p_contTblObj.FileOffset.ToString() + "; Exception : " + exc.Message);
                return false;
            }
        }
        /// <summary>
        /// Reads one attachment sub-node into a new MessageItem and stores it under the sub-node ID
        /// in p_contTblObj.ListDNodesItemsData. The descriptor and list blocks are each read only
        /// when their ID resolves. A missing block is skipped, but a failing read returns false
        /// without storing the item. readDescBlock overwrites iEncryptionType with the detected
        /// type before it is passed to readListBlock. Dictionary.Add throws on a repeated sub-node
        /// ID, which ends the calling readListBlock with false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readAttachmentObject(int iEncryptionType, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            BTreeIndexLeafNode indexDescStream;
            BTreeIndexLeafNode indexDataTreeStream;
            MessageItem dT = new MessageItem();
            int iMailItemType = 0;
            if (childNode.DescID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(childNode.DescID, out indexDescStream))
            {
                if (!readDescBlock(ref iMailItemType, ref iEncryptionType, ref indexDescStream, ref dT))
                    return false;
                dT.EnryptionType = iEncryptionType;
            }
            if (childNode.ListID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(childNode.ListID, out indexDataTreeStream))
            {
                if (!readListBlock(ref iEncryptionType, ref indexDataTreeStream, ref dT))
                    return false;
            }
            MessageItem.ListDNodeItem itemTemp = new MessageItem.ListDNodeItem();
            itemTemp.ContDNode = dT;
            p_contTblObj.ListDNodesItemsData.Add(childNode.Id, itemTemp);
            return true;
        }

        /// <summary>
        /// Gathers the data blocks of a direct-data sub-node and stores them, decoded and joined in
        /// order, as RawData under the sub-node ID. The node's encryption type picks the layout:
        /// 0x04 is a list whose entries name further lists, 0x03 is a list of data blocks, and any
        /// other type is a single data block. A list whose block IDs cannot all be resolved fails
        /// the call. A descriptor ID that does not resolve returns true without storing anything.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readLTPDirectData(int p_iEncryption, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            BTreeIndexLeafNode indexDescStream;
            ArrayList alTemp = null;
            ArrayList alTemp2 = null;
            int blockCount = 0;
            int descCount = 0;
            uint sizeBlock = 0;
            uint sizeDesc = 0;
            long blockID = 0;
            int encRootTmp = 0;
            if (childNode.DescID > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(childNode.DescID, out indexDescStream))
            {
                try
                {
                    if (!getEncryptionType(ref encRootTmp, ref indexDescStream))
                        return false;

                    if (encRootTmp == 0x04)
                    {
                        // List header layout: a skipped 16-bit field, a 16-bit entry count and a
                        // 32-bit total size, followed from offset +8 by 64-bit block IDs.
                        m_fileStream.Seek(indexDescStream.Offset, SeekOrigin.Begin);
                        m_BinaryReader.ReadInt16();
                        blockCount = m_BinaryReader.ReadUInt16() & 0xFFFF;
                        sizeBlock = m_BinaryReader.ReadUInt32();
                        // The total size from the header is written to p_contTblObj.Size,
                        // replacing any size the item held.
                        p_contTblObj.Size = (int)sizeBlock;
                        alTemp2 = new ArrayList();
                        m_fileStream.Seek(indexDescStream.Offset + 8, SeekOrigin.Begin);
                        for (int i = 0; i < blockCount && m_fileStream.Position + 8 <= m_fileStream.Length; i++)
                        {
                            blockID = 0;
                            BTreeIndexLeafNode tempTBlockNode = new BTreeIndexLeafNode();
                            blockID = m_BinaryReader.ReadInt64();
                            // The mask clears the top bit and the lowest bit before lookup, so an
                            // ID stored as 0x25 is looked up as 0x24.
                            blockID = blockID & 0x7FFFFFFFFFFFFFFE;
                            // Reading stops at the first zero or unknown ID, or when fewer than 8
                            // bytes remain in the file; the count check below then rejects the
                            // list.
                            if (blockID <= 0 || !PSTReaderManager.m_uniqueIndexDictList.TryGetValue(blockID, out tempTBlockNode))
                                break;
                            alTemp2.Add(tempTBlockNode);
                        }
                        if (alTemp2 != null && alTemp2.Count != blockCount)
                        {
                            return false;
                        }
                    }
                    // For 0x04, each list gathered above is walked; for 0x03, the node itself is
                    // the only list. Counts are summed, so lists of 3 and 4 entries must yield 7
                    // resolved blocks.
                    if (encRootTmp == 0x03 || alTemp2 != null)
                    {
                        if (alTemp2 == null)
                        {
                            alTemp2 = new ArrayList();
                            alTemp2.Add(indexDescStream);
                        }
                        alTemp = new ArrayList();
                        descCount = 0;
                        sizeDesc = 0;
                        foreach (BTreeIndexLeafNode rootData in alTemp2)
                        {
                            m_fileStream.Seek(rootData.Offset, SeekOrigin.Begin);
                            m_BinaryReader.ReadInt16();
                            blockCount = m_BinaryReader.ReadUInt16() & 0xFFFF;
                            sizeBlock = m_BinaryReader.ReadUInt32();
                            descCount = descCount + blockCount;
                            sizeDesc = sizeDesc + sizeBlock;
                            m_fileStream.Seek(rootData.Offset + 8, SeekOrigin.Begin);
                            for (int i = 0; i < blockCount && m_fileStream.Position + 8 <= m_fileStream.Length; i++)
                            {
                                blockID = 0;
                                BTreeIndexLeafNode tempTBlockNode = new BTreeIndexLeafNode();
                                blockID = m_BinaryReader.ReadInt64();
                                blockID = blockID & 0x7FFFFFFFFFFFFFFE;
                                if (blockID <= 0 || !PSTReaderManager.m_uniqueIndexDictList.TryGetValue(blockID, out tempTBlockNode))
                                    break;
                                alTemp.Add(tempTBlockNode);
                            }
                        }
                        if (alTemp != null && alTemp.Count != descCount)
                        {
                            return false;
                        }
                    }

                    if ((encRootTmp != 0x04 && encRootTmp != 0x03) || alTemp != null)
                    {
                        int encRootTemp2 = 0;
                        // Data blocks are decoded with the item's encryption type when it is 0, 1,
                        // 2, 8, 9 or 10, and with 1 otherwise, not with the type detected for this
                        // sub-node.
                        if (p_contTblObj.EnryptionType == 0 || p_contTblObj.EnryptionType == 1 || p_contTblObj.EnryptionType == 2
                            || p_contTblObj.EnryptionType == 8 || p_contTblObj.EnryptionType == 9 || p_contTblObj.EnryptionType == 10)
                        {
                            encRootTemp2 = p_contTblObj.EnryptionType;
                        }
                        else
                        {
                            encRootTemp2 = 0x01;
                        }
                        // A sub-node of neither list type is itself the single data block.
                        if (alTemp == null)
                        {
                            alTemp = new ArrayList();
                            alTemp.Add(indexDescStream);
                        }
                        // The buffer is sized from the index sizes, so blocks of 100 and 60 bytes
                        // give 160 bytes, with the second copied from offset 100. If a block fails
                        // to decode, the loop stops and the rest of the buffer stays zero.
                        int fullBlockSize = 0;
                        foreach (BTreeIndexLeafNode rootNode in alTemp)
                        {
                            fullBlockSize = fullBlockSize + rootNode.Size;
                        }
                        int iTemp = 0;
                        byte[] bDataTemp = new byte[fullBlockSize];
                        byte[] bTempNode = new byte[0];
                        foreach (BTreeIndexLeafNode rootNode in alTemp)
                        {
                            bTempNode = new byte[rootNode.Size];
                            if (!decryptNodePageSimple(encRootTemp2, rootNode, ref bTempNode))
                            {
                                break;
                            }

                            Array.Copy(bTempNode, 0, bDataTemp, iTemp, bTempNode.Length);
                            iTemp = iTemp + bTempNode.Length;
                        }
                        MessageItem.ListDNodeItem itemTemp = new MessageItem.ListDNodeItem();
                        itemTemp.RawData = bDataTemp;
                        // Dictionary.Add throws on a repeated sub-node ID; the catch below logs
                        // that and returns false.
                        p_contTblObj.ListDNodesItemsData.Add(childNode.Id, itemTemp);
                    }
                }
                catch (Exception exc)
                {
                    m_objLogFile.Fatal("readLTPDirectData : Exception reading direct data(DescID)=" + childNode.DescID.ToString() + "; Exception : " + exc.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a table-context node into p_dataTable, creating the table when it is null. The
        /// descriptor block and the list block are each read when their ID resolves to a block
        /// inside the file. A missing block is skipped, but a failed read returns false. read7CRows
        /// then builds the item's columns and rows, and Read7CRowsFromMessageItem copies them into
        /// the table. Exceptions are logged and return false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readFolderTableContext(BTreeDescLeafNode p_TableNodeObj, ref DataTable p_dataTable)
        {
            BTreeIndexLeafNode indexDescStream;
            BTreeIndexLeafNode indexDataTreeStream;
            MessageItem p_contItemObj;
            int p_iMailItemType = 0;
            // p_iEncryption stays 0 when no descriptor block is read, and readListBlock then
            // receives 0.
            int p_iEncryption = 0;
            long tblDId;
            long tblLId;

            if (p_dataTable == null)
                p_dataTable = new DataTable();

            try
            {
                p_iMailItemType = 0;
                tblDId = p_TableNodeObj.DescID;
                tblLId = p_TableNodeObj.ListID;
                p_contItemObj = new MessageItem();

                if ((tblDId > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(tblDId, out indexDescStream)) && ((indexDescStream.Offset + indexDescStream.Size) <= this.m_fileStream.Length))
                    if (!readDescBlock(ref p_iMailItemType, ref p_iEncryption, ref indexDescStream, ref p_contItemObj))
                        return false;

                if ((tblLId > 0 && PSTReaderManager.m_uniqueIndexDictList.TryGetValue(tblLId, out indexDataTreeStream)) && ((indexDataTreeStream.Offset + indexDataTreeStream.Size) <= this.m_fileStream.Length))
                {
                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                    if (!readListBlock(ref p_iEncryption, ref indexDataTreeStream, ref p_contItemObj))
                        return false;
                }

                if (!read7CRows(ref p_contItemObj))
                    return false;

                Read7CRowsFromMessageItem(ref p_contItemObj, ref p_dataTable);

                // The item's reference to its raw pages is dropped once the rows are copied into
                // p_dataTable.
                p_contItemObj.ByteArrPages = null;

                return true;
            }
            catch (Exception exc)
            {
                m_objLogFile.Fatal("recoverContacts : Exception recovering contacts; Exception : " + exc.Message);
                return false;
            }
        }
    }
}
