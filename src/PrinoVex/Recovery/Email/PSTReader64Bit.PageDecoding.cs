/*
 * Reads node pages from the shared file stream, decodes them by a small integer mode, and parses
 * the slot table at the start of a page into MessageItem state. getEncryptionType picks a mode
 * from the header at a node's offset. decryptNodePageSimple reads and decodes one node's bytes at
 * that mode. decryptNodePage appends the result to ByteArrPages, and readListArrayBlock joins the
 * pages of child blocks into one buffer. readPageMetaData then parses a page already in
 * ByteArrPages by its index. All methods except the parser move the position of m_fileStream and
 * m_BinaryReader, so their reads must not interleave; errors are logged and returned as false.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
	public partial class PSTReader64Bit : PSTReaderManager
	{
		/// <summary>
		/// Page header layout: bytes 0-1 hold the index offset, bytes 2-3 a type word, bytes 4-7 a
		/// reference. At the index offset sit a 16-bit count, two skipped bytes and count+1 16-bit
		/// slot offsets. On success one PageData is appended to PDataPages; item fields change only
		/// for type 48364 or 31980.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readPageMetaData(int p_iPageIndex, ref MessageItem p_contItemObj)
		{
			int iIndexArrayValue = 0;
			int iMinIndexValue = 0;
			int indexOffset = 0;
			int type = 0;
			int refValue = 0;
			int iRefPageNo = 0;
			int p_iMapPageNo = 0;
			int p_iMapRecNo = 0;
			byte[] arrPage = null;
			Stream stream = null;
			BinaryReader binaryReader = null;
			bool result;
			try
			{
				// The index must name a page already added to ByteArrPages, for example by
				// decryptNodePage; otherwise nothing is read.
				if (p_iPageIndex < 0 || p_iPageIndex >= p_contItemObj.ByteArrPages.Count)
				{
					result = false;
					return result;
				}
				arrPage = (byte[])p_contItemObj.ByteArrPages[p_iPageIndex];
				stream = new MemoryStream(arrPage);
				binaryReader = new BinaryReader(stream);
				if (arrPage != null && arrPage.Length < 8)
				{
					result = false;
					return result;
				}
				MessageItem.PageData pageData = default(MessageItem.PageData);
				stream.Seek(0L, SeekOrigin.Begin);
				binaryReader.ReadByte();
				binaryReader.ReadByte();
				stream.Seek(0L, SeekOrigin.Begin);
				// The unsigned word is cast to short, so any stored value of 32768 or more turns
				// negative and fails the range test below.
				pageData.IndexOffset = (short)(binaryReader.ReadUInt16() & 65535);
				indexOffset = pageData.IndexOffset;
				type = (binaryReader.ReadUInt16() & 65535);
				refValue = binaryReader.ReadInt32();
				// IndexOffset must be below Length - 3. For an 8192-byte page that means 0 to
				// 8188, so the count word at IndexOffset fits.
				if (pageData.IndexOffset >= 0 && pageData.IndexOffset < arrPage.Length - 1 - 2)
				{
					stream.Seek((long)pageData.IndexOffset, SeekOrigin.Begin);
					pageData.IndexCount = (short)(binaryReader.ReadInt16() & 65535);
				}
				else
				{
					result = false;
					return result;
				}
				// Slot 0 is a fixed 0 ahead of the stored offsets. The two bytes at IndexOffset +
				// 2 are skipped by seeking to IndexOffset + 4.
				pageData.IndexArray = new ArrayList();
				if (pageData.IndexOffset + 4 < arrPage.Length)
				{
					stream.Seek((long)(pageData.IndexOffset + 4), SeekOrigin.Begin);
					pageData.IndexArray.Add(0);
				}
				else
				{
					result = false;
					return result;
				}
				// Runs IndexCount + 1 times, reading one 16-bit offset each time, and stops early
				// if fewer than two bytes remain.
				for (int i = 1; i < pageData.IndexCount + 2; i++)
				{
					if (stream.Position + 2L > stream.Length)
					{
						break;
					}
					iIndexArrayValue = binaryReader.ReadInt16() & 65535;
					if (i == 1)
					{
						iMinIndexValue = iIndexArrayValue;
					}
					// An entry is kept only if it is positive, does not pass the index offset and
					// does not go below the previous entry, so offsets stay in ascending order.
					// The first entry is always kept, because iMinIndexValue was just set to it.
					if ((iIndexArrayValue > 0 && iIndexArrayValue <= pageData.IndexOffset && iMinIndexValue <= iIndexArrayValue) || i == 1)
					{
						iMinIndexValue = iIndexArrayValue;
						pageData.IndexArray.Add(iIndexArrayValue);
					}
				}
				// Every read offset must have been kept. Example: IndexOffset 100 and IndexCount 2
				// read three words at 104, 106 and 108. Values 12, 40, 100 give [0, 12, 40, 100]:
				// four entries, equal to 2 + 2, so the page passes. Values 12, 8, 100 drop the 8
				// and fail.
				if (pageData.IndexArray.Count != pageData.IndexCount + 2)
				{
					result = false;
					return result;
				}
				// The last slot must point at the table itself or one byte before it. In the
				// example above the last value 100 equals IndexOffset.
				if (pageData.IndexOffset != (int)pageData.IndexArray[pageData.IndexArray.Count - 1] && pageData.IndexOffset != (int)pageData.IndexArray[pageData.IndexArray.Count - 1] + 1)
				{
					result = false;
					return result;
				}
				// For this type, the page reference must resolve to a record on this same page,
				// and that record holds a further header.
				if (type == 48364)
				{
					p_contItemObj.IndexOffset = indexOffset;
					p_contItemObj.Type = type;
					p_contItemObj.RefValue = refValue;
					readRefValue(p_contItemObj.RefValue, ref p_iMapPageNo, ref p_iMapRecNo);
					// The map record must lie on this page, in an existing slot of the index table.
					// Otherwise the page is rejected.
					if (p_iMapPageNo == p_iPageIndex && p_iMapRecNo >= 0 && p_iMapRecNo < pageData.IndexArray.Count)
					{
						// The 8-byte header is read at the record's start offset. A record closer
						// than 8 bytes to the page end makes the read throw, and the page fails
						// through the catch.
						stream.Position = (long)((int)pageData.IndexArray[p_iMapRecNo]);
						p_contItemObj.b5HeaderObj.Type = binaryReader.ReadByte();
						p_contItemObj.b5HeaderObj.IdentifierSize = binaryReader.ReadByte();
						p_contItemObj.b5HeaderObj.ValueSize = binaryReader.ReadByte();
						p_contItemObj.b5HeaderObj.Level = binaryReader.ReadByte();
						p_contItemObj.b5HeaderObj.RefValue = binaryReader.ReadInt32();
					}
					else
					{
						result = false;
						return result;
					}
					// The header fields are already stored in b5HeaderObj before this check, so a
					// rejected page leaves them changed.
					if (p_contItemObj.b5HeaderObj.Type != 181)
					{
						result = false;
						return result;
					}
					// The header's own reference is resolved with the same variables, overwriting
					// the page and record numbers found above. Its result becomes MapPageNo and
					// MapRecordNo.
					readRefValue(p_contItemObj.b5HeaderObj.RefValue, ref p_iMapPageNo, ref p_iMapRecNo);
					p_contItemObj.MapPageNo = p_iMapPageNo;
					p_contItemObj.MapRecordNo = p_iMapRecNo;
				}
				// For this type the item keeps the offset, type and reference, but no map record
				// is read or checked.
				if (type == 31980)
				{
					p_contItemObj.IndexOffset = indexOffset;
					p_contItemObj.Type = type;
					p_contItemObj.RefValue = refValue;
					iRefPageNo = 0;
					int iRefRecordNo = 0;
					readRefValue(refValue, ref iRefPageNo, ref iRefRecordNo);
				}
				// Pages with any other type word also reach this point. They get a PageData
				// appended without any item field being set.
				p_contItemObj.PDataPages.Add(pageData);
				result = true;
				return result;
			}
			catch (Exception ex)
			{
				// Any exception, such as a read past the end, is logged and reported as false.
				// Because the append is the last step, PDataPages is not changed by a failed page.
				PSTReader64Bit.m_objLogFile.Fatal(string.Concat(new string[]
				{
					"readPageMetaData : Exception reading page Metadata(PageIndex,Contact'sFileOffset)=(",
					p_iPageIndex.ToString(),
					",",
					p_contItemObj.FileOffset.ToString(),
					"); Exception : ",
					ex.Message
				}));
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Decrypt NDB/Index Layer pages to get original pages of contact
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool decryptNodePage(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
		{
			byte[] p_page = null;
			bool result;
			try
			{
				// On success the decoded page becomes the last entry of ByteArrPages, and
				// readPageMetaData later reaches it by that index. A page that decodes to the
				// empty array is appended too.
				if (!this.decryptNodePageSimple(p_iEncryption, p_IndexNodeObj, ref p_page))
				{
					result = false;
				}
				else
				{
					p_contItemObj.ByteArrPages.Add(p_page);
					result = true;
				}
			}
			catch (Exception ex)
			{
				PSTReader64Bit.m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Reads a block whose 8-byte header has an entry count at bytes 2-3, followed by that many
		/// 64-bit block IDs. Each ID is looked up in m_uniqueIndexDictList, each child is decoded,
		/// and the pages are joined in list order into p_page.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool readListArrayBlock(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj, ref byte[] p_page)
		{
			ArrayList indexNodeSubGroup = null;
			int noOfIndexEntries = 0;
			bool result;
			try
			{
				this.m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
				this.m_BinaryReader.ReadInt16();
				noOfIndexEntries = this.m_BinaryReader.ReadInt16() & 65535;
				this.m_BinaryReader.ReadInt32();
				// DescIDNodes is replaced with an empty list on every call, even when the block is
				// rejected later.
				p_contItemObj.DescIDNodes = new ArrayList();
				indexNodeSubGroup = new ArrayList();
				for (int i = 0; i < noOfIndexEntries; i++)
				{
					if (this.m_fileStream.Position + 8L > this.m_fileStream.Length)
					{
						break;
					}
					long blockID = 0L;
					BTreeIndexLeafNode item = new BTreeIndexLeafNode();
					blockID = this.m_BinaryReader.ReadInt64();
					// Reading stops at the first ID that is zero or negative or missing from the
					// dictionary. The count check below then rejects the whole block.
					if (blockID <= 0L || !PSTReaderManager.m_uniqueIndexDictList.TryGetValue(blockID, out item))
					{
						break;
					}
					indexNodeSubGroup.Add(item);
				}
				// All IDs are collected before any child is decoded. This order matters because
				// decryptNodePageSimple moves m_fileStream to each child's offset.
				if (indexNodeSubGroup != null && indexNodeSubGroup.Count != noOfIndexEntries)
				{
					result = false;
					return result;
				}
				// Only modes 0, 1 and 2 are accepted here, although decryptNodePageSimple also
				// handles 8, 9 and 10.
				if (p_iEncryption != 1 && p_iEncryption != 2 && p_iEncryption != 0)
				{
					result = false;
					return result;
				}
				if (noOfIndexEntries == indexNodeSubGroup.Count)
				{
					ArrayList listpages = new ArrayList();
					int totallen = 0;
					byte[] arrPage = new byte[0];
					foreach (BTreeIndexLeafNode btreeIndexLeafNode in indexNodeSubGroup)
					{
						// A child that fails to decode fails the whole block. Children that
						// decode to the empty array add nothing.
						if (this.decryptNodePageSimple(p_iEncryption, btreeIndexLeafNode, ref arrPage))
						{
							listpages.Add(arrPage);
							totallen += arrPage.Length;
						}
						else
						{
							result = false;
							return result;
						}
					}
					// Example: children decoded to 8176 and 100 bytes give a 8276-byte p_page,
					// with the second child copied starting at offset 8176.
					p_page = new byte[totallen];
					int iTLen = 0;
					for (int i = 0; i < listpages.Count; i++)
					{
						Array.Copy((byte[])listpages[i], 0, p_page, iTLen, ((byte[])listpages[i]).Length);
						iTLen += ((byte[])listpages[i]).Length;
					}
					result = true;
					return result;
				}
			}
			catch (Exception ex)
			{
				PSTReader64Bit.m_objLogFile.Fatal("readArrayBlock : Exception recovering Array bloack(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + ex.Message);
				result = false;
				return result;
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Decrypts(Decompresses) NBD layer of Contact's File and converts to original pages
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool decryptNodePageSimple(int p_iEncryption, BTreeIndexLeafNode p_IndexNodeObj, ref byte[] p_page)
		{
			Stream p_stream = null;
			BinaryReader p_BinRead = null;
			// p_page is cleared first, so a call rejected for its mode returns false with p_page
			// null. When a decoder fails, p_page holds whatever that decoder returned through its
			// out parameter.
			p_page = null;
			bool result;
			try
			{
				// Modes 8, 9 and 10 take the same paths as 0, 1 and 2. The values 3, 4 and 7 that
				// getEncryptionType can return are rejected here.
				if (p_iEncryption != 0 && p_iEncryption != 1 && p_iEncryption != 2 && p_iEncryption != 8 && p_iEncryption != 9 && p_iEncryption != 10)
				{
					result = false;
				}
				else
				{
					// Both decoders below are called with the shared stream already at the node's
					// offset and are given only the node's size.
					this.m_fileStream.Position = p_IndexNodeObj.Offset;
					if (p_iEncryption == 0 || p_iEncryption == 8)
					{
						p_page = this.m_BinaryReader.ReadBytes(p_IndexNodeObj.Size);
						// A short read is not a failure. It yields the empty array with a true
						// result, so callers can tell it apart only by its length.
						if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
						{
							p_page = new byte[0];
						}
					}
					else if (p_iEncryption == 1 || p_iEncryption == 9)
					{
						// The returned stream and reader are not used after this call.
						if (!this.compressibleDecryption(p_IndexNodeObj.Size, out p_page, out p_stream, out p_BinRead))
						{
							result = false;
							return result;
						}
						if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
						{
							p_page = new byte[0];
						}
					}
					else if (p_iEncryption == 2 || p_iEncryption == 10)
					{
						if (!this.strongDecryption(p_IndexNodeObj.Size, out p_page, out p_stream, out p_BinRead))
						{
							result = false;
							return result;
						}
						// As in the other paths, a length other than Size gives an empty page
						// rather than false.
						if (p_page == null || p_page.Length != p_IndexNodeObj.Size)
						{
							p_page = new byte[0];
						}
					}
					result = true;
				}
			}
			catch (Exception ex)
			{
				PSTReader64Bit.m_objLogFile.Fatal("decryptNodePage : Exception reading page and decrypting it(offset)=" + p_IndexNodeObj.Offset.ToString() + "; Exception : " + ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Reads Encryption type of Contact/Calendar/Notes, File
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool getEncryptionType(ref int p_iEncryption, ref BTreeIndexLeafNode p_IndexNodeObj)
		{
			int iNodeType = 0;
			int iEncdType = 0;
			long iNodeSize = 0;
			bool result;
			try
			{
				// Reads an 8-byte header at the node's offset: two 16-bit words and a 32-bit size.
				// The stream is left 8 bytes past the offset. The second word sits where
				// readListArrayBlock reads its entry count.
				this.m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
				this.m_BinaryReader.ReadByte();
				this.m_BinaryReader.ReadByte();
				this.m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
				iNodeType = this.m_BinaryReader.ReadUInt16() & 65535;
				iEncdType = this.m_BinaryReader.ReadUInt16() & 65535;
				iNodeSize = this.m_BinaryReader.ReadUInt32();
				// The two size-range tests are checked before the type values. A header matching
				// one of them yields 4 or 3 even if its second word is also one of the type values
				// below. Here iNodeSize must lie in 8347697 to 4294967295, and in the next test in 8177
				// to 8347696.
				if (iNodeType == 513 && iNodeSize > 8347696L && iNodeSize <= 4294967295L && iEncdType > 0 && iEncdType <= 514)
				{
					// Possible results are 4, 3, 0, 1, 8, 9, or 7 when nothing matches. The range
					// tests only apply to first words 513 and 257, and for those the second word
					// must be 1 to 514 or 1 to 1021.
					p_iEncryption = 4;
				}
				else if (iNodeType == 257 && iNodeSize > 8176 && iNodeSize <= 8347696L && iEncdType > 0 && iEncdType <= 1021)
				{
					p_iEncryption = 3;
				}
				else if (iEncdType == 48364)
				{
					p_iEncryption = 0;
				}
				else if (iEncdType == 37887)
				{
					p_iEncryption = 1;
				}
				else if (iEncdType == 31980)
				{
					p_iEncryption = 8;
				}
				else if (iEncdType == 7423)
				{
					p_iEncryption = 9;
				}
				else
				{
					p_iEncryption = 7;
				}
				// True means only that the header could be read; an unknown header still returns
				// true with mode 7.
				result = true;
			}
			catch (Exception ex)
			{
				PSTReader64Bit.m_objLogFile.Fatal("getEncryptionType : Exception reading encryption type; Exception : " + ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// To check unqiue nodes while collecting information
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void printNodeDetails()
		{
			// Runs only when the debug directory exists. It writes three CSV files from the static
			// dictionaries, each inside its own try, so one failing file does not stop the next.
			// CreateText replaces any earlier file.
			if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook"))
			{
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Unique Index Nodes.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("btree_Index_leaf_node");
					streamWriter.WriteLine("Unique Node No,offset,size");
					foreach (KeyValuePair<long, BTreeIndexLeafNode> keyValuePair in PSTReaderManager.m_uniqueIndexDictList)
					{
						// Each entry writes its bare key on one line and then its data row, so key
						// lines and rows alternate. Child nodes follow, each row tagged with the
						// parent's key.
						streamWriter.WriteLine("{0}", keyValuePair.Key);
						streamWriter.WriteLine("{0},{1},{2}", keyValuePair.Key, keyValuePair.Value.Offset, keyValuePair.Value.Size);
						if (keyValuePair.Value.ChildNodes != null)
						{
							foreach (BTreeIndexLeafNode btreeIndexLeafNode in keyValuePair.Value.ChildNodes)
							{
								streamWriter.WriteLine("{0},{1},{2}", keyValuePair.Key, btreeIndexLeafNode.Offset, btreeIndexLeafNode.Size);
							}
						}
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Unique desc Nodes.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("btree_desc_leaf_node");
					streamWriter.WriteLine("Unique Node No,desc_id,list_id,parent_id");
					foreach (KeyValuePair<long, BTreeDescLeafNode> keyValuePair2 in PSTReaderManager.m_uniqueDescDictList)
					{
						streamWriter.WriteLine("{0}", keyValuePair2.Key);
						streamWriter.WriteLine("{0},{1},{2},{3}", new object[]
						{
							keyValuePair2.Key,
							keyValuePair2.Value.DescID,
							keyValuePair2.Value.ListID,
							keyValuePair2.Value.ParentID
						});
						if (keyValuePair2.Value.ChildNodes != null)
						{
							foreach (BTreeDescLeafNode btreeDescLeafNode in keyValuePair2.Value.ChildNodes)
							{
								streamWriter.WriteLine("{0},{1},{2},{3}", new object[]
								{
									keyValuePair2.Key,
									btreeDescLeafNode.DescID,
									btreeDescLeafNode.ListID,
									btreeDescLeafNode.ParentID
								});
							}
						}
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Generic Items list.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("ID,file offset,ItemType,Size,No of Childs");
					foreach (KeyValuePair<long, GenericItem> keyValuePair3 in PSTReaderManager.m_genericItemsDictList)
					{
						streamWriter.WriteLine("{0}", keyValuePair3.Key);
						// The last column counts the item's children, or 0 when ChildNodes is
						// null; child rows always write 0 there.
						streamWriter.WriteLine("{0},{1},{2},{3},{4}", new object[]
						{
							keyValuePair3.Value.Id,
							keyValuePair3.Value.FileOffset,
							keyValuePair3.Value.itemType,
							keyValuePair3.Value.size,
							(keyValuePair3.Value.ChildNodes != null) ? keyValuePair3.Value.ChildNodes.Count : 0
						});
						if (keyValuePair3.Value.ChildNodes != null)
						{
							foreach (GenericItem genericItem in keyValuePair3.Value.ChildNodes)
							{
								streamWriter.WriteLine("{0},{1},{2},{3},{4}", new object[]
								{
									genericItem.Id,
									genericItem.FileOffset,
									genericItem.itemType,
									genericItem.size,
									0
								});
							}
						}
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void printVerifiedMarkerDetails()
		{
			// Writes fourteen marker lists, one file each, in the Markers subdirectory. Each file
			// gets an "offset" header and one value per line, and each file has its own try so a
			// failure skips only that list.
			if (Directory.Exists("c:\\Prinovex-Debug-Point-AddressBook\\Markers"))
			{
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrIndexMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrIndexMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrDescMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrDescMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					// Each list is enumerated as long values, so an element that is not a long
					// throws and that file is left incomplete.
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrAMapMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrAMapMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrPMapMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrPMapMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrBCTabNormalMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrBCTabNormalMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrBCTabCompMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrBCTabCompMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrBCTabHighMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrBCTabHighMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arr7CTabNormalMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arr7CTabNormalMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arr7CTabCompMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arr7CTabCompMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arr7CTabHighMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arr7CTabHighMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrXBlockMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrXBlockMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrXXBlockMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrXXBlockMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					// Like the files above, an existing file of this name is overwritten on every
					// run.
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrSLBlockMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrSLBlockMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
				try
				{
					FileInfo fileInfo = new FileInfo("c:\\Prinovex-Debug-Point-AddressBook\\Markers\\Verified_m_arrSIBlockMarkLst.csv");
					StreamWriter streamWriter = fileInfo.CreateText();
					streamWriter.WriteLine("offset");
					foreach (long num in this.m_arrSIBlockMarkLst)
					{
						streamWriter.WriteLine("{0}", num);
					}
					streamWriter.Close();
					streamWriter = null;
					fileInfo = null;
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
