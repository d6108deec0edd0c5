/*
 * Reads the parts of a PST that both file formats share: it decodes stored property values, walks
 * property-context and table-context heaps, and builds and logs the folder table.
 * readMappingRecord and readBTHRecords walk a BTH into MessageItem.DataItems, read7CRows fills
 * _7CColumns and _7CRows, and both resolve references through getHeapItem and getHnidData.
 * getItemValue turns one DataItems entry into a string or byte array through decodeValue.
 * addFolderRow fills the shared folders table one folder at a time. setFolderPath then works on
 * m_dTblFolders and m_uniqueDescDictList, and PrintFolderNEmailDetails needs the "Folder Path"
 * column that setFolderPath adds, so the three run in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The parts of the reading that are the same for both file formats: the heap, property
    /// context and table context levels, the property names, and the folder table.
    /// </summary>
    public abstract partial class PSTReaderManager
    {
        /// <summary>
        /// The block encodings' substitution tables ([MS-PST] 5.1 mpbbCrypt): R encodes
        /// NDB_CRYPT_PERMUTE blocks and is the first rotor of NDB_CRYPT_CYCLIC, S its second
        /// rotor; decoding uses the inverse of R.
        /// </summary>
        internal static readonly byte[] m_arrCryptR = hexToBytes(
            "41361362A8216EBBF416CC047F64E85D1EF2CB2A74C55E35D295479E962D9A88"
            + "4C7D843FDBAC31B6485FF6C4D8398BE7233B388EC8C1DF25B120A546604E9CFB"
            + "AAD35651457C550007C92B9D859B09A08FADB30F63AB894BD7A7155A716642BF"
            + "264A6B98FAEA7753B270052CFD593A867ECE06EB827857C78D43AFB41CD45BCD"
            + "E2E9274FC3087280CFB0EFF5286DBE304D3492D50E3C2232E5E4F99FC2D10A81"
            + "12E1EE918376E397E6618A1779A4B7DC907A5C8C02A6CA69DE501A1193B95287"
            + "58FCED1D37491B6AE0293399BD6CD994F340546FF0C673B8D63E6518441FDD67"
            + "10F10C19ECAE03A1147BA90BFFF8A3C0A201F72EBC2468750DFEBA2FB5D0DA3D");
        /// <summary>
        /// Eight 64-digit lines give 512 hex digits, so 256 bytes: one entry for each byte value,
        /// the same size as R.
        /// </summary>
        internal static readonly byte[] m_arrCryptS = hexToBytes(
            "14530F56B3C87A9CEB65481716159F02CC547C83000D0C0BA262A876DBD9EDC7"
            + "C5A4DCAC8574D6D0A79BAE9A967166C36399B8DD73928E847DA55ED15D93B157"
            + "5150808952944F4E0A6BBC8D7F6E47464140440111CB033FF7F4E1A98F3C3AF9"
            + "FBF0193082092EC99DA08649EE6F4D6DC42D813425871B88AAFC06A11238FD4C"
            + "4272641337246A757743FFE6B44B365CE4D8353D45B92CECB7312B290768A30E"
            + "697B189E2139BE281A5B78F523CA2AB0AF3EFE048CE7E5983295D3F64AE8A6EA"
            + "E9F3D52F7020F21F0567AD5510CECDE3273BDABAD7C226D4911DD21C2233F8FA"
            + "F15AEFCF90B68BB5BDC0BF08971E6CE261E0C6C159ABBB58DE5FDF60797EB28A");
        /// <summary>
        /// Static field initializers run in text order, so this must stay below m_arrCryptR; placed
        /// above it, inverseOf would be handed null.
        /// </summary>
        internal static readonly byte[] m_arrCryptI = inverseOf(m_arrCryptR);

        /// <summary>
        /// Each pair of hex digits becomes one byte, for example "0A1F" gives {0x0A, 0x1F}; an odd
        /// trailing digit is dropped because Length / 2 rounds down.
        /// </summary>
        private static byte[] hexToBytes(string p_strHex)
        {
            byte[] bytes = new byte[p_strHex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(p_strHex.Substring(i * 2, 2), 16);
            return bytes;
        }

        private static byte[] inverseOf(byte[] p_Table)
        {
            byte[] inverse = new byte[p_Table.Length];
            // If table[3] == 7 then inverse[7] == 3. For a permutation of 0..255 this undoes the
            // table, so inverse[table[x]] == x.
            for (int i = 0; i < p_Table.Length; i++)
                inverse[p_Table[i]] = (byte)i;
            return inverse;
        }

        /// <summary>
        /// Names of the properties (and of the named properties' numeric names) that the columns
        /// and the item classes use.
        /// </summary>
        private static readonly Dictionary<int, string> m_PropertyNames = new Dictionary<int, string>
        {
            { 0x0017, "Importance" }, { 0x001A, "MessageClass" }, { 0x0026, "Priority" },
            { 0x0036, "Sensitivity" }, { 0x0037, "Subject" }, { 0x0039, "ClientSubmitTime" },
            { 0x003D, "SubjectPrefix" }, { 0x0042, "SentRepresentingName" }, { 0x0060, "StartDate" },
            { 0x0061, "EndDate" }, { 0x0064, "SentRepresentingAddressType" },
            { 0x0065, "SentRepresentingEmailAddress" }, { 0x0070, "ConversationTopic" },
            { 0x0C15, "RecipientType" }, { 0x0C1A, "SenderName" }, { 0x0C1E, "SenderAddressType" },
            { 0x0C1F, "SenderEmailAddress" }, { 0x0E02, "DisplayBcc" }, { 0x0E03, "DisplayCc" },
            { 0x0E04, "DisplayTo" }, { 0x0E06, "MessageDeliveryTime" }, { 0x0E07, "MessageFlags" },
            { 0x0E08, "MessageSize" }, { 0x0E17, "MessageStatus" }, { 0x0E1B, "HasAttachments" },
            { 0x0E1D, "NormalizedSubject" }, { 0x0E1F, "RtfInSync" }, { 0x0E20, "AttachSize" },
            { 0x1000, "Body" }, { 0x1009, "RtfCompressed" }, { 0x1013, "Html" },
            { 0x3001, "DisplayName" }, { 0x3002, "AddressType" }, { 0x3003, "EmailAddress" },
            { 0x3007, "CreationTime" }, { 0x3008, "LastModificationTime" }, { 0x300B, "SearchKey" },
            { 0x3602, "ContentCount" }, { 0x3603, "ContentUnreadCount" }, { 0x360A, "Subfolders" },
            { 0x3613, "ContainerClass" }, { 0x3701, "AttachDataBinary" }, { 0x3703, "AttachExtension" },
            { 0x3704, "AttachFilename" }, { 0x3705, "AttachMethod" }, { 0x3707, "AttachLongFilename" },
            { 0x370E, "AttachMimeTag" }, { 0x3A06, "GivenName" }, { 0x3A08, "BusinessTelephoneNumber" },
            { 0x3A09, "HomeTelephoneNumber" }, { 0x3A11, "Surname" }, { 0x3A16, "CompanyName" },
            { 0x3A1C, "MobileTelephoneNumber" }, { 0x3A24, "BusinessFaxNumber" }, { 0x39FE, "SmtpAddress" },
            { 0x3FDE, "InternetCodepage" },
            // Numeric names of named properties, as the name-to-ID map gives them
            { 0x8005, "FileUnder" }, { 0x8053, "DistributionListName" },
            { 0x8054, "DistributionListOneOffMembers" }, { 0x8055, "DistributionListMembers" },
            { 0x8080, "Email1DisplayName" }, { 0x8082, "Email1AddressType" },
            { 0x8083, "Email1EmailAddress" }, { 0x8101, "TaskStatus" }, { 0x8102, "PercentComplete" },
            { 0x8104, "TaskStartDate" }, { 0x8105, "TaskDueDate" }, { 0x811C, "TaskComplete" },
            { 0x8205, "BusyStatus" }, { 0x8208, "Location" }, { 0x820D, "AppointmentStartWhole" },
            { 0x820E, "AppointmentEndWhole" }, { 0x8213, "AppointmentDuration" }, { 0x8223, "Recurring" },
            { 0x8232, "RecurrencePattern" }, { 0x8700, "LogType" }, { 0x8706, "LogStart" },
            { 0x8707, "LogDuration" }, { 0x8708, "LogEnd" }, { 0x8B00, "NoteColor" }
        };

        /// <summary>
        /// The name of a property id (or of a named property's numeric name).
        /// </summary>
        internal static bool getItemNameFrmItemType(int p_iItemType, ref string p_strName)
        {
            // Only the low 16 bits are looked up, so a full tag such as 0x0037001F finds "Subject"
            // under 0x0037. On a miss TryGetValue returns false and sets p_strName to null.
            return m_PropertyNames.TryGetValue(p_iItemType & 0xFFFF, out p_strName);
        }

        /// <summary>
        /// The bytes of a heap item: the hid's block index picks the page, its index the
        /// allocation in that page's map. Null when the hid does not resolve.
        /// </summary>
        private static byte[] getHeapItem(MessageItem p_ItemObj, int p_iHid)
        {
            // The upper 16 bits of the hid pick the page, bits 5 to 15 the allocation, and the low
            // 5 bits (the hid type) are dropped. For example 0x00010040 gives page 1, record 2.
            int pageNo = (p_iHid >> 16) & 0xFFFF;
            int recordNo = (p_iHid & 0xFFFF) >> 5;
            if (p_ItemObj.ByteArrPages == null || p_ItemObj.PDataPages == null
                || pageNo >= p_ItemObj.ByteArrPages.Count || pageNo >= p_ItemObj.PDataPages.Count)
                return null;
            MessageItem.PageData pageData = (MessageItem.PageData)p_ItemObj.PDataPages[pageNo];
            // Record 0 is rejected, and record n needs an entry n + 1 because its bytes run from
            // IndexArray[n] up to IndexArray[n + 1].
            if (recordNo <= 0 || recordNo + 1 >= pageData.IndexArray.Count)
                return null;
            int start = (int)pageData.IndexArray[recordNo];
            int end = (int)pageData.IndexArray[recordNo + 1];
            byte[] page = (byte[])p_ItemObj.ByteArrPages[pageNo];
            // Offsets that run backwards or past the page return null rather than letting
            // Array.Copy throw.
            if (start < 0 || end < start || end > page.Length)
                return null;
            byte[] data = new byte[end - start];
            Array.Copy(page, start, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The bytes an HNID points to: a heap item, or the data of a subnode.
        /// </summary>
        private static byte[] getHnidData(MessageItem p_ItemObj, int p_iHnid)
        {
            MessageItem.ListDNodeItem subNode;
            // A zero low 5 bits marks a heap id; any other value is looked up as a subnode id.
            if ((p_iHnid & 0x1F) == 0)
                return getHeapItem(p_ItemObj, p_iHnid);
            // Masking with 0xFFFFFFFFL widens without sign extension, so an id with the top bit
            // set still matches its unsigned long key.
            if (p_ItemObj.ListDNodesItemsData != null && p_ItemObj.ListDNodesItemsData.TryGetValue(p_iHnid & 0xFFFFFFFFL, out subNode))
                return subNode.RawData;
            return null;
        }

        /// <summary>
        /// The value of a property of a property context: a byte[] for PT_BINARY, a string
        /// otherwise (multiple values joined with "; ", binary ones as hex joined with ";").
        /// </summary>
        internal static void getItemValue(ref MessageItem p_ItemObj, ref MessageItem.listdata p_ItemData, ref object p_Value)
        {
            int type = p_ItemData.RefType;
            byte[] data;
            // The empty default is set first, so every early return below, including a hnid that
            // does not resolve, hands out an empty value of the right kind.
            p_Value = (type == (int)PropertyType.PT_BINARY) ? (object)new byte[0] : "";

            // Values of up to four bytes are stored in the property itself.
            if (type == (int)PropertyType.PT_SHORT)
            {
                // The cast keeps the low 16 bits as signed, so RefValue 0x0000FFFF gives "-1".
                p_Value = ((short)p_ItemData.RefValue).ToString();
                return;
            }
            if (type == (int)PropertyType.PT_INT || type == (int)PropertyType.PT_ERROR)
            {
                p_Value = p_ItemData.RefValue.ToString();
                return;
            }
            if (type == (int)PropertyType.PT_FLOAT)
            {
                // The four bytes of RefValue are reinterpreted as an IEEE single, not converted
                // numerically.
                p_Value = BitConverter.ToSingle(BitConverter.GetBytes(p_ItemData.RefValue), 0).ToString();
                return;
            }
            if (type == (int)PropertyType.PT_BOOLEAN)
            {
                // Only the low byte counts: 0x00000100 reads as "0".
                p_Value = ((p_ItemData.RefValue & 0xFF) != 0) ? "1" : "0";
                return;
            }

            // Every other type stores a hnid in RefValue, which leads to a heap item or to a
            // subnode's data.
            data = getHnidData(p_ItemObj, p_ItemData.RefValue);
            if (data == null)
                return;
            p_Value = decodeValue(type, data);
        }

        /// <summary>
        /// A stored value as getItemValue hands it out.
        /// </summary>
        private static object decodeValue(int p_iType, byte[] p_Data)
        {
            switch (p_iType)
            {
                case (int)PropertyType.PT_BINARY:
                    return p_Data;
                case (int)PropertyType.PT_DOUBLE:
                    // Eight-byte types need at least eight bytes of data; BitConverter throws on a
                    // shorter array.
                    return BitConverter.ToDouble(p_Data, 0).ToString();
                case (int)PropertyType.PT_LONG:
                    return BitConverter.ToInt64(p_Data, 0).ToString();
                case (int)PropertyType.PT_U8:
                    return BitConverter.ToInt64(p_Data, 0).ToString();
                case (int)PropertyType.PT_SYSTIME:
                    // PT_SYSTIME values are read as an OLE Automation date (a double count of
                    // days). ToString formats them in the current culture.
                    return DateTime.FromOADate(BitConverter.ToDouble(p_Data, 0)).ToString();
                case 0x0040:
                    // Type 0x0040 is read as a Windows FILETIME, a count of 100-nanosecond ticks,
                    // converted to local time.
                    return DateTime.FromFileTime(BitConverter.ToInt64(p_Data, 0)).ToString();
                case (int)PropertyType.PT_STRING8:
                    // ISO-8859-1 maps each byte to the character of the same value. TrimEnd
                    // removes trailing NUL terminators.
                    return Encoding.GetEncoding("iso-8859-1").GetString(p_Data).TrimEnd('\0');
                case (int)PropertyType.PT_UNICODE:
                    return Encoding.Unicode.GetString(p_Data).TrimEnd('\0');
                case (int)PropertyType.PT_CLSID:
                    // The Guid constructor needs exactly 16 bytes.
                    return new Guid(p_Data).ToString();
                case (int)PropertyType.PT_MV_STRING8:
                case (int)PropertyType.PT_MV_UNICODE:
                case (int)PropertyType.PT_MV_BINARY:
                    {
                        // A count, the offset of each value, then the values.
                        int count = BitConverter.ToInt32(p_Data, 0);
                        List<string> values = new List<string>();
                        for (int i = 0; i < count; i++)
                        {
                            int start = BitConverter.ToInt32(p_Data, 4 + i * 4);
                            // Value i runs from its own offset to the next one, and the last value
                            // runs to the end of the data. For example, count 2 with offsets 12
                            // and 15 in 20 bytes gives the ranges [12,15) and [15,20).
                            int end = (i + 1 < count) ? BitConverter.ToInt32(p_Data, 8 + i * 4) : p_Data.Length;
                            byte[] value = new byte[end - start];
                            Array.Copy(p_Data, start, value, 0, value.Length);
                            // Clearing 0x1000 turns the multi-value type into its single-value
                            // one, for example PT_MV_UNICODE 0x101F into 0x001F, so each string is
                            // decoded by the cases above.
                            values.Add((p_iType == (int)PropertyType.PT_MV_BINARY) ? BitConverter.ToString(value).Replace("-", "")
                                : (string)decodeValue(p_iType & 0x0FFF, value));
                        }
                        return string.Join(p_iType == (int)PropertyType.PT_MV_BINARY ? ";" : "; ", values.ToArray());
                    }
                default:
                    // Any type not handled above comes back as uppercase hex without separators,
                    // for example {0x0A, 0xFF} gives "0AFF".
                    return BitConverter.ToString(p_Data).Replace("-", "");
            }
        }

        /// <summary>
        /// Reads the properties of a property context (heap client 0xBC) into DataItems, from the
        /// BTH whose root MapPageNo/MapRecordNo point at. Other heaps have no properties to read.
        /// </summary>
        internal static bool readMappingRecord(ref int p_iMailItemType, ref MessageItem p_ItemObj)
        {
            // 0xBCEC is the heap signature byte 0xEC with client 0xBC. Other heaps return true and
            // keep their DataItems unchanged.
            if (p_ItemObj.Type != 0xBCEC)
                return true;
            p_ItemObj.DataItems = new ArrayList();
            // A zero root hid means an empty BTH, which leaves an empty DataItems list.
            if (p_ItemObj.b5HeaderObj.RefValue == 0)
                return true;
            return readBTHRecords(p_ItemObj, p_ItemObj.b5HeaderObj.RefValue, p_ItemObj.b5HeaderObj.Level);
        }

        /// <summary>
        /// Reads the records of a BTH node: at level 0 the properties (id, type, value), above
        /// it the keys and hids of the next level down.
        /// </summary>
        private static bool readBTHRecords(MessageItem p_ItemObj, int p_iHid, int p_iLevel)
        {
            byte[] records = getHeapItem(p_ItemObj, p_iHid);
            if (records == null)
                return false;
            int keySize = p_ItemObj.b5HeaderObj.IdentifierSize;
            // Leaf records hold a key and a value; records above the leaves hold a key and a
            // 4-byte hid of the child node.
            int entrySize = (p_iLevel == 0) ? keySize + p_ItemObj.b5HeaderObj.ValueSize : keySize + 4;
            // A zero value size would give an entry no wider than its key, so the BTH is treated
            // as unreadable.
            if (entrySize <= keySize)
                return false;
            // A trailing part that is shorter than a whole entry is ignored.
            for (int pos = 0; pos + entrySize <= records.Length; pos += entrySize)
            {
                if (p_iLevel > 0)
                {
                    // Level drops by one on each call, so recursion ends at the leaves. A failing
                    // child stops the walk and leaves the records read so far in DataItems.
                    if (!readBTHRecords(p_ItemObj, BitConverter.ToInt32(records, pos + keySize), p_iLevel - 1))
                        return false;
                    continue;
                }
                MessageItem.listdata itemData = new MessageItem.listdata();
                // Leaf records are read as a 2-byte property id, a 2-byte type and a 4-byte value
                // or hnid at fixed offsets 0, 2 and 4.
                itemData.ItemType = BitConverter.ToUInt16(records, pos);
                itemData.RefType = BitConverter.ToUInt16(records, pos + 2);
                itemData.RefValue = BitConverter.ToInt32(records, pos + 4);
                p_ItemObj.DataItems.Add(itemData);
            }
            return true;
        }

        /// <summary>
        /// Reads the columns and rows of a table context (heap client 0x7C) into _7CColumns and
        /// _7CRows. Cells of variable size are resolved to the data they point to.
        /// </summary>
        internal static bool read7CRows(ref MessageItem p_ItemObj)
        {
            // The lists are reset before any check, so a caller sees empty lists whenever this
            // returns false.
            p_ItemObj._7CColumns = new ArrayList();
            p_ItemObj._7CRows = new ArrayList();
            if (p_ItemObj.Type != 0x7CEC)
                return false;
            byte[] tcInfo = getHeapItem(p_ItemObj, p_ItemObj.RefValue);
            // The header takes 22 bytes before the column descriptions start, and byte 0 must be
            // the table signature 0x7C.
            if (tcInfo == null || tcInfo.Length < 22 || tcInfo[0] != 0x7C)
                return false;

            MessageItem._7CHeader_Or_TCINFO header = new MessageItem._7CHeader_Or_TCINFO();
            header.Signature = tcInfo[0];
            header.ColsCount = tcInfo[1];
            header.rgib = new short[4];
            for (int i = 0; i < 4; i++)
                header.rgib[i] = BitConverter.ToInt16(tcInfo, 2 + i * 2);
            header.b5Offset_Or_HidRowIndex = BitConverter.ToInt32(tcInfo, 10);
            header.Index2Offset_Or_HnidRows = BitConverter.ToInt32(tcInfo, 14);
            header.unknown_Or_HidIndex = BitConverter.ToInt32(tcInfo, 18);

            // Each column description takes 8 bytes from offset 22. The loop also stops at the end
            // of the buffer, so a too-large ColsCount cannot read past it.
            for (int i = 0; i < header.ColsCount && 22 + i * 8 + 8 <= tcInfo.Length; i++)
            {
                MessageItem._7CCol_Or_TCOLDESC column = new MessageItem._7CCol_Or_TCOLDESC();
                column.RefType = BitConverter.ToInt16(tcInfo, 22 + i * 8);
                column.ItemType = BitConverter.ToInt16(tcInfo, 24 + i * 8);
                column.DataOffset = BitConverter.ToInt16(tcInfo, 26 + i * 8);
                column.Size = tcInfo[28 + i * 8];
                column.CEB = tcInfo[29 + i * 8];
                p_ItemObj._7CColumns.Add(column);
            }

            // rgib[3] is taken as the size of a whole row and rgib[2] as the start of the row's
            // cell existence block.
            int rowSize = header.rgib[3];
            // A zero rows hnid means a table with no rows, which yields an empty array and a
            // result of true.
            byte[] rows = (header.Index2Offset_Or_HnidRows == 0) ? new byte[0] : getHnidData(p_ItemObj, header.Index2Offset_Or_HnidRows);
            // A rows hnid that does not resolve gives false; a row size of zero or less gives true
            // with no rows.
            if (rows == null || rowSize <= 0)
                return rows != null;

            for (int rowStart = 0; rowStart + rowSize <= rows.Length; rowStart += rowSize)
            {
                ArrayList row = new ArrayList();
                foreach (MessageItem._7CCol_Or_TCOLDESC column in p_ItemObj._7CColumns)
                {
                    // The cell exists only when its bit is set in the row's cell existence block.
                    int cebByte = rowStart + header.rgib[2] + column.CEB / 8;
                    // Bits are counted from the most significant bit of each byte. For example,
                    // CEB 10 tests byte 1 of the block with mask 0x80 >> 2 = 0x20.
                    if (cebByte >= rows.Length || (rows[cebByte] & (0x80 >> (column.CEB % 8))) == 0)
                        continue;
                    MessageItem._7CDataElement element = new MessageItem._7CDataElement();
                    element.RefType = column.RefType;
                    element.ItemType = column.ItemType;
                    element.Data = new byte[column.Size];
                    Array.Copy(rows, rowStart + column.DataOffset, element.Data, 0, column.Size);
                    int type = column.RefType & 0xFFFF;
                    bool fixedSize = type == (int)PropertyType.PT_SHORT || type == (int)PropertyType.PT_INT
                        || type == (int)PropertyType.PT_FLOAT || type == (int)PropertyType.PT_DOUBLE
                        || type == (int)PropertyType.PT_LONG || type == (int)PropertyType.PT_SYSTIME
                        || type == (int)PropertyType.PT_ERROR || type == (int)PropertyType.PT_BOOLEAN
                        || type == (int)PropertyType.PT_U8 || type == 0x0040;
                    // Fixed-size types keep their bytes in the row. Any other type in a 4-byte
                    // cell holds a hnid, so its cell is replaced by the data it points to, and an
                    // empty array when that is 0 or does not resolve.
                    if (!fixedSize && column.Size == 4)
                    {
                        int hnid = BitConverter.ToInt32(element.Data, 0);
                        element.Data = (hnid == 0) ? new byte[0] : (getHnidData(p_ItemObj, hnid) ?? new byte[0]);
                    }
                    row.Add(element);
                }
                p_ItemObj._7CRows.Add(row);
            }
            return true;
        }

        /// <summary>
        /// Adds a folder's properties to the folders table as a row, under the hex ids of the
        /// properties, with the folder id in "Folder ID".
        /// </summary>
        internal static void addFolderRow(long p_lFolderID, MessageItem p_FolderItem, ref DataTable p_dTblFolders)
        {
            // Columns are added as needed, so the table grows as new property ids appear and older
            // rows hold DBNull in the newer columns.
            if (!p_dTblFolders.Columns.Contains("Folder ID"))
                p_dTblFolders.Columns.Add("Folder ID", typeof(string));
            DataRow folderRow = p_dTblFolders.NewRow();
            folderRow["Folder ID"] = p_lFolderID.ToString();
            foreach (MessageItem.listdata dataItem in p_FolderItem.DataItems)
            {
                MessageItem.listdata itemData = dataItem;
                object value = null;
                // Binary properties are left out of the folders table.
                if (itemData.RefType == (int)PropertyType.PT_BINARY)
                    continue;
                // The column name is the property id in lowercase hex without leading zeros:
                // 0x3001 gives "3001" and 0x0E08 gives "e08". setFolderPath and
                // PrintFolderNEmailDetails look up "3001" and "3613" under these names.
                string column = itemData.ItemType.ToString("x");
                if (!p_dTblFolders.Columns.Contains(column))
                    p_dTblFolders.Columns.Add(column, typeof(string));
                getItemValue(ref p_FolderItem, ref itemData, ref value);
                folderRow[column] = value;
            }
            p_dTblFolders.Rows.Add(folderRow);
        }

        /// <summary>
        /// Sets each folder's path ("Folder Path"): the names from the root folder down, the root
        /// named IPMRoot, such as IPMRoot\Top of Personal Folders\Inbox.
        /// </summary>
        internal static void setFolderPath()
        {
            Dictionary<long, DataRow> rowsByID = new Dictionary<long, DataRow>();
            if (m_dTblFolders == null || !m_dTblFolders.Columns.Contains("Folder ID"))
                return;
            // The "3001" column is created when missing so the name lookups below cannot fail on
            // tables without display names.
            if (!m_dTblFolders.Columns.Contains("3001"))
                m_dTblFolders.Columns.Add("3001", typeof(string));
            if (!m_dTblFolders.Columns.Contains("Folder Path"))
                m_dTblFolders.Columns.Add("Folder Path", typeof(string));
            foreach (DataRow row in m_dTblFolders.Rows)
            {
                long id = long.Parse(row["Folder ID"].ToString());
                // A root folder row with no name gets "IPMRoot".
                if (id == MAPI.NID.NID_ROOT_FOLDER && (row.IsNull("3001") || row["3001"].ToString().Length == 0))
                    row["3001"] = "IPMRoot";
                // For duplicate folder ids the last row wins; only that row gets a path.
                rowsByID[id] = row;
            }
            foreach (KeyValuePair<long, DataRow> folder in rowsByID)
            {
                List<string> names = new List<string>();
                long id = folder.Key;
                BTreeDescLeafNode descNode;
                // Up the parents until the root (its own parent), an unknown folder or a loop.
                while (rowsByID.ContainsKey(id) && names.Count <= rowsByID.Count)
                {
                    // Names are put in front as the walk climbs. For example, Inbox, then Top of
                    // Personal Folders, then the root give IPMRoot\Top of Personal Folders\Inbox.
                    // The root always shows as "IPMRoot", and an unnamed folder gives an empty
                    // segment.
                    names.Insert(0, (id == MAPI.NID.NID_ROOT_FOLDER) ? "IPMRoot" : rowsByID[id]["3001"].ToString());
                    // The walk stops at a folder with no descriptor entry or one that is its own
                    // parent.
                    if (!m_uniqueDescDictList.TryGetValue(id, out descNode) || descNode.ParentID == id)
                        break;
                    id = descNode.ParentID;
                }
                folder.Value["Folder Path"] = string.Join("\\", names.ToArray());
            }
        }

        /// <summary>
        /// Logs each recovered folder with its path, container class and number of items.
        /// </summary>
        internal static void PrintFolderNEmailDetails()
        {
            // Runs only after setFolderPath has added "Folder Path".
            if (m_dTblFolders == null || !m_dTblFolders.Columns.Contains("Folder Path"))
                return;
            foreach (DataRow row in m_dTblFolders.Rows)
            {
                long id = long.Parse(row["Folder ID"].ToString());
                int items = 0;
                // Each folder scans every descriptor, so the cost grows with the folder count
                // times the descriptor count.
                foreach (BTreeDescLeafNode descNode in m_uniqueDescDictList.Values)
                {
                    // The low 5 bits of a node id give its type; only normal messages whose parent
                    // is this folder are counted.
                    if ((descNode.Id & 0x1F) == (int)MAPI.NodeIDTypes.NID_TYPE_NORMAL_MESSAGE && descNode.ParentID == id)
                        items++;
                }
                // A table without the "3613" column logs an empty container class.
                m_objLogFile.Info("Folder " + id + " : " + row["Folder Path"] + " ("
                    + (m_dTblFolders.Columns.Contains("3613") ? row["3613"].ToString() : "") + "), items = " + items);
            }
        }

        /// <summary>
        /// Moves the given columns of a table to its front, in the given order.
        /// </summary>
        private static void reorderColumns(DataTable p_dTblObj, string[] p_arrStrColNames)
        {
            int ordinal = 0;
            foreach (string colName in p_arrStrColNames)
            {
                // Names the table lacks do not use up a position, so the columns that are present
                // stay packed at the front. For example, {"A","B","C"} with B missing puts A at 0
                // and C at 1.
                if (p_dTblObj.Columns.Contains(colName))
                    p_dTblObj.Columns[colName].SetOrdinal(ordinal++);
            }
        }

        internal static void reorderEmailTblColumn(DataTable p_dTblObj)
        {
            reorderColumns(p_dTblObj, new string[] { "MessageClass", "SenderName", "Subject", "MessageDeliveryTime", "MessageSize", "DisplayTo", "DisplayCc", "Body" });
        }

        /// <summary>
        /// "Keywords" is not among the property names, so it moves only when the table has a column
        /// of that name.
        /// </summary>
        internal static void reorderContactTblColumn(DataTable p_dTblObj)
        {
            reorderColumns(p_dTblObj, new string[] { "MessageClass", "DisplayName", "CompanyName", "FileUnder", "Keywords",
                "BusinessTelephoneNumber", "BusinessFaxNumber", "HomeTelephoneNumber", "MobileTelephoneNumber", "MessageSize" });
        }
    }
}
