/*
 * Reads table contexts and subnode and data-tree blocks out of a 32-bit personal store file.
 * readTableContext decrypts one heap page, finds the column header through the page's offset
 * table, cuts fixed-width rows out of the row heap item, follows references into other heap items,
 * and turns each cell into a string in a DataTable. readSubnodeIntermediateBlock walks its entries
 * and hands each resolved child to readSubnodeLeafBlock, which adds usable entries to the message
 * item's SLNodes list. readXBlock and readXXBlock resolve one or two levels of block ids through
 * m_uniqueIndexDictList, decrypt every data page into the message item, then run readPageMetaData
 * and readMappingRecord over it. Each reader seeks the shared m_fileStream itself before reading,
 * because the calls it makes move that stream.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Data;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
	public partial class PSTReader32Bit : PSTReaderManager
	{
		/// <summary>
		/// Returns true with an empty table when DescID is zero, is not in the index, or the page
		/// header fails its checks; it returns false only on a decryption failure, a short page, a
		/// page map that runs past 0x1FF4, a short row read or a conversion error.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readTableContext(int p_iEncryption, SubnodeLeafEntry childNode, out DataTable p_dataTable)
		{
			int intIndex, intFormatType, iOffsetTCinfo;
			Byte[] arrPageData = null;
			System.IO.Stream tblStream = null;
			System.IO.BinaryReader tblBinaryReader = null;
			BTreeIndexLeafNode indexNode = default(BTreeIndexLeafNode);

			p_dataTable = new System.Data.DataTable();
			if (childNode.DescID > 0 && m_uniqueIndexDictList.TryGetValue(childNode.DescID, out indexNode))
			{
				arrPageData = null;
				tblStream = null;
				tblBinaryReader = null;
				// arrPageData is filled by the call; every later offset in this method is relative
				// to the start of that byte array.
				if (!decryptNodePageSimple(p_iEncryption, indexNode, ref arrPageData))
				{
					return false;
				}
				tblStream = new System.IO.MemoryStream(arrPageData);
				tblBinaryReader = new System.IO.BinaryReader(tblStream);
                if (arrPageData.Length < 8) { return false; }
				tblStream.Seek(0, SeekOrigin.Begin);
				tblBinaryReader.ReadByte();
				tblBinaryReader.ReadByte();
				tblStream.Seek(0, SeekOrigin.Begin);
				// The page starts with a 16-bit offset to the page map, a 16-bit signature that
				// must be 0x7CEC, and a 32-bit reference to the column header.
				intIndex = tblBinaryReader.ReadUInt16();
				intFormatType = tblBinaryReader.ReadUInt16();
				iOffsetTCinfo = tblBinaryReader.ReadInt32();

				int intAlocCount = 0;
				// intIndex must fall inside the first 0x1FF4 bytes; anything else leaves the table
				// empty but still returns true.
				if (intIndex > 0 && intIndex < 0x1FF4 && intFormatType == 0x7CEC)
				{
					tblStream.Seek(intIndex, SeekOrigin.Begin);
					int intCount = tblBinaryReader.ReadInt16();
					// Guards the map read: with intIndex 0x1F00 and a count of 10, it reads 12
					// entries ending at 0x1F00 + 2 + 24, so 0x1F00 + 24 = 0x1F18 passes the check.
					if (intIndex + ((intCount + 2) * 2) > 0x1FF4) { return false; }
					int intEntry = 0;
					ArrayList alistOffsets = new ArrayList();
					// Heap item k is later read as the bytes from alistOffsets[k] up to
					// alistOffsets[k + 1], so the last usable index is Count - 2.
					for (intAlocCount = 0; intAlocCount < intCount + 2; intAlocCount++)
					{
						intEntry = tblBinaryReader.ReadInt16();
						alistOffsets.Add(intEntry);
					}
					int _wType = 0;
					int _dwValue = 0;
					// Only a type 0 reference picks a heap item here; for any other reference
					// intFrom stays 0 and the header is read from the page start.
					readRefValue(iOffsetTCinfo, ref _wType, ref _dwValue);

					int intFrom = 0;
					int intTo = 0;
					int intlength = 0;
					if (_wType == 0 && _dwValue >= 0 && _dwValue + 1 < alistOffsets.Count) // only if it references a data offset				
					{
						intFrom = (int)alistOffsets[_dwValue];
						intTo = (int)alistOffsets[_dwValue + 1];
					}
					MessageItem._7CHeader_Or_TCINFO b7CHeaderTCINFO = new MessageItem._7CHeader_Or_TCINFO();
					tblStream.Seek(intFrom, SeekOrigin.Begin);
					b7CHeaderTCINFO.Signature = tblBinaryReader.ReadByte();//0x7C
					b7CHeaderTCINFO.ColsCount = tblBinaryReader.ReadByte();
					b7CHeaderTCINFO.rgib = new short[4];
					b7CHeaderTCINFO.rgib[0] = tblBinaryReader.ReadInt16();
					b7CHeaderTCINFO.rgib[1] = tblBinaryReader.ReadInt16();
					b7CHeaderTCINFO.rgib[2] = tblBinaryReader.ReadInt16();
					b7CHeaderTCINFO.rgib[3] = tblBinaryReader.ReadInt16();
					b7CHeaderTCINFO.b5Offset_Or_HidRowIndex = tblBinaryReader.ReadInt32();
					b7CHeaderTCINFO.Index2Offset_Or_HnidRows = tblBinaryReader.ReadInt32();
					b7CHeaderTCINFO.unknown_Or_HidIndex = tblBinaryReader.ReadInt32();
					ArrayList colList = new ArrayList();
					int i;
					MessageItem._7CCol_Or_TCOLDESC colDesc;
					// Each column descriptor is 8 bytes: type, id, offset within the row, size and
					// a bit index.
					for (i = 0; i < b7CHeaderTCINFO.ColsCount; i++)
					{
						colDesc = new MessageItem._7CCol_Or_TCOLDESC();
						colDesc.RefType = tblBinaryReader.ReadInt16();
						colDesc.ItemType = tblBinaryReader.ReadInt16();
						colDesc.DataOffset = tblBinaryReader.ReadInt16();
						colDesc.Size = tblBinaryReader.ReadByte();
						colDesc.CEB = tblBinaryReader.ReadByte();
						// rgib[2] bounds the part of the row these columns may sit in; a column
						// whose offset is past it is read but not kept, so it gets no table
						// column.
						if (colDesc.DataOffset <= b7CHeaderTCINFO.rgib[2])
						{
							colList.Add(colDesc);
						}
					}

					int _wRefType = 0;
					int _dwRefValue = 0;
					readRefValue(b7CHeaderTCINFO.Index2Offset_Or_HnidRows, ref _wRefType, ref _dwRefValue);

					intFrom = 0;
					intTo = 0;
					intlength = 0;
					// Rows are read only from a heap item of this page: a type 0 reference whose low
					// five bits are clear. A zero reference (no rows) or a subnode id gives no rows.
					if (_wRefType == 0 && (b7CHeaderTCINFO.Index2Offset_Or_HnidRows & 0x1F) == 0 && _dwRefValue > 0 && _dwRefValue + 1 < alistOffsets.Count)
					{
						intFrom = (int)alistOffsets[_dwRefValue];
						intTo = (int)alistOffsets[_dwRefValue + 1];
						intlength = intTo - intFrom;
					}

					Byte[] arrData = null;
					tblStream.Seek(intFrom, SeekOrigin.Begin);
					arrData = tblBinaryReader.ReadBytes(intlength);
					// A zero length reads nothing and is accepted, giving zero rows.
					if (arrData.Length != intlength && intlength > 0)
					{
						return false;
					}
					System.IO.Stream arrayStream = null;
					BinaryReader arrayReader = null;
					arrayStream = new System.IO.MemoryStream(arrData);
					arrayReader = new BinaryReader(arrayStream);
					// rgib[3] is the row width: 120 bytes of row data with a width of 24 give 5
					// rows, and a width of 0 gives none.
					int iRows = b7CHeaderTCINFO.rgib[3] > 0 ? intlength / b7CHeaderTCINFO.rgib[3] : 0;
					int iRef = 0;
					int iIndex1, iRefIndex1;
					ArrayList rowList = new ArrayList();
					{
						int iRow;
						ArrayList dataList;
						for (iRow = 0; iRow < iRows; iRow++)
						{
							dataList = new ArrayList();
							foreach (MessageItem._7CCol_Or_TCOLDESC col in colList)
							{
								// A cell sits at its column offset plus the row start: offset 8 in
								// row 2 with width 24 is read from byte 56.
								arrayStream.Seek(col.DataOffset + iRow * b7CHeaderTCINFO.rgib[3], SeekOrigin.Begin);
								MessageItem._7CDataElement dataElem = new MessageItem._7CDataElement();
								dataElem.RefType = col.RefType;
								dataElem.ItemType = col.ItemType;
								dataElem.Data = new Byte[0];
								// A column of size 0 adds no element, so its cell is never set in
								// the DataRow.
								if (col.Size > 0)
								{
									// For these variable-length types the cell holds a 4-byte heap
									// reference; when it resolves to a type 0 item in range, the
									// item's bytes replace the raw cell, otherwise the raw cell
									// bytes are kept.
									if ((dataElem.RefType == (short)PropertyType.PT_OBJECT)
										|| (dataElem.RefType == (short)PropertyType.PT_STRING8)
										|| (dataElem.RefType == (short)PropertyType.PT_UNICODE)
										|| (dataElem.RefType == (short)PropertyType.PT_CLSID)
										|| (dataElem.RefType == (short)PropertyType.PT_BINARY)
										|| (dataElem.RefType == (short)PropertyType.PT_MV_LONG)
										|| (dataElem.RefType == 0x1006)
										|| (dataElem.RefType == (short)PropertyType.PT_MV_STRING8)
										|| (dataElem.RefType == (short)PropertyType.PT_MV_BINARY))
									{
										iIndex1 = 0;
										iRefIndex1 = 0;
										dataElem.Data = arrayReader.ReadBytes((int)col.Size);
										iRef = BitConverter.ToInt32(dataElem.Data, 0);

										readRefValue(iRef, ref iIndex1, ref iRefIndex1);
										if (iIndex1 == 0 && iRefIndex1 > 0 && iRefIndex1 + 1 < alistOffsets.Count)
										{
											intFrom = (int)alistOffsets[iRefIndex1];
											intTo = (int)alistOffsets[iRefIndex1 + 1];
											intlength = intTo - intFrom;
											// This reads from the page stream, not the row stream,
											// so arrayStream's position is untouched and the next
											// column seeks on its own anyway.
											tblStream.Seek(intFrom, SeekOrigin.Begin);
											dataElem.Data = tblBinaryReader.ReadBytes(intlength);
										}
									}
									else if ((dataElem.RefType == (short)PropertyType.PT_SHORT)
										|| (dataElem.RefType == (short)PropertyType.PT_INT)
										|| (dataElem.RefType == (short)PropertyType.PT_FLOAT)
										|| (dataElem.RefType == (short)PropertyType.PT_DOUBLE)
										|| (dataElem.RefType == (short)PropertyType.PT_LONG)
										|| (dataElem.RefType == (short)PropertyType.PT_SYSTIME)
										|| (dataElem.RefType == (short)PropertyType.PT_ERROR)
										|| (dataElem.RefType == (short)PropertyType.PT_BOOLEAN)
										|| (dataElem.RefType == (short)PropertyType.PT_U8)
										|| (dataElem.RefType == 0x40))
									{
										// Fixed-size values are kept as the raw cell bytes, as
										// wide as the column's declared size.
										dataElem.Data = arrayReader.ReadBytes((int)col.Size);

										// process only if data is more than 8
										if (col.Size > 8)
										{
											iIndex1 = 0;
											iRefIndex1 = 0;
											iRef = BitConverter.ToInt32(dataElem.Data, 0);
											readRefValue(iRef, ref iIndex1, ref iRefIndex1);
											if (iIndex1 == 0 && iRefIndex1 > 0 && iRefIndex1 + 1 < alistOffsets.Count)
											{
												intFrom = (int)alistOffsets[iRefIndex1];
												intTo = (int)alistOffsets[iRefIndex1 + 1];
												intlength = intTo - intFrom;
												tblStream.Seek(intFrom, SeekOrigin.Begin);
												dataElem.Data = tblBinaryReader.ReadBytes(intlength);
											}
										}
									}
									dataList.Add(dataElem);
								}
							}

							rowList.Add(dataList);
						}
					}

					{
						string strColName = "";
						string strValue = "";
						DataRow dr;
						Int32 intVal32;
						DateTime dt;
						Guid gidLocal;
						System.Text.StringBuilder sbHexValue;
						// Any conversion failure, such as data that is too short for its type, is
						// logged and the method returns false. The table then keeps only the rows
						// added before it.
						try
						{
							// The table is rebuilt inside the try, so a failure here leaves only
							// the rows already added.
							p_dataTable = new System.Data.DataTable();
							foreach (MessageItem._7CCol_Or_TCOLDESC column in colList)
							{
								// Column names are the property id in lowercase hex, so 0x3001
								// becomes "3001"; two kept columns with the same id make Add
								// throw, which the catch turns into false.
								p_dataTable.Columns.Add(column.ItemType.ToString("x"));
							}
							foreach (ArrayList list in rowList)
							{
								dr = p_dataTable.NewRow();
								foreach (MessageItem._7CDataElement element in list)
								{
									strValue = "";
									iIndex1 = 0;
									iRefIndex1 = 0;
									// Elements whose type matches none of the branches below leave
									// their cell unset.
									strColName = element.ItemType.ToString("x");
									if (element.RefType == (short)PropertyType.PT_SHORT)//Int16
									{
										// Reads 2 bytes and widens them to Int32 before
										// formatting, so the sign is kept.
										intVal32 = BitConverter.ToInt16(element.Data, 0);
										dr[strColName] = intVal32.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_INT)//Int32
									{
										intVal32 = BitConverter.ToInt32(element.Data, 0);
										dr[strColName] = intVal32.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_FLOAT) //Single-Precision floating point number
									{
										dr[strColName] = BitConverter.ToSingle(element.Data, 0).ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_DOUBLE) //Double-Precision floating point number
									{
										dr[strColName] = BitConverter.ToDouble(element.Data, 0).ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_LONG) // 64bit INT64
									{
										dr[strColName] = BitConverter.ToInt64(element.Data, 0).ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_SYSTIME)//floating date, a double in days
									{
										// The double is a count of days from the OLE Automation
										// base date, with the fraction giving the time of day.
										dt = DateTime.FromOADate(BitConverter.ToDouble(element.Data, 0));
										dr[strColName] = dt.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_ERROR)//unknow - 32
									{
										intVal32 = BitConverter.ToInt32(element.Data, 0);
										dr[strColName] = intVal32.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_BOOLEAN) //boolean
									{
										if (BitConverter.ToBoolean(element.Data, 0))
										{
											dr[strColName] = "1";
										}
										else
										{
											dr[strColName] = "0";
										}
									}
									else if (element.RefType == (short)PropertyType.PT_U8) //64bit INT64
									{
										dr[strColName] = BitConverter.ToInt64(element.Data, 0).ToString();
									}
									else if (element.RefType == 0x40) //64bit time
									{
										// FromFileTime reads 100-nanosecond ticks and converts the
										// result to local time before formatting.
										dt = DateTime.FromFileTime(BitConverter.ToInt64(element.Data, 0));
										dr[strColName] = dt.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_STRING8) // String8
									{
										// Each byte is taken as one Latin-1 character, re-encoded
										// to UTF-8 and decoded again, so byte 0xE9 becomes the
										// single character é.
										strValue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, element.Data));
										dr[strColName] = strValue;
									}
									else if (element.RefType == (short)PropertyType.PT_UNICODE) // Unicode String
									{
										strValue = Encoding.Unicode.GetString(element.Data);
										dr[strColName] = strValue;
									}
									else if (element.RefType == (short)PropertyType.PT_CLSID) // GUID
									{
										gidLocal = new Guid(element.Data);
										dr[strColName] = gidLocal.ToString();
									}
									else if (element.RefType == (short)PropertyType.PT_BINARY)// Binary
									{
										// The cell is set to the StringBuilder itself, and the
										// DataRow stores its string form in the string column.
										hexBytesToString(element.Data, 0, element.Data.Length, out sbHexValue);
										dr[strColName] = sbHexValue;
									}
								}
								p_dataTable.Rows.Add(dr);
							}


						}
						catch (Exception exception)
						{
							m_objLogFile.Fatal("readTableContext : Exception converting table rows(DescID)=" + childNode.DescID.ToString() + "; Exception : " + exception.Message);
							return false;
						}
					}
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void readSubnodeLeafBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
		{
			// Only the 16-bit entry count is taken from the 4-byte header; entries start right
			// after it.
			m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);//Find the next leaf block.
			m_BinaryReader.ReadInt16();//skip the sig
			int i16count = m_BinaryReader.ReadInt16() & 0xffff;
			int iLoop = 0;

			BTreeIndexLeafNode leafLIDnode = new BTreeIndexLeafNode();
			BTreeIndexLeafNode leafNIDnode = new BTreeIndexLeafNode();
			if (p_contTblObj.SLNodes == null)
			{ p_contTblObj.SLNodes = new System.Collections.ArrayList(); }
			System.Collections.ArrayList tblList = p_contTblObj.SLNodes;
			bool mItemFound = false;
			bool mStreamFound = false;

			Int64 _BlockOffset = p_LIDNode.Offset + 4;
			// Each entry is 12 bytes: id, data id and subnode-list id, each read as 32 bits.
			for (iLoop = 0; iLoop < i16count && (_BlockOffset + 12) < m_fileStream.Length; iLoop++)
			{
				m_fileStream.Seek(_BlockOffset, SeekOrigin.Begin);//Find the next child block.
				SubnodeLeafEntry subnodeEntry;
				subnodeEntry = new SubnodeLeafEntry();
				subnodeEntry.FileOffset = m_fileStream.Position;
				// Masking with 0xffffffff zero-extends the signed read, so -1 becomes 4294967295
				// rather than staying negative.
				subnodeEntry.Id = (m_BinaryReader.ReadInt32() & 0xffffffff);
				subnodeEntry.DescID = (m_BinaryReader.ReadInt32() & 0xffffffff);
				subnodeEntry.ListID = (m_BinaryReader.ReadInt32() & 0xffffffff);
				// Clears the lowest bit before the lookup, so 0x2B and 0x2A find the same index
				// entry.
				subnodeEntry.DescID &= -2;
				subnodeEntry.ListID &= -2;

				_BlockOffset += 12;//Move the offset to the next entry.
				mItemFound = subnodeEntry.DescID > 0 ? m_uniqueIndexDictList.TryGetValue(subnodeEntry.DescID, out leafLIDnode) : false;
				// A zero list id means the entry has no subnodes, which counts as found.
				mStreamFound = subnodeEntry.ListID != 0 ? m_uniqueIndexDictList.TryGetValue(subnodeEntry.ListID, out leafNIDnode) : true;
				// An entry is kept only when its data id resolves and its list id, if any, also
				// resolves.
				if (mItemFound)
				{
					if (mStreamFound)
					{
						tblList.Add(subnodeEntry);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void readSubnodeIntermediateBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
		{
			m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);//Find the next leaf block.
			m_BinaryReader.ReadInt16();//skip the sig
			int i16count = m_BinaryReader.ReadInt16() & 0xffff;
			int iLoop = 0;

			BTreeIndexLeafNode leafLIDnode = new BTreeIndexLeafNode();
			if (p_contTblObj.SINodes == null)
			{ p_contTblObj.SINodes = new System.Collections.ArrayList(); }
			System.Collections.ArrayList tblList = p_contTblObj.SINodes;
			bool mLeafFound = false;

			Int64 _BlockOffset = p_LIDNode.Offset + 4;
			// Entries here are 8 bytes: an id and the id of a leaf block.
			for (iLoop = 0; iLoop < i16count && (_BlockOffset + 8) < m_fileStream.Length; iLoop++)
			{
				// The seek is needed on every pass because readSubnodeLeafBlock below moves
				// m_fileStream to the child block.
				m_fileStream.Seek(_BlockOffset, SeekOrigin.Begin);//Find the next child block.
				SubnodeIntermediateEntry subnodeEntry;
				subnodeEntry = new SubnodeIntermediateEntry();
				subnodeEntry.FileOffset = m_fileStream.Position;
				subnodeEntry.Id = (m_BinaryReader.ReadInt32() & 0xffffffff);
				subnodeEntry.DescID = (m_BinaryReader.ReadInt32() & 0xffffffff);
				subnodeEntry.DescID &= -2;

				_BlockOffset += 8;//Move the offset to the next entry.
				mLeafFound = subnodeEntry.DescID > 0 ? m_uniqueIndexDictList.TryGetValue(subnodeEntry.DescID, out leafLIDnode) : false;
				{
					if (mLeafFound)
					{
						tblList.Add(subnodeEntry);
						// The intermediate entry is stored before its leaf block's entries are
						// appended to SLNodes, so both lists keep file order.
						readSubnodeLeafBlock(ref leafLIDnode, ref p_contTblObj);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readXXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
		{
			BTreeIndexLeafNode leafNode, childLeafNode;
			ArrayList idList = null;
			System.Collections.ArrayList mapList = null;
			int intEntryCount = 0;
			int intChildCount = 0;
			UInt32 dwSizeTotal = 0;
			UInt32 dwTotalSize = 0;
			Int64 lngId = 0;
			int intIndex = 0;
			int intEncryptionType = 0;

			try
			{
				m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
				m_BinaryReader.ReadInt16();
				// The header holds a 16-bit child count and a 32-bit total byte size, which
				// becomes the item's Size.
				intEntryCount = (m_BinaryReader.ReadInt16() & 0xffff);
				dwSizeTotal = m_BinaryReader.ReadUInt32();
				p_contItemObj.Size = (int)dwSizeTotal;

				mapList = new System.Collections.ArrayList();
				m_fileStream.Seek(p_IndexNodeObj.Offset + 8, SeekOrigin.Begin);
				for (intIndex = 0; intIndex < intEntryCount && m_fileStream.Position + 4 <= m_fileStream.Length; intIndex++)
				{
					lngId = 0;
					leafNode = new BTreeIndexLeafNode();
					lngId = (m_BinaryReader.ReadInt32() & 0xffffffff);
					lngId &= -2;
					// The first id that is zero or unknown ends the loop, and the count check
					// below then rejects the whole block.
					if (lngId <= 0 || !m_uniqueIndexDictList.TryGetValue(lngId, out leafNode))
					{
						break;
					}
					mapList.Add(leafNode);
				}

				if (mapList != null && mapList.Count != intEntryCount)
				{
					return false;
				}

				p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
				idList = p_contItemObj.DescIDNodes;
				intChildCount = 0;
				dwTotalSize = 0;

				// Each first-level block's own header gives its child count, summed into
				// intChildCount to check the second-level ids.
				foreach (BTreeIndexLeafNode node in mapList)
				{
					m_fileStream.Seek(node.Offset, SeekOrigin.Begin);
					m_BinaryReader.ReadInt16();
					intEntryCount = (m_BinaryReader.ReadInt16() & 0xffff);
					dwSizeTotal = m_BinaryReader.ReadUInt32();

					intChildCount += intEntryCount;
					dwTotalSize += dwSizeTotal;

					leafNode = node;

					// Child ids are only read from first-level blocks whose type from
					// getEncryptionType is 3; for any other type the count check below fails.
					if (getEncryptionType(ref intEncryptionType, ref leafNode) && intEncryptionType == 3)//read .. only xblock
					{
						m_fileStream.Seek(node.Offset + 8, SeekOrigin.Begin);
						for (intIndex = 0; intIndex < intEntryCount && m_fileStream.Position + 4 <= m_fileStream.Length; intIndex++)
						{
							lngId = 0;
							childLeafNode = new BTreeIndexLeafNode();
							lngId = (m_BinaryReader.ReadInt32() & 0xffffffff);
							lngId &= -2;
							if (lngId <= 0 || !m_uniqueIndexDictList.TryGetValue(lngId, out childLeafNode))
							{
								break;
							}
							idList.Add(childLeafNode);
						}
					}
				}

				if (idList != null && idList.Count != intChildCount)
				{
					return false;
				}

				// The type of the first data block decides how every data block is decrypted, and
				// only types 0, 1, 2, 8, 9 and 10 are accepted.
				if (idList != null && idList.Count >= 1)
				{
					leafNode = (BTreeIndexLeafNode)(idList[0]);
					getEncryptionType(ref intEncryptionType, ref leafNode);
				}
				else
				{
					return false;
				}
				if (intEncryptionType != 1 && intEncryptionType != 2 && intEncryptionType != 0 && intEncryptionType != 9 && intEncryptionType != 10 && intEncryptionType != 8)
				{
					return false;
				}

				// An existing ByteArrPages list is kept, so pages already in it count toward the
				// comparison with intChildCount.
				if (p_contItemObj.ByteArrPages == null)
				{
					p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
				}
				if (intChildCount == idList.Count)
				{
					foreach (BTreeIndexLeafNode node in idList)
					{
						// Decryption stops at the first failure, and the page count check below
						// then returns false without running the later steps.
						if (!decryptNodePage(intEncryptionType, node, ref p_contItemObj))
						{
							break;
						}
					}
				}

				if (p_contItemObj.ByteArrPages.Count == intChildCount)
				{
					p_contItemObj.PDataPages = new System.Collections.ArrayList();
					for (intIndex = 0; intIndex < p_contItemObj.ByteArrPages.Count; intIndex++)
					{
						// Page indexes run in the order of ByteArrPages, which follows the order
						// of the collected ids.
						if (!readPageMetaData(intIndex, ref p_contItemObj))
						{
							return false;
						}
					}
					// The mapping record is only read after every page's metadata has been read.
					if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))
					{
						return false;
					}
					return true;
				}
			}
			catch (Exception exception)
			{
				m_objLogFile.Fatal("readXXBlock : Exception recovering XXBlock (offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exception.Message);
				return false;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
		{
			BTreeIndexLeafNode leafNode;
			ArrayList idList = null;
			int intEntryCount = 0;
			UInt32 dwSizeTotal = 0;
			Int64 lngId = 0;
			int intIndex = 0;
			int intEncryptionType = 0;

			try
			{
				m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
				m_BinaryReader.ReadInt16();
				intEntryCount = (m_BinaryReader.ReadInt16() & 0xffff);
				dwSizeTotal = m_BinaryReader.ReadUInt32();
				// The same header layout as the two-level reader: a skipped 16-bit field, a 16-bit
				// entry count and a 32-bit total size.
				p_contItemObj.Size = (int)dwSizeTotal;

				if (p_contItemObj.DescIDNodes == null)
				{
					p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
				}
				// New ids are appended to any list already on the item, and the count comparison
				// below includes those earlier entries.
				idList = p_contItemObj.DescIDNodes;

                for (intIndex = 0; intIndex < intEntryCount && m_fileStream.Position + 4 <= m_fileStream.Length; intIndex++)
				{
					lngId = 0;
					leafNode = new BTreeIndexLeafNode();                    
					lngId = (m_BinaryReader.ReadInt32() & 0xffffffff);
					lngId &= -2;
					if (lngId <= 0 || !m_uniqueIndexDictList.TryGetValue(lngId, out leafNode))
					{
                        break;
					}
					idList.Add(leafNode);
				}

				if (idList != null && idList.Count != intEntryCount)
				{
					return false;
				}

				if (idList != null && idList.Count >= 1)
				{
					leafNode = (BTreeIndexLeafNode)(idList[0]);
					getEncryptionType(ref intEncryptionType, ref leafNode);
					// The type from the first data block is also stored on the item for later page
					// handling.
					p_contItemObj.EnryptionType = intEncryptionType;
				}
				else
				{
					return false;
				}
                
				if (intEncryptionType != 1 && intEncryptionType != 2 && intEncryptionType != 0 && intEncryptionType != 9 && intEncryptionType != 10 && intEncryptionType != 8)
				{
					return false;
				}

				if (p_contItemObj.ByteArrPages == null)
				{
					p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
				}
				if (intEntryCount == idList.Count)
				{
					foreach (BTreeIndexLeafNode node in idList)
					{
						// Unlike the two-level reader, a single failed page decryption returns
						// false at once.
						if (!decryptNodePage(intEncryptionType, node, ref p_contItemObj))
						{
							return false;
						}
					}
				}

				if (idList.Count == intEntryCount)
				{
					if (p_contItemObj.PDataPages == null)
					{
						p_contItemObj.PDataPages = new System.Collections.ArrayList();
					}
					for (intIndex = 0; intIndex < p_contItemObj.ByteArrPages.Count; intIndex++)
					{
						if (!readPageMetaData(intIndex, ref p_contItemObj))
						{
							return false;
						}
					}
					if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))
					{
						return false;
					}
					return true;
				}
			}
			catch (Exception exception)
			{
				m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + exception.Message);
				return false;
			}
			// Reached only when the id count no longer matches the header count.
			return false;
		}

	}
}
