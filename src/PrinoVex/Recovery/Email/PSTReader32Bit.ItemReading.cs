/*
 * Turns the property data of recovered message items into DataTable rows and columns, and reads
 * the raw blocks those items are built from. readDescBlock picks a block reader from the type code
 * that getEncryptionType reports. readListBlock walks an item's subnode tree, recursing through
 * readAttachmentObject for nested items and gathering raw streams through readLTPDirectData into
 * the item's ListDNodesItemsData. readNameToIDMapping fills the shared m_IDToNameDictList, which
 * getActualName then uses to turn hex-named property columns into readable names, so the mapping
 * has to be read before rows are named. A failure on one property is usually ignored so the row
 * survives, while a failing block is logged and reported as false.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using PrinoVex.Recovery.Email;
using log4net;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Copies a table-context item's columns and rows into f_dataTableObj. Each entry in
        /// _7CColumns gives one DataColumn named by the lowercase hex of its ItemType, so 0x0E07
        /// becomes "e07". Each entry in _7CRows gives one DataRow. Each cell's bytes are turned
        /// into text according to its RefType, and a cell whose type is not handled stays DBNull.
        /// The table must not already hold a column of the same name, because Columns.Add throws on
        /// a duplicate and the outer catch rethrows it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Read7CRowsFromMessageItem(ref MessageItem f_contItemObj, ref System.Data.DataTable f_dataTableObj)
        {
            int iDataInt = 0;
            string sTempColName = string.Empty;
            string sDataText = string.Empty;

            try
            {

                // Null inputs leave the table untouched and throw nothing.
                if (f_dataTableObj == null || f_contItemObj == null)
                {
                    return;
                }

                foreach (MessageItem._7CCol_Or_TCOLDESC colInfo in f_contItemObj._7CColumns)
                {
                    f_dataTableObj.Columns.Add(colInfo.ItemType.ToString("x"));
                }

                // Columns are added before this check, so an item with no rows still gives a table
                // with its schema.
                if (f_contItemObj._7CRows == null)
                {
                    return;
                }

                // Each row is an ArrayList of _7CDataElement. Cells are matched to columns by
                // name, not by position, so a cell whose ItemType has no column throws inside the
                // inner try and is skipped.
                foreach (ArrayList row in f_contItemObj._7CRows)
                {
                    DataRow dr = f_dataTableObj.NewRow();
                    foreach (MessageItem._7CDataElement data in row)
                    {
                        // This try covers one cell. A Data array too short for the BitConverter
                        // read, or a column name that is not in the table, drops only that cell,
                        // and the row is still added.
                        try
                        {
                            sDataText = string.Empty;
                            sTempColName = data.ItemType.ToString("x");
                            if (data.RefType == 0x0002)
                            {
                                // Two bytes are read as a signed 16-bit value and widened to int,
                                // so the bytes FF FF give "-1".
                                iDataInt = (int)BitConverter.ToInt16(data.Data, 0);
                                dr[sTempColName] = iDataInt.ToString();
                            }
                            else if (data.RefType == 0x0003)
                            {
                                iDataInt = BitConverter.ToInt32(data.Data, 0);
                                dr[sTempColName] = iDataInt.ToString();
                            }
                            else if (data.RefType == 0x0004)
                            {
                                // Float and double text use the current culture's number format.
                                float iTempDataFloat = BitConverter.ToSingle(data.Data, 0);
                                dr[sTempColName] = iTempDataFloat.ToString();
                            }
                            else if (data.RefType == 0x0005)
                            {
                                double iTempDataDouble = BitConverter.ToDouble(data.Data, 0);
                                dr[sTempColName] = iTempDataDouble.ToString();
                            }
                            else if (data.RefType == 0x0006)
                            {
                                Int64 iTempDataInt64 = BitConverter.ToInt64(data.Data, 0);
                                dr[sTempColName] = iTempDataInt64.ToString();
                            }
                            else if (data.RefType == 0x0007)
                            {
                                // The eight bytes are a double counting days in OLE Automation
                                // form, converted with DateTime.FromOADate. The text uses the
                                // current culture's date format.
                                DateTime iDataDateTime = DateTime.FromOADate(BitConverter.ToDouble(data.Data, 0));
                                dr[sTempColName] = iDataDateTime.ToString();
                            }
                            else if (data.RefType == 0x000A)
                            {
                                // RefType 0x000A is read exactly like 0x0003, as a signed 32-bit
                                // value.
                                iDataInt = BitConverter.ToInt32(data.Data, 0);
                                dr[sTempColName] = iDataInt.ToString();
                            }
                            else if (data.RefType == 0x000B)
                            {
                                // ToBoolean looks only at the first byte, so any nonzero first
                                // byte gives "1".
                                if (BitConverter.ToBoolean(data.Data, 0))
                                {
                                    dr[sTempColName] = "1";
                                }
                                else
                                {
                                    dr[sTempColName] = "0";
                                }
                            }
                            else if (data.RefType == 0x0014)
                            {
                                dr[sTempColName] = BitConverter.ToInt64(data.Data, 0).ToString();
                            }
                            else if (data.RefType == 0x0040)
                            {
                                // FromFileTime treats the value as 100-nanosecond ticks in UTC and
                                // returns local time, so the text depends on the machine's time
                                // zone. A negative or too large value throws and the cell is
                                // skipped.
                                DateTime iDataDateTime = DateTime.FromFileTime(BitConverter.ToInt64(data.Data, 0));
                                dr[sTempColName] = iDataDateTime.ToString();
                            }
                            else if (data.RefType == 0x001E)
                            {
                                // Converting from Latin-1 to UTF-8 and decoding the result gives
                                // the same text as decoding the bytes as Latin-1 directly: each
                                // byte becomes the character with the same code.
                                sDataText = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, data.Data));
                                dr[sTempColName] = sDataText;
                            }
                            else if (data.RefType == 0x001F)
                            {
                                // The bytes are decoded as UTF-16 little-endian, two bytes per
                                // character.
                                sDataText = Encoding.Unicode.GetString(data.Data);
                                dr[sTempColName] = sDataText;
                            }
                            else if (data.RefType == 0x0048)
                            {
                                // The Guid constructor needs exactly 16 bytes. Any other length
                                // throws, and the cell is left empty.
                                Guid iGuidVal = new Guid(data.Data);
                                dr[sTempColName] = iGuidVal.ToString();
                            }
                            else if (data.RefType == 0x0102)
                            {
                                StringBuilder hexByteStr;
                                // The whole Data array is rendered by hexBytesToString, and the
                                // StringBuilder it produces is stored as the cell value.
                                hexBytesToString(data.Data, 0, data.Data.Length, out hexByteStr);
                                dr[sTempColName] = hexByteStr;
                            }


                        }
                        catch (Exception)
                        {
                        }
                    }


                    // A row whose cells all failed is still added, keeping one table row for each
                    // entry in _7CRows.
                    f_dataTableObj.Rows.Add(dr);

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Renames each column of the row's table whose name parses as hexadecimal, and returns
        /// false only when the row is null. For each such ID it first looks in m_IDToNameDictList.
        /// An entry carrying a string name supplies that name directly, while an entry with a
        /// numeric iValue replaces the ID, which getItemNameFrmItemType then looks up. Columns
        /// whose names do not parse as hex are skipped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool getActualName(ref DataRow f_DataRowObj)
        {
            int iNamedPropertyCntr = 0;
            int iID = 0;
            DataColumn dataColObj = null;
            string itemName = string.Empty;

            if (f_DataRowObj != null)
            {


                for (int iColIterator = 0; iColIterator < f_DataRowObj.Table.Columns.Count; iColIterator++)
                {
                    iID = 0;
                    dataColObj = null;
                    itemName = string.Empty;

                    dataColObj = f_DataRowObj.Table.Columns[iColIterator];
                    try
                    {
                        // AllowHexSpecifier parses "8005" as 0x8005 without a prefix. A name that
                        // is not hex, or is longer than eight hex digits, throws here and the
                        // column is skipped.
                        iID = int.Parse(dataColObj.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    NameToIDEntry tempNIDEntry;
                    // Example: an entry whose iValue is 0x10 makes column "8005" be named as
                    // property 0x10. An entry whose iValue is -1 supplies its data string as the
                    // name.
                    if (m_IDToNameDictList.TryGetValue(iID, out tempNIDEntry))
                    {
                        if (tempNIDEntry.iValue != -1)
                        {
                            iID = tempNIDEntry.iValue;
                        }
                        else
                        {
                            itemName = tempNIDEntry.data;
                        }
                    }

                    // When neither source gives a name, a fallback is built from a fixed prefix, a
                    // counter local to this call, a dash and the hex ID after remapping. The
                    // second unnamed column in one call therefore ends in "2-" followed by its hex
                    // ID.
                    if (itemName == string.Empty && !getItemNameFrmItemType(iID, ref itemName))
                    {
                        iNamedPropertyCntr++;
                        itemName = "##PrinoVex#Recovered#Field##" + iNamedPropertyCntr.ToString() + "-" + iID.ToString("x");
                    }

                    // A name already held by another column leaves this column under its hex name,
                    // because setting ColumnName to an existing name would throw.
                    if (!f_DataRowObj.Table.Columns.Contains(itemName))
                    {
                        dataColObj.ColumnName = itemName;
                    }

                }


                return true;
            }


            return false;
        }


        /// <summary>
        /// Writes each property in the item's DataItems into one cell of f_DataRowObj. The first
        /// time a property is seen, a column is added to the row's table, typed byte[] for binary
        /// properties and string for every other type. getItemValue supplies each value, which is
        /// cast to string or byte[] to match the column chosen.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ReadDataRowFromMessageItem(ref MessageItem f_contItemObj, ref System.Data.DataRow f_DataRowObj)
        {
            string sType = string.Empty;
            string sData = string.Empty;
            byte[] arrData = null;
            object tempObj = new object();
            MessageItem.listdata f_itemData = new MessageItem.listdata();
            string sTempColName = string.Empty;




            foreach (object sData_Item in f_contItemObj.DataItems)
            {
                sType = string.Empty;
                sData = string.Empty;
                f_itemData = (MessageItem.listdata)sData_Item;
                // The column is named by the lowercase hex of ItemType, the same form that
                // getActualName parses back into an ID.
                sTempColName = f_itemData.ItemType.ToString("x");
                // A failing getItemValue, or a value that does not fit the cast, drops only this
                // property.
                try
                {
                    if (f_itemData.RefType != (short)PropertyType.PT_BINARY)
                    {
                        if (f_DataRowObj.Table.Columns.IndexOf(sTempColName) == -1)
                        {
                            f_DataRowObj.Table.Columns.Add(sTempColName, typeof(string));
                        }

                        if (f_DataRowObj.Table.Columns.IndexOf(sTempColName) != -1)
                        {
                            // tempObj is reused for every item, and whatever getItemValue leaves
                            // in it is cast to string. An InvalidCastException skips just this
                            // cell.
                            getItemValue(ref f_contItemObj, ref f_itemData, ref tempObj);
                            sData = (string)tempObj;

                            f_DataRowObj[sTempColName] = sData;
                        }

                    }
                    else if (f_itemData.RefType == (short)PropertyType.PT_BINARY)
                    {
                        if (f_DataRowObj.Table.Columns.IndexOf(sTempColName) == -1)
                        {
                            f_DataRowObj.Table.Columns.Add(sTempColName, typeof(byte[]));
                        }

                        if (f_DataRowObj.Table.Columns.IndexOf(sTempColName) != -1)
                        {
                            getItemValue(ref f_contItemObj, ref f_itemData, ref tempObj);
                            arrData = (byte[])tempObj;

                            f_DataRowObj[sTempColName] = arrData;
                        }
                    }

                }
                catch (Exception e)
                {
                }

            }




            // Renaming comes last because getActualName finds the columns by the hex names given
            // above.
            getActualName(ref f_DataRowObj);
        }

        /// <summary>
        /// Builds the named-property map in m_IDToNameDictList from the item p_contactObj points
        /// to. The item's descriptor block must read, and so must its list block when ListID is
        /// nonzero. After that, exactly one property with ItemType 0x0003 and one with 0x0004 must
        /// be found: the first holds 8-byte entries, the second the name strings they point into.
        /// Each entry is stored under its iMap key, overwriting any earlier entry with that key.
        /// The dictionary is not cleared first, so entries from earlier calls stay.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNameToIDMapping(ref BTreeDescLeafNode p_contactObj)
        {
            BTreeIndexLeafNode IDesc, IList;
            MessageItem.listdata f_itemData;
            byte[] GuidBytes = null, NamesBytes = null;
            System.IO.Stream rdStreamGuids = null, rdStreamNames = null;
            System.IO.BinaryReader brGuid = null, brName = null;
            int iGuidCnt = 0, iNameCnt = 0;
            int iMailItemType = 0, iEncryption = 0, iNameMapLen = 0;
            long descID = 0, listID = 0;

            object tempObj = new object();


            descID = p_contactObj.DescID;
            listID = p_contactObj.ListID;
            MessageItem contTblobj = new MessageItem();
            GuidBytes = new byte[0];
            NamesBytes = new byte[0];

            // The block must lie inside the file: Offset + Size past m_fileStream.Length fails, as
            // does a zero DescID or one missing from m_uniqueIndexDictList.
            if (descID > 0 && m_uniqueIndexDictList.TryGetValue(descID, out IDesc) && (IDesc.Offset + IDesc.Size) <= m_fileStream.Length)
            {
                if (!readDescBlock(ref iMailItemType, ref iEncryption, ref IDesc, ref contTblobj))
                {
                    return false;
                }
                // The code recorded here is what readListBlock later uses for this item's nested
                // items and raw streams.
                contTblobj.EnryptionType = iEncryption;
            }
            else
            {
                return false;
            }


            // A missing list block is accepted only when ListID is zero. A nonzero ID that cannot
            // be found, or that runs past the end of the file, fails.
            if (listID > 0 && m_uniqueIndexDictList.TryGetValue(listID, out IList) && (IList.Offset + IList.Size) <= m_fileStream.Length)
            {
                contTblobj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                if (!readListBlock(ref iEncryption, ref IList, ref contTblobj))
                {
                    return false;
                }
            }
            else if (listID != 0)
            {
                return false;
            }


            // The loop counts matches instead of stopping at the first, so a second property of
            // either ItemType is caught by the check below. The last value read is the one kept.
            foreach (object sData_Item in contTblobj.DataItems)
            {
                f_itemData = (MessageItem.listdata)sData_Item;

                if (f_itemData.ItemType == 0x0003)
                {
                    getItemValue(ref contTblobj, ref f_itemData, ref tempObj);
                    GuidBytes = (byte[])tempObj;

                    iGuidCnt++;
                }

                if (f_itemData.ItemType == 0x0004)
                {
                    getItemValue(ref contTblobj, ref f_itemData, ref tempObj);
                    NamesBytes = (byte[])tempObj;

                    iNameCnt++;
                }

            }


            // Example: a 24-byte entry buffer gives three entries. The whole mapping is rejected
            // when the entry buffer is 8 bytes or less or not a multiple of 8, or when the names
            // buffer is one byte or less.
            if (GuidBytes != null && NamesBytes != null && GuidBytes.Length > 8 && NamesBytes.Length > 1 && iGuidCnt == 1 && iNameCnt == 1 && GuidBytes.Length % 8 == 0)
            {
                iNameMapLen = GuidBytes.Length / 8;


                rdStreamGuids = new System.IO.MemoryStream(GuidBytes);
                brGuid = new System.IO.BinaryReader(rdStreamGuids);

                rdStreamNames = new System.IO.MemoryStream(NamesBytes);
                brName = new System.IO.BinaryReader(rdStreamNames);




                rdStreamGuids.Position = 0;
                rdStreamNames.Position = 0;


                for (int i = 0; i < iNameMapLen; i++)
                {
                    NameToIDEntry nameIdEntry = new NameToIDEntry();
                    // Each 8-byte entry is a 32-bit value, a 16-bit type and a 16-bit index. The
                    // stored index plus 0x8000 becomes iMap, so a stored 2 gives key 0x8002.
                    nameIdEntry.iExtended = brGuid.ReadInt32();
                    nameIdEntry.iType = brGuid.ReadUInt16() & 0xffff;
                    nameIdEntry.iMap = (brGuid.ReadUInt16() & 0xffff) + 0x8000;


                    // When bit 0 of iType is set, iExtended is a byte offset into NamesBytes where
                    // a 32-bit length comes before UTF-16 text. Otherwise iExtended is the numeric
                    // value itself.
                    if ((nameIdEntry.iType & 0x1) == 0x1)
                    {
                        int iNameLen = 0;
                        // The length is read only when the offset and the four bytes after it lie
                        // inside the buffer. The text is read only when offset + 4 + length fits.
                        // If either check fails, data and iValue are not set here, and the entry
                        // is still stored.
                        if ((nameIdEntry.iExtended >= 0) && (nameIdEntry.iExtended + 4 < NamesBytes.Length))
                        {
                            rdStreamNames.Position = nameIdEntry.iExtended;
                            iNameLen = brName.ReadInt32();
                        }
                        if ((iNameLen > 0) && (nameIdEntry.iExtended >= 0) && ((nameIdEntry.iExtended + iNameLen + 4) <= NamesBytes.Length))
                        {
                            nameIdEntry.data = string.Empty;
                            nameIdEntry.iValue = -1;
                            // Example: iExtended 16 and a stored length of 10 read bytes 20 to 29
                            // as five UTF-16 characters. An iValue of -1 marks the entry as named
                            // for getActualName.
                            nameIdEntry.data = System.Text.Encoding.Unicode.GetString(NamesBytes, nameIdEntry.iExtended + 4, iNameLen);


                        }
                    }
                    else
                    {
                        nameIdEntry.iValue = nameIdEntry.iExtended;
                    }

                    // The indexer replaces any existing entry with the same key instead of
                    // throwing as Add would.
                    m_IDToNameDictList[nameIdEntry.iMap] = nameIdEntry;

                }


                // When a fixed debug directory exists, the whole m_IDToNameDictList is written
                // there as CSV with hex fields, including entries left from earlier calls. Any I/O
                // exception is ignored and does not change the result.
                try
                {
                    if (System.IO.Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
                    {
                        System.IO.FileInfo f_file = new System.IO.FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Name-To-ID mapping.csv");


                        System.IO.StreamWriter sw = f_file.CreateText();
                        sw.WriteLine("Name-To-ID mapping");
                        sw.WriteLine("Sr. No,ID,Map,Type,Data/Value");

                        int iCounter = 0;
                        foreach (KeyValuePair<int, NameToIDEntry> colInfo in m_IDToNameDictList)
                        {
                            // Named entries write their text in the last column, and numeric
                            // entries write iValue in hex.
                            if (colInfo.Value.data != null)
                            {
                                sw.WriteLine("{0},{1},{2},{3},{4}", (++iCounter), colInfo.Value.iExtended.ToString("x"), colInfo.Value.iMap.ToString("x"), colInfo.Value.iType.ToString("x"), colInfo.Value.data);
                            }
                            else
                            {
                                sw.WriteLine("{0},{1},{2},{3},{4}", (++iCounter), colInfo.Value.iExtended.ToString("x"), colInfo.Value.iMap.ToString("x"), colInfo.Value.iType.ToString("x"), colInfo.Value.iValue.ToString("x"));

                            }


                        }


                        if (sw != null)
                        {
                            sw.Close();
                            sw = null;
                        }

                        f_file = null;
                    }
                }
                catch (Exception s)
                {

                }

                // True is returned even when the debug dump fails.
                return true;
            }



            return false;

        }


        /// <summary>
        /// Replaces m_dTblEmail with a new empty table named "Email", dropping any rows held
        /// before. A failure is logged as fatal and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool initMailTable()
        {
            try
            {
                m_dTblEmail = new System.Data.DataTable("Email");

                m_dTblEmail.Columns.Clear();
                m_dTblEmail.Rows.Clear();

                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("initMailTable : Exception initializing mail table; Exception : " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Reads one descriptor block into p_contItemObj by dispatching on the code that
        /// getEncryptionType stores in p_iEncryption: 4 goes to readXXBlock, 3 to readXBlock, 0 to
        /// readNormalBCBlock, 1 to readCompressibleBCBlock, 8 to readNormal7CBlock and 9 to
        /// readCompressible7CBlock. Codes 2 and 10, and any other value, return false without
        /// reading. The code is passed by ref so the caller learns which one was used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readDescBlock(ref int p_iMailItemType, ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bRetValue = true;

            try
            {
                #region Decryption
                // A failed lookup only marks the result false. Dispatch still runs on whatever
                // p_iEncryption then holds, so the item may be partly filled while the caller sees
                // false.
                if (!getEncryptionType(ref p_iEncryption, ref p_IndexNodeObj))
                {

                    bRetValue = false;
                }

                if (p_iEncryption == 4)
                {
                    if (!readXXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 3)
                {
                    if (!readXBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 0)
                {
                    if (!readNormalBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 1)
                {
                    if (!readCompressibleBCBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 2)
                {
                    bRetValue = false;
                }
                else if (p_iEncryption == 8)
                {
                    if (!readNormal7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 9)
                {
                    if (!readCompressible7CBlock(ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                    {
                        bRetValue = false;
                    }
                }
                else if (p_iEncryption == 10)
                {
                    bRetValue = false;
                }
                else
                {
                    bRetValue = false;
                }
                #endregion Decryption							
            }
            catch (Exception e)
            {
                // An exception from any reader is logged with the block's file offset and turned
                // into false.
                m_objLogFile.Fatal("readDescBlock : Exception recovering item(offset)=" + p_IndexNodeObj.Offset + "; Exception : " + e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }


        /// <summary>
        /// Reads a block of code 9. decryptNodePage fills ByteArrPages, then readPageMetaData(0,
        /// ...) fills PDataPages. Unlike readNormalBCBlock it reads no mapping record, so
        /// p_iMailItemType stays as passed. Both lists are replaced before use, dropping pages from
        /// any earlier read into the same item.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readCompressible7CBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                if (!decryptNodePage(9, p_IndexNodeObj, ref p_contItemObj))
                {
                    return false;
                }

                p_contItemObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_contItemObj))
                {
                    return false;
                }


                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)=" + p_IndexNodeObj.Offset + "; Exception : " + e.Message);

                return false;
            }

        }

        #region XBlockDecryption

        /// <summary>
        /// Reads a block of code 0 in three dependent steps. decryptNodePage fills ByteArrPages,
        /// readPageMetaData builds PDataPages from them, and readMappingRecord sets p_iMailItemType
        /// from that metadata. Any step that fails stops the chain with false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNormalBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_tempDNode, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new System.Collections.ArrayList();
                if (!decryptNodePage(0, p_tempDNode, ref p_tempTblObj))
                {
                    return false;
                }

                p_tempTblObj.PDataPages = new System.Collections.ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                {
                    return false;
                }

                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("readNormalBCBlock : Exception recovering Normal BC Block(offset)=" + p_tempDNode.Offset + "; Exception : " + e.Message);
                return false;
            }
        }
        #endregion XBlockDecryption

        #region XXBlockDecryption


        /// <summary>
        /// Reads the subnode tree at p_LIDNode and loads each subnode into p_contTblObj according
        /// to the low five bits of its ID. The signature and count at the start of the block select
        /// readSubnodeIntermediateBlock or readSubnodeLeafBlock, which fill SLNodes. Subnodes then
        /// fill attachmentTable, recipientTable or ListDNodesItemsData; the last is filled through
        /// readAttachmentObject, which can recurse back into this method, and through
        /// readLTPDirectData. Finally each nested item stored under an ID whose low bits are 0x05
        /// becomes a row of attachmentObjectTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readListBlock(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            try
            {
                // This replaces any dictionary the caller set up, so entries from earlier reads
                // into this item are dropped.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                #region LTP Node Deocding
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                byte bTemp1 = m_BinaryReader.ReadByte(); //signature 
                byte bTemp2 = m_BinaryReader.ReadByte(); //signature
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                // After seeking back, the first two bytes are read again as a little-endian 16-bit
                // signature, so bytes 02 01 give 0x102.
                int iSignature = m_BinaryReader.ReadUInt16() & 0xffff;
                int iPageCnt = m_BinaryReader.ReadUInt16() & 0xffff;
                // The counts are bounded: under 1021 for the intermediate form and under 681 for
                // the leaf form. A zero or out-of-range count, or any other signature, leaves
                // SLNodes untouched.
                if (iSignature == 0x102 && iPageCnt > 0 && iPageCnt < 1021)
                {
                    readSubnodeIntermediateBlock(ref p_LIDNode, ref p_contTblObj); ;  //Callfunction to build internod block and its entries						
                }
                if (iSignature == 0x002 && iPageCnt > 0 && iPageCnt < 681) //no internode pages 
                {
                    readSubnodeLeafBlock(ref p_LIDNode, ref p_contTblObj);//callfunctiont o build leaf block

                }
                int iLowNib = 0;

                if (p_contTblObj.SLNodes != null)
                {

                    foreach (SubnodeLeafEntry childNode in p_contTblObj.SLNodes) //call function to build subnode leaf entries for all node
                    {
                        iLowNib = 0;
                        // Example: ID 0x671 has low bits 0x11 and goes to the first table branch;
                        // ID 0x2345 has low bits 0x05 and is read as a nested item.
                        iLowNib = (int)(childNode.Id) & 0x1f;

                        // A table that fails partway is not kept with its rows missing.
                        if (iLowNib == 0x11 && p_contTblObj.attachmentTable == null)
                        {
                            // Only the first subnode of each table kind is read. Later ones with
                            // the same low bits find the table already set and are passed over.
                            if (!readTableContext(p_iEncryption, childNode, out p_contTblObj.attachmentTable))
                                p_contTblObj.attachmentTable = null;
                        }
                        else if (iLowNib == 0x12 && p_contTblObj.recipientTable == null)
                        {
                            if (!readTableContext(p_iEncryption, childNode, out p_contTblObj.recipientTable))
                                p_contTblObj.recipientTable = null;
                        }
                        else if (iLowNib == 0x05)
                        {
                            // A nested item is read with the parent's code when that code is 0, 1,
                            // 2, 8, 9 or 10, and with 1 otherwise.
                            int iMailType = 1;
                            if (p_contTblObj.EnryptionType == 0 || p_contTblObj.EnryptionType == 1 || p_contTblObj.EnryptionType == 2 || p_contTblObj.EnryptionType == 8 || p_contTblObj.EnryptionType == 9 || p_contTblObj.EnryptionType == 10)
                            {
                                iMailType = p_contTblObj.EnryptionType;
                            }

                            // A false result is ignored and the loop goes on. An exception, such
                            // as a duplicate subnode ID in Dictionary.Add, ends the whole method
                            // through the outer catch.
                            readAttachmentObject(iMailType, ref p_contTblObj, childNode);
                        }
                        else if (iLowNib == 0x1f)  // to be extracted as it is for mail bodies and big binaries
                        {
                            // The result is ignored. On failure no raw data is stored for this
                            // subnode.
                            readLTPDirectData(p_iEncryption, ref p_contTblObj, childNode);
                        }

                    }
                }
                #endregion LTP Node Deocding

                // The table is created once and kept on the item, so repeated calls append rows to
                // it.
                if (p_contTblObj.attachmentObjectTable == null)
                {
                    p_contTblObj.attachmentObjectTable = new System.Data.DataTable();
                }

                System.Data.DataTable dtTemp = p_contTblObj.attachmentObjectTable;
                if (p_contTblObj.ListDNodesItemsData != null)
                {
                    foreach (KeyValuePair<long, MessageItem.ListDNodeItem> attItem in p_contTblObj.ListDNodesItemsData)
                    {
                        MessageItem.ListDNodeItem leafDNode = attItem.Value;

                        // Only nested items become rows. Raw streams stored by readLTPDirectData
                        // sit under IDs with low bits 0x1f and are skipped here.
                        if ((attItem.Key & 0x1f) == 0x5)
                        {
                            MessageItem attDNode = leafDNode.ContDNode;

                            string sType = string.Empty;
                            object tempObj = new object();

                            System.Data.DataRow dr = dtTemp.NewRow();
                            DataColumn col = new DataColumn();

                            MessageItem.listdata itemData = new MessageItem.listdata();

                            DataColumn colTemp = new DataColumn();
                            dr = dtTemp.NewRow();


                            string sTempColName = string.Empty;


                            foreach (object sData_Item in attDNode.DataItems)
                            {
                                try
                                {
                                    sType = string.Empty;
                                    itemData = (MessageItem.listdata)sData_Item;

                                    // Columns here are named by ItemType and RefType, four hex
                                    // digits each, so ItemType 0x1234 with RefType 0x001f becomes
                                    // "1234,001f". Because RefType is part of the name, a column
                                    // always gets one kind of value.
                                    sTempColName = itemData.ItemType.ToString("x4") + "," + itemData.RefType.ToString("x4");
                                    if (dtTemp.Columns.IndexOf(sTempColName) == -1 && itemData.RefType != (short)PropertyType.PT_BINARY)
                                    {
                                        dtTemp.Columns.Add(sTempColName, typeof(string));
                                    }
                                    else if (dtTemp.Columns.IndexOf(sTempColName) == -1 && itemData.RefType == (short)PropertyType.PT_BINARY)
                                    {
                                        dtTemp.Columns.Add(sTempColName, typeof(byte[]));
                                    }


                                    if (dtTemp.Columns.IndexOf(sTempColName) != -1)
                                    {

                                        if (itemData.RefType == (short)PropertyType.PT_BINARY)
                                        {
                                            // For a binary value, RefValue is looked up as a
                                            // subnode ID in the nested item's own
                                            // ListDNodesItemsData, so bytes that readLTPDirectData
                                            // stored there are used as they are. A found entry
                                            // with null RawData leaves the cell empty. Only a
                                            // missing entry falls back to getItemValue.
                                            int iListId = itemData.RefValue;
                                            MessageItem.ListDNodeItem tempDnode;
                                            if (attDNode.ListDNodesItemsData != null && attDNode.ListDNodesItemsData.TryGetValue((long)iListId, out tempDnode))
                                            {
                                                if (tempDnode.RawData != null)
                                                {
                                                    dr[sTempColName] = tempDnode.RawData;

                                                }
                                            }
                                            else
                                            {
                                                getItemValue(ref attDNode, ref itemData, ref tempObj);
                                                byte[] arrData = (byte[])tempObj;

                                                dr[sTempColName] = arrData;
                                            }
                                        }
                                        else
                                        {
                                            getItemValue(ref attDNode, ref itemData, ref tempObj);
                                            sType = (string)tempObj;

                                            dr[sTempColName] = sType;
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                }
                            }

                            // The row is added even when every property failed.
                            dtTemp.Rows.Add(dr);

                        }


                    }
                }


                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("recoverMails : Exception recovering item(offset)=" + p_contTblObj.FileOffset + "; Exception : " + e.Message);

                return false;
            }
        }

        /// <summary>
        /// Reads the nested item a subnode points to into a new MessageItem, and stores it, wrapped
        /// in a ListDNodeItem, in the parent's ListDNodesItemsData under the subnode ID. The
        /// descriptor and list blocks are each optional: a zero or unknown ID skips that part, so
        /// an item with neither is still stored empty. A block that exists but fails to read
        /// returns false and stores nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readAttachmentObject(int iEncryptionType, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            BTreeIndexLeafNode Idescnode, Ilistnode;
            MessageItem contTblObj = new MessageItem();
            int iMailItemType = 0;


            if (childNode.DescID > 0 && m_uniqueIndexDictList.TryGetValue(childNode.DescID, out Idescnode))
            {
                if (!readDescBlock(ref iMailItemType, ref iEncryptionType, ref Idescnode, ref contTblObj))
                {
                    return false;
                }
                // The code the descriptor was read with becomes the nested item's EnryptionType,
                // which its own subnodes use when their decoding code is chosen in readListBlock.
                contTblObj.EnryptionType = iEncryptionType;
            }


            if (childNode.ListID > 0 && m_uniqueIndexDictList.TryGetValue(childNode.ListID, out Ilistnode))
            {
                if (!readListBlock(ref iEncryptionType, ref Ilistnode, ref contTblObj))
                {
                    return false;
                }
            }

            MessageItem.ListDNodeItem leafContent = new MessageItem.ListDNodeItem();
            leafContent.ContDNode = contTblObj;
            // Dictionary.Add throws when this subnode ID is already present, and the exception is
            // not caught here.
            p_contTblObj.ListDNodesItemsData.Add(childNode.Id, leafContent);


            return true;
        }

        /// <summary>
        /// Stores the decoded bytes of a subnode's data stream as RawData in the parent's
        /// ListDNodesItemsData, under the subnode ID. The stream is either a single block, a block
        /// of code 3 that lists blocks, or a block of code 4 that lists code-3 blocks. The lists
        /// are resolved into an ordered set of blocks, each of which must be found in
        /// m_uniqueIndexDictList, and their decoded bytes are joined. Returns false when a list
        /// cannot be fully resolved or an exception is logged. A subnode without a usable DescID is
        /// skipped and returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readLTPDirectData(int p_iEncryption, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            BTreeIndexLeafNode descNode, IDescNode;
            ArrayList tempList = null, recheckList = null;
            int iCtr = 0;
            int iPagesCnt = 0, iPagesCntMain = 0;
            UInt32 size = 0;
            UInt32 sizeTotal = 0;

            long blockID = 0;
            int iCtr2 = 0, iEncryptin = 0;
            int iLen = 0;

            if (childNode.DescID > 0 && m_uniqueIndexDictList.TryGetValue(childNode.DescID, out descNode))
            {
                try
                {
                    if (!getEncryptionType(ref iEncryptin, ref descNode))
                    {

                        return false;
                    }



                    // The header is read as two skipped bytes, a 16-bit entry count and a 32-bit
                    // total size, followed from offset 8 by one 32-bit block ID per entry.
                    if (iEncryptin == 4)
                    {
                        m_fileStream.Seek(descNode.Offset, SeekOrigin.Begin);
                        m_BinaryReader.ReadInt16();

                        iPagesCnt = m_BinaryReader.ReadInt16() & 0xffff;

                        size = m_BinaryReader.ReadUInt32();
                        // The header's total size is stored on the parent item as its Size.
                        p_contTblObj.Size = (int)size;
                        recheckList = new ArrayList();
                        m_fileStream.Seek(descNode.Offset + 8, SeekOrigin.Begin);

                        // Reading stops at the end of the file or at the first ID that cannot be
                        // resolved.
                        for (iCtr = 0; iCtr < iPagesCnt && ((m_fileStream.Position + 4) <= m_fileStream.Length); iCtr++)
                        {
                            blockID = 0;
                            IDescNode = new BTreeIndexLeafNode();
                            blockID = m_BinaryReader.ReadInt32();
                            // Clearing bit 0 turns an odd ID into the even key used by the index,
                            // so 0x125 becomes 0x124.
                            blockID = blockID & 0xfffffffe; //to make ID even
                            if (blockID > 0 && m_uniqueIndexDictList.TryGetValue(blockID, out IDescNode))
                            {
                                recheckList.Add(IDescNode);
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Every listed block must resolve. A single miss fails the whole stream,
                        // so no partial data is stored.
                        if (recheckList != null && recheckList.Count != iPagesCnt)
                        {
                            return false;
                        }

                    }

                    // recheckList now holds the code-3 lists to expand: either those found above,
                    // or just descNode when it was itself code 3.
                    if (iEncryptin == 3 || recheckList != null)
                    {
                        if (recheckList == null)
                        {
                            recheckList = new ArrayList();
                            recheckList.Add(descNode);
                        }

                        tempList = new ArrayList();
                        iPagesCntMain = 0;
                        sizeTotal = 0;
                        foreach (BTreeIndexLeafNode IDescNodeNext in recheckList)
                        {
                            m_fileStream.Seek(IDescNodeNext.Offset, SeekOrigin.Begin);
                            m_BinaryReader.ReadInt16();

                            // Counts are summed over every list, including one that turns out not
                            // to be code 3 and adds no blocks; in that case the count check below
                            // fails.
                            iPagesCnt = m_BinaryReader.ReadInt16() & 0xffff;

                            size = m_BinaryReader.ReadUInt32();
                            iPagesCntMain = iPagesCntMain + iPagesCnt;
                            sizeTotal = sizeTotal + size;
                            descNode = IDescNodeNext;

                            // getEncryptionType runs again for each list and overwrites iEncryptin
                            // with that list's code.
                            if (getEncryptionType(ref iEncryptin, ref descNode) && iEncryptin == 3)
                            {
                                m_fileStream.Seek(IDescNodeNext.Offset + 8, SeekOrigin.Begin);
                                for (iCtr = 0; iCtr < iPagesCnt && ((m_fileStream.Position + 4) <= m_fileStream.Length); iCtr++)
                                {
                                    blockID = 0;
                                    IDescNode = new BTreeIndexLeafNode();
                                    blockID = m_BinaryReader.ReadInt32();
                                    blockID = blockID & 0xfffffffe;
                                    if (blockID > 0 && m_uniqueIndexDictList.TryGetValue(blockID, out IDescNode))
                                    {
                                        tempList.Add(IDescNode);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                            }
                        }

                        // Example: two lists declaring 5 and 3 entries need 8 resolved blocks, and
                        // finding only 7 returns false.
                        if (tempList != null && tempList.Count != iPagesCntMain)
                        {

                            return false;
                        }

                    }




                    if ((iEncryptin != 4 && iEncryptin != 3) || tempList != null)
                    {
                        // Blocks are decoded with the parent's code when it is 0, 1, 2, 8, 9 or
                        // 10, and with 1 otherwise.
                        if (p_contTblObj.EnryptionType == 0 || p_contTblObj.EnryptionType == 1 || p_contTblObj.EnryptionType == 2 || p_contTblObj.EnryptionType == 8 || p_contTblObj.EnryptionType == 9 || p_contTblObj.EnryptionType == 10)
                        {
                            iEncryptin = p_contTblObj.EnryptionType;
                        }
                        else
                        {
                            iEncryptin = 1;
                        }

                        if (tempList == null)
                        {
                            tempList = new ArrayList();
                            tempList.Add(descNode);
                        }

                        iLen = 0;
                        foreach (BTreeIndexLeafNode subList in tempList)
                        {
                            // The buffer size is the sum of the blocks' Size values. Blocks of
                            // 8000 and 300 bytes give 8300 bytes, with the second block copied at
                            // offset 8000.
                            iLen = iLen + subList.Size;
                        }

                        iCtr2 = 0;
                        byte[] byteArr = new byte[iLen];
                        byte[] byteArrtemp = new byte[0];




                        foreach (BTreeIndexLeafNode subList in tempList)
                        {

                            byteArrtemp = new byte[subList.Size];
                            // A block that fails to decode ends the copy. The unfilled part of
                            // byteArr stays zero, and the buffer is still stored.
                            if (!decryptNodePageSimple(iEncryptin, subList, ref byteArrtemp))
                            {
                                break;
                            }

                            Array.Copy(byteArrtemp, 0, byteArr, iCtr2, byteArrtemp.Length);
                            iCtr2 = iCtr2 + byteArrtemp.Length;
                        }


                        MessageItem.ListDNodeItem leafContent = new MessageItem.ListDNodeItem();
                        leafContent.RawData = byteArr;
                        // Add throws on a duplicate subnode ID, and the catch below logs it and
                        // returns false.
                        p_contTblObj.ListDNodesItemsData.Add(childNode.Id, leafContent);
                    }

                }
                catch (Exception e)
                {
                    m_objLogFile.Fatal("readLTPDirectData : Exception reading direct data(DescID)=" + childNode.DescID + "; Exception : " + e.Message);
                    return false;
                }


            }

            return true;
        }
        #endregion XXBlockDecryption

        /// <summary>
        /// Reads the table context at p_TableNodeObj and appends its columns and rows to
        /// p_dataTable, creating the table when it is null. The descriptor and list blocks are read
        /// into a temporary MessageItem. read7CRows is run on that item, and
        /// Read7CRowsFromMessageItem then copies its _7CColumns and _7CRows into the table. A
        /// missing descriptor or list block is not a failure here; only a read that starts and
        /// fails returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readFolderTableContext(BTreeDescLeafNode p_TableNodeObj, ref System.Data.DataTable p_dataTable)
        {
            BTreeIndexLeafNode IDesc, IList;
            int iMailItemType = 0, iEncrypted = 0;
            long descID = 0, listID = 0;
            string sType = string.Empty;


            // The table is created before the try, so the caller gets a table even when reading
            // fails.
            if (p_dataTable == null)
            {
                p_dataTable = new DataTable();
            }
            try
            {


                iMailItemType = 0;
                descID = p_TableNodeObj.DescID;
                listID = p_TableNodeObj.ListID;
                MessageItem contTblobj = new MessageItem();

                if (descID > 0 && m_uniqueIndexDictList.TryGetValue(descID, out IDesc) && (IDesc.Offset + IDesc.Size) <= m_fileStream.Length)
                {
                    // The code that readDescBlock reports is handed to readListBlock, which passes
                    // it on to table and direct-data subnodes.
                    if (!readDescBlock(ref iMailItemType, ref iEncrypted, ref IDesc, ref contTblobj))
                    {
                        return false;
                    }
                }


                if (listID > 0 && m_uniqueIndexDictList.TryGetValue(listID, out IList) && (IList.Offset + IList.Size) <= m_fileStream.Length)
                {

                    contTblobj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    if (!readListBlock(ref iEncrypted, ref IList, ref contTblobj))
                    {
                        return false;
                    }
                }


                if (!read7CRows(ref contTblobj))
                {
                    return false;
                }

                // Exceptions from this call reach the catch below and return false. One example is
                // a duplicate column name when p_dataTable already holds the same columns from an
                // earlier call.
                Read7CRowsFromMessageItem(ref contTblobj, ref p_dataTable);
                // The decoded pages are dropped from the item once the rows have been copied.
                contTblobj.ByteArrPages = null;

                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal("recoverContacts : Exception recovering contacts; Exception : " + e.Message);
                return false;
            }
        }
    }
}
