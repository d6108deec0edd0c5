/*
 * Scans a mail-store file for B-tree node markers, reads the leaf entries of the nodes around
 * them, and from which layout yields entries picks the reader subclass (32-bit or 64-bit) that
 * will do the actual recovery. CheckFileFormat drives the sequence: openFile, then
 * findObjectsMarker (offsets of the two marker values in roughly the first megabyte), then
 * validateObjectMarker (checks each offset against both node layouts and fills four per-layout
 * dictionaries keyed by entry Id), then getFileFormat, and finally CloseFile. All of these work
 * through static fields, so the open stream, marker lists, dictionaries, stop flag and status text
 * are shared by every instance and by every call. Serialization hooks carry three of the static
 * dictionaries inside a saved instance and put them back on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Windows.Forms;
using System.Data;
using System.Runtime.CompilerServices;
using PrinoVex.Recovery.Email;
using System.Collections;
using System.Runtime.Serialization;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public abstract partial class PSTReaderManager
    {
        /// <summary>
        /// Progress callback: a percentage and the number of bytes read so far.
        /// </summary>
        public delegate void OnItemFound(int Percentage, long BytesRead);
        /// <summary>
        /// Export progress callback: a percentage and a running count of exported contacts.
        /// </summary>
        public delegate void OnExportProgress(int Percentage, int ContactCount);
        /// <summary>
        /// Declared abstract so that each derived reader supplies its own event storage and decides
        /// when to raise it.
        /// </summary>
        public abstract event OnItemFound ItemFound;
        public abstract event OnExportProgress ExportProgress;
        internal static int m_RecoveredFolderCount;
        internal static int m_OrphanFolderCount;
        /// <summary>
        /// File offsets, stored as boxed longs in ascending scan order, where the index marker (24)
        /// and the description marker (25) were found; the validators cast each element back to
        /// long.
        /// </summary>
        internal static ArrayList m_arrIndexMarkLst;
        internal static ArrayList m_arrDescMarkLst;
        /// <summary>
        /// One stream and one reader over it, shared by every static helper; each helper sets
        /// Position before it reads, so no helper may rely on where another left the stream.
        /// </summary>
        internal static FileStream m_fileStream;
        internal static BinaryReader m_BinaryReader;
        /// <summary>
        /// Static, so setting Stop on any instance sets it for all of them.
        /// </summary>
        internal static bool m_StopFlag;
        internal static long m_fileSize;
        internal static string m_StrFileName;
        /// <summary>
        /// Status text for the caller: cleared at the start of CheckFileFormat, set to an exception
        /// message when opening fails, and set to the detected format or a failure text by
        /// getFileFormat, so it is filled on success too.
        /// </summary>
        public static string m_RecoveryError;
        /// <summary>
        /// Entries read with the 32-bit node layout, keyed by entry Id; filled by
        /// validateIndexNode32Bit and validateDescNode32Bit and reset by CloseFile.
        /// </summary>
        internal static Dictionary<long, BTreeIndexLeafNode> m_uniqueIndexDictList32Bit;
        internal static Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList32Bit;
        /// <summary>
        /// Same as the 32-bit pair, but read with the 64-bit layout; getFileFormat only looks at
        /// whether these are empty.
        /// </summary>
        internal static Dictionary<long, BTreeIndexLeafNode> m_uniqueIndexDictList64Bit;
        internal static Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList64Bit;
        internal static ILog m_objLogFile;
        internal static DataTable m_dTblMailObj, m_dTblEmail, m_dTblFolders, m_dTblHierarchy;
        internal static bool m_bThoroughScan, m_bRecoverDeletedItems;
        /// <summary>
        /// Not filled in this part of the class, and CloseFile does not reset it; the serialization
        /// hooks below save and restore it together with the description dictionary and
        /// m_IDToNameDictList.
        /// </summary>
        internal static Dictionary<long, BTreeIndexLeafNode> m_uniqueIndexDictList;       
        internal static Dictionary<long, BTreeDescLeafNode> m_uniqueDescDictList;
        /// <summary>
        /// Created once in the static constructor; nothing here clears the item dictionaries or the
        /// Id-to-name map, so their contents outlive CloseFile and openFile.
        /// </summary>
        internal static Dictionary<long, GenericItem> m_genericItemsDictList;
        internal static Dictionary<long, GenericItem> m_genericConflictItemsDictList;
        /// <summary>
        /// Keyed by a 32-bit Id; saved and restored by the serialization hooks along with the two
        /// unique dictionaries.
        /// </summary>
        internal static Dictionary<Int32, NameToIDEntry> m_IDToNameDictList;
        // copies of the static scan state the items are read with, carried in a saved scan
        private Dictionary<long, BTreeIndexLeafNode> m_savedIndexDictList;
        private Dictionary<long, BTreeDescLeafNode> m_savedDescDictList;
        private Dictionary<Int32, NameToIDEntry> m_savedIDToNameDictList;

        /// <summary>
        /// Runs once per process before any static member is used, so every dictionary exists
        /// before the first scan and the logger is ready for openFile's messages.
        /// </summary>
        static PSTReaderManager()
        {
            m_uniqueIndexDictList32Bit = new Dictionary<long, BTreeIndexLeafNode>();
            m_uniqueDescDictList32Bit = new Dictionary<long, BTreeDescLeafNode>();
            m_uniqueIndexDictList64Bit = new Dictionary<long, BTreeIndexLeafNode>();
            m_uniqueDescDictList64Bit = new Dictionary<long, BTreeDescLeafNode>();
            m_objLogFile = LogManager.GetLogger("PST Reader Manager");
            
            m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNode>();
            m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
            m_genericItemsDictList = new Dictionary<long, GenericItem>();
            m_genericConflictItemsDictList = new Dictionary<long, GenericItem>();
            m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();
        }
        
        /// <summary>
        /// Implemented by the derived readers; these take the file name and scan options again,
        /// since CheckFileFormat closes the file and empties its scan results before returning.
        /// </summary>
        public abstract bool Close();
        public abstract bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems);
        public abstract bool GetIPMRoot(out Folder p_IPMRootObj);
        /// <summary>
        /// Implemented by the derived readers: works from one description leaf entry and fills a
        /// data row, attachment and recipient tables, and a type code passed by reference.
        /// </summary>
        internal abstract bool recoverItem(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType);
        
        /// <summary>
        /// Each converter is abstract and takes a recovered item plus a Redemption object by
        /// reference; its bool result is the only success signal.
        /// </summary>
        public abstract bool EmailItemToRDOMail(EmailItem p_EmailItemObj, ref Redemption.RDOMail p_RDOMailObj);
        public abstract bool ContactItemToRDOCont(ContactItem p_ContactItemObj, ref Redemption.RDOContactItem rdoContObj);
        public abstract bool AppointmentItemToRDOAppt(AppointmentItem apptItem, ref Redemption.RDOAppointmentItem rdoAppObj);
        public abstract bool NoteItemToRDONote(NoteItem noteItem, ref Redemption.RDONoteItem rdoNoteObj);
        public abstract bool TaskItemToRDOTask(TaskItem taskItem, ref Redemption.RDOTaskItem rdoTaskObj);
        public abstract bool JournalItemToRDOJrnl(JournalItem JrnlItem, ref Redemption.RDOJournalItem rdoJrnlObj);
        public abstract bool DistListItemToRDODistLst(DistListItem distListItem, ref Redemption.RDODistListItem rdoDistLstObj);

        /// <summary>
        /// Runs the detection steps in order and stops calling the checks after the first one that
        /// fails, but always ends with CloseFile. Returns true with a new reader in
        /// p_PSTReaderGenericObj only when every step succeeded; m_RecoveryError holds the status
        /// text in either case.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool CheckFileFormat(string strFileName, out PSTReaderManager p_PSTReaderGenericObj)
        {
            bool bValid = true;

            // Cleared first so a message left by an earlier call cannot be mistaken for one from
            // this call.
            m_RecoveryError = "";
            p_PSTReaderGenericObj = null;

            // On an empty name this returns false without setting m_RecoveryError, so the caller
            // then sees an empty status.
            if (!openFile(strFileName))
                bValid = false;

            // findObjectsMarker has no path that returns false, so a scan that finds no markers
            // still continues here and fails later, in getFileFormat.
            if (bValid && !findObjectsMarker())
                bValid = false;

            if (bValid && !validateObjectMarker())
                bValid = false;

            // Chooses the reader from the dictionaries filled above and may show a dialog; skipped
            // when an earlier step failed, so p_PSTReaderGenericObj stays null.
            if (bValid && !getFileFormat(ref p_PSTReaderGenericObj))
                bValid = false;

            // Runs on success and failure alike, so the stream is released either way; it also
            // empties the marker lists and the four per-layout dictionaries, so only the returned
            // reader and m_RecoveryError remain from this check.
            if (!CloseFile())
                bValid = false;

            return bValid;
        }

        /// <summary>
        /// Releases the shared reader and stream and resets the per-scan state; calling it with
        /// nothing open is harmless because of the null checks. Returns false only when closing
        /// throws, after nulling the handles so the next openFile starts fresh.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool CloseFile()
        {
            try
            {
                // The reader is closed before the stream it wraps.
                if (m_BinaryReader != null) m_BinaryReader.Close();
                if (m_fileStream != null) m_fileStream.Close();

                m_BinaryReader = null;
                m_fileStream = null;
                m_fileSize = 0;
                // New empty lists, not null, so the validators can read Count even when
                // findObjectsMarker was never run.
                m_arrDescMarkLst = new ArrayList();
                m_arrIndexMarkLst = new ArrayList();

                // Fresh dictionaries drop every entry from the previous file; getFileFormat
                // depends on these being empty unless the current scan filled them.
                m_uniqueIndexDictList32Bit = new Dictionary<long, BTreeIndexLeafNode>();
                m_uniqueDescDictList32Bit = new Dictionary<long, BTreeDescLeafNode>();
                m_uniqueIndexDictList64Bit = new Dictionary<long, BTreeIndexLeafNode>();
                m_uniqueDescDictList64Bit = new Dictionary<long, BTreeDescLeafNode>(); 
                // Logged before the name is cleared so the message still carries the file name.
                m_objLogFile.Info("Close: File " + m_StrFileName + " closed successfully");
                m_StrFileName = String.Empty;
            }
            catch (System.Exception ex)
            {
                // On failure the handles are dropped but the marker lists and dictionaries keep
                // whatever they held.
                m_BinaryReader = null;
                m_fileStream = null;
                m_StrFileName = String.Empty;
                m_objLogFile.Fatal("Close: Exception Closing file; Exception : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the file read-only and records its length in m_fileSize, which the scan loop and
        /// the leaf readers use as their upper bound. Any previously open file is closed first, so
        /// there is at most one open file in this shared state.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool openFile(String strFileName)
        {
            try
            {
                // A null or empty name is rejected before any state is touched; the log line then
                // shows only the prefix.
                if (strFileName == null || strFileName.Length == 0)
                {
                    m_objLogFile.Fatal("Error Open file : " + strFileName );
                    return false;
                }

                // Closing first clears the marker lists and per-layout dictionaries, so results
                // from an earlier file cannot mix with this one.
                if (!CloseFile())
                {
                    m_objLogFile.Fatal("Error Closing file : " + strFileName);
                    return false;
                }
                m_StrFileName = strFileName;

                // FileShare.Read lets other readers open the file at the same time but refuses
                // writers while it is held.
                m_fileStream = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                m_BinaryReader = new BinaryReader(m_fileStream);
                // Taken once here; later reads compare offsets against this value instead of
                // asking the stream again.
                m_fileSize = m_fileStream.Length;
                m_objLogFile.Info("Open: File " + strFileName + " opened successfully");
                return true;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Every catch does the same thing: it stores the exception message as the status
                // text and leaves no half-open handles, so the method returns false with a clean
                // state.
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message );
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;
            }
            catch (System.FieldAccessException ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;
            }
            catch (System.IO.FileLoadException ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;
            }
            catch (System.Exception ex)
            {
                m_RecoveryError = ex.Message;
                m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : " + ex.Message);
                m_StrFileName = String.Empty;
                m_fileStream = null;
                m_BinaryReader = null;
                m_fileSize = 0;
            }
            return false;
        }

        /// <summary>
        /// Collects the offsets of every little-endian UInt16 equal to 0x8080 or 0x8181 in roughly
        /// the first 1.1 MB, checking every byte position, not just aligned ones. The file is read
        /// in 102400-byte chunks that overlap by one byte, each chunk is searched through a
        /// MemoryStream, and each hit's absolute offset is added once to the matching marker list.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool findObjectsMarker()
        {
            // Per-call sets that keep an offset from being added twice to the same marker list;
            // they are cleared before returning.
            Dictionary<long, long> dictDMarkDupCheckList = new Dictionary<long, long>();
            Dictionary<long, long> dictIMarkDupCheckList = new Dictionary<long, long>();
            UInt16 uShortValue = 0;
            Byte[] bytChunk = null;
            Stream sTmp = null;
            BinaryReader binTmpReader = null;
            m_arrDescMarkLst = new ArrayList();
            m_arrIndexMarkLst = new ArrayList();            
            try
            {
                // The scan always starts at offset 0, whatever an earlier read left in Position.
                m_fileStream.Position = 0;
                int iCnt = 0;
                long lMPos = 0;
                // The limit is checked before each read, so the last chunk may start just below
                // 0x00100000. Chunks start at multiples of 102399 (0, 102399, 204798, ...); the
                // eleventh starts at 1023990, still within the limit, and ends at 1126390, after
                // which the loop stops.
                while (m_fileStream.Position <= m_fileSize && m_fileStream.Position <= 0x00100000)
                {
                    // At end of file ReadBytes returns an empty array, which ends the scan; a
                    // short final chunk is still searched.
                    if ((bytChunk = m_BinaryReader.ReadBytes(102400)).Length <= 0)
                        break;
                    try
                    {
                        sTmp = new MemoryStream(bytChunk);
                        binTmpReader = new BinaryReader(sTmp);
                        ////Scanning the entire buffer length with the known marker type 
                        iCnt = 0;
                        // Stops one byte before the end so ReadUInt16 never runs past the chunk; a
                        // pair starting on the last byte is picked up by the next chunk thanks to
                        // the one-byte step back below.
                        for (; iCnt < bytChunk.Length - 1; iCnt++)
                        {

                            sTmp.Position = iCnt;
                            uShortValue = binTmpReader.ReadUInt16();
                            switch (uShortValue)
                            {
                                //Index Node mark found
                                case 0x8080:
                                    // Converts the position inside the chunk to an absolute file
                                    // offset. In the second chunk, which starts at 102399 and
                                    // leaves Position at 204799, a hit at iCnt 5 gives 204799 -
                                    // 102400 + 5 = 102404.
                                    lMPos = m_fileStream.Position - bytChunk.Length + iCnt;
                                    if (!dictIMarkDupCheckList.ContainsKey(lMPos))
                                    {
                                        dictIMarkDupCheckList.Add(lMPos, lMPos);
                                        m_arrIndexMarkLst.Add(lMPos);
                                    }
                                    break;
                                //Desc Node mark found
                                case 0x8181:
                                    lMPos = m_fileStream.Position - bytChunk.Length + iCnt;
                                    if (!dictDMarkDupCheckList.ContainsKey(lMPos))
                                    {
                                        dictDMarkDupCheckList.Add(lMPos, lMPos);
                                        m_arrDescMarkLst.Add(lMPos);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Steps back one byte so the next chunk starts at the last byte of this
                        // one; near the end of the file, where two bytes or fewer remain, no step
                        // back is made.
                        if (m_fileSize - m_fileStream.Position > 2)
                            m_fileStream.Position = m_fileStream.Position - 1;
                    }
                    catch (System.Exception ex)
                    {
                        m_objLogFile.Fatal("findObjectsMarker: Exception at file offset : " + m_fileStream.Position.ToString() + "file size : " + m_fileSize.ToString() + "; Exception 1: " + ex.Message);
                        // After a failed chunk the scan goes on only if Position is past the
                        // recorded file size; otherwise it stops and keeps the markers found so
                        // far.
                        if (m_fileSize < m_fileStream.Position)
                            continue;
                        else
                            break;
                    }
                }
                m_objLogFile.Info("findObjectsMarker: File scanned successfully");

            }
            catch (System.Exception e)
            {
                m_objLogFile.Fatal("findObjectsMarker: Exception scanning file; Exception 2: " + e.Message);
            }
            dictDMarkDupCheckList.Clear();
            dictIMarkDupCheckList.Clear();
            // Returns true on every path, including after the outer catch, so an empty result
            // shows up only in the later steps.
            return true;
        }

        /// <summary>
        /// Runs the four layout checks over the same marker lists, so one marker may be accepted by
        /// more than one layout. The 32-bit index pass runs even after a 64-bit failure, while the
        /// 32-bit description pass is skipped once any earlier pass has returned false.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool validateObjectMarker()
        {
            bool bRet = true;
            try
            {                
                // Each pass returns false only when its outer try catches; errors on single
                // markers are swallowed inside the pass.
                if (!validateIndexNode64Bit()) bRet = false;

                if (bRet && !validateDescNode64Bit()) bRet = false;

                if (!validateIndexNode32Bit()) bRet = false;

                if (bRet && !validateDescNode32Bit()) bRet = false;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("validateObjectMarker: Exception validating file objects; Exception : " + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Picks the reader from which layout produced both index and description entries, checking
        /// 32-bit first, so a file that filled all four dictionaries gets the 32-bit reader. When
        /// neither pair is complete, the user chooses in a modal dialog; any choice other than the
        /// two formats gives null and false.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool getFileFormat( ref PSTReaderManager p_PSTReaderGenericObj)
        {
            bool bRet = false;
            p_PSTReaderGenericObj = null;
            // Both dictionaries of a layout must be non-empty; index entries alone are not enough.
            if (m_uniqueIndexDictList32Bit.Count > 0 && m_uniqueDescDictList32Bit.Count > 0)
            {
                p_PSTReaderGenericObj = new PSTReader32Bit();
                m_RecoveryError = "Outlook 97-2000 File format detected";
                bRet = true;
            }
            else if (m_uniqueIndexDictList64Bit.Count > 0 && m_uniqueDescDictList64Bit.Count > 0)
            {
                p_PSTReaderGenericObj = new PSTReader64Bit();
                m_RecoveryError = "Outlook 2003/2007/2010 File format detected";
                bRet = true;
            }
            else
            {
                // Blocks until the dialog closes; FileFormat is read after ShowDialog returns and
                // before Dispose.
                FileFormatSelector FFS = new FileFormatSelector();
                FFS.ShowDialog();

                if (FFS.FileFormat == FileFormat._32BitFormat)
                {
                    p_PSTReaderGenericObj = new PSTReader32Bit();
                    m_RecoveryError = "Outlook 97-2000 File format detected";
                    bRet = true;
                }
                else if (FFS.FileFormat == FileFormat._64BitFormat)
                {
                    p_PSTReaderGenericObj = new PSTReader64Bit();
                    m_RecoveryError = "Outlook 2003/2007/2010 File format detected";
                    bRet = true;
                }
                else
                {
                    p_PSTReaderGenericObj = null;
                    m_RecoveryError = "Invalid PST file format";
                    bRet = false;
                }
                FFS.Dispose();
            }

            return bRet;
        }

        /// <summary>
        /// Treats each index marker as sitting 496 bytes into a 512-byte node and accepts it only
        /// if the header bytes before it match the fixed values tested below. Accepted nodes are
        /// read as 24-byte entries into m_uniqueIndexDictList64Bit.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool validateIndexNode64Bit()
        {
            int iItemCount = 0;
            int iUnknownValue1 = 0;
            int iUnknownValue2 = 0;
            int iLevel = 0;
            int iUnknownValue3 = 0;
            int iNodeCRC = 0;
            
            int nCnt = 0;
            try
            {
                nCnt = m_arrIndexMarkLst.Count - 1;
                // Walks the markers from the highest offset down, so for a repeated Id the entry
                // from the node furthest into the file becomes the dictionary's main entry and
                // later finds become its children.
                for (int iTest = nCnt; iTest >= 0; iTest--)
                {
                    try
                    {
                        // The node spans from marker - 496 to marker + 16, which is exactly the
                        // 512 bytes read below; markers whose node would start before offset 0 or
                        // run past the end are skipped.
                        if ((long)(m_arrIndexMarkLst[iTest]) - 496L < 0 || ((long)m_arrIndexMarkLst[iTest]) + 16L > m_fileStream.Length)
                            continue;
                        iItemCount = 0;
                        iUnknownValue1 = 0;
                        iUnknownValue2 = 0;
                        iLevel = -1;
                        iUnknownValue3 = 0;
                        iNodeCRC = 0;
                        
                        // Header layout relative to the node start: item count at byte 488, two
                        // fixed bytes at 489 and 490, level at 491 (only level 0 is accepted), a
                        // zero Int32 at 492 to 495, and the marker at 496.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] - 8;
                        iItemCount = m_BinaryReader.ReadByte();
                        //Validating Item Count
                        if (iItemCount <= 0 || iItemCount > 20)
                            continue;

                        iUnknownValue1 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 1
                        if (iUnknownValue1 != 0x14)
                            continue;

                        iUnknownValue2 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 2
                        if (iUnknownValue2 != 0x18)
                            continue;

                        iLevel = m_BinaryReader.ReadByte();
                        //Validating Level
                        if (iLevel != 0x00)
                            continue;

                        // Any mismatch moves on to the next marker without logging.
                        iUnknownValue3 = m_BinaryReader.ReadInt32();
                        //Validating Unknown 3
                        if (iUnknownValue3 != 0x00)
                            continue;

                        // The Int32 stored 4 bytes after the marker (bytes 500 to 503 of the node)
                        // is kept as NodeCRC; it is not checked here.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] + 4;
                        iNodeCRC = m_BinaryReader.ReadInt32();

                        BTreeIndexNode IndexNodeObj = new BTreeIndexNode();
                        // A copy of the whole 512-byte node is kept in Data; reading it moves the
                        // stream, so Position is set back to the node start for the entry reader.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] - 496L;
                        IndexNodeObj.FileOffset = m_fileStream.Position;
                        IndexNodeObj.Level = iLevel;
                        IndexNodeObj.ItemCount = iItemCount;
                        IndexNodeObj.NodeCRC = iNodeCRC;
                        IndexNodeObj.Childs = new ArrayList();
                        IndexNodeObj.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] - 496L;
                        readIndexLeafNode64Bit(m_uniqueIndexDictList64Bit, IndexNodeObj, m_BinaryReader, m_fileStream);

                        
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads up to p_INode.ItemCount 24-byte entries (Int64 Id, Int64 Offset, Int16 Size,
        /// Int16, Int32) starting at the current stream position, which the caller sets to the node
        /// start. The first entry seen for an Id goes into the dictionary; later entries with the
        /// same Id but a different Offset or Size go into that entry's ChildNodes, and exact
        /// repeats are dropped.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool readIndexLeafNode64Bit(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            // Counts above 20 are refused because 20 entries of 24 bytes (480 bytes) are all that
            // fit before the header at byte 488.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 20)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;                
            }
            try
            {
                BTreeIndexLeafNode LeafNodeObj = new BTreeIndexLeafNode();
                int iCnt = 0;
                for (; iCnt < 20 && iCnt < p_INode.ItemCount; iCnt++)
                {
                    LeafNodeObj = new BTreeIndexLeafNode();
                    // Each entry records where it starts in the file, so the entries of one node
                    // sit at node start + 0, 24, 48, and so on.
                    LeafNodeObj.FileOffset = p_fileStrm.Position;
                    LeafNodeObj.Id = p_binReader.ReadInt64();
                    LeafNodeObj.Offset = p_binReader.ReadInt64();
                    LeafNodeObj.Size = p_binReader.ReadInt16();
                    LeafNodeObj.Unknown = p_binReader.ReadInt16();
                    LeafNodeObj.AllocTableOffset = p_binReader.ReadInt32();
                    LeafNodeObj.ChildNodes = null;

                    // Only the upper bound is checked here, so zero or negative offsets are still
                    // kept in this layout.
                    if (LeafNodeObj.Offset < m_fileSize)
                    {
                        BTreeIndexLeafNode LeafNodeObjTemp;
                        // For example, Id 7 stored with Offset 4096 and Size 200, then met again
                        // with Offset 8192, becomes a child; met again with Offset 4096 and Size
                        // 200, it is ignored.
                        if (p_DictionaryList.TryGetValue(LeafNodeObj.Id, out LeafNodeObjTemp))
                        {
                            bool bFound = false;
                            if (LeafNodeObjTemp.Offset == LeafNodeObj.Offset && LeafNodeObjTemp.Size == LeafNodeObj.Size)
                                bFound = true;
                            // A duplicate is looked for among the children as well, so each
                            // distinct Offset and Size pair is kept once per Id.
                            if (!bFound && LeafNodeObjTemp.ChildNodes != null)
                            {
                                foreach (BTreeIndexLeafNode childNode in LeafNodeObjTemp.ChildNodes)
                                {
                                    if (childNode.Offset == LeafNodeObj.Offset && childNode.Size == LeafNodeObj.Size)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                if (LeafNodeObjTemp.ChildNodes == null)
                                    LeafNodeObjTemp.ChildNodes = new ArrayList();
                                LeafNodeObjTemp.ChildNodes.Add(LeafNodeObj);                               
                            }
                        }
                        else
                            p_DictionaryList.Add(LeafNodeObj.Id, LeafNodeObj);
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : "+ex.Message);
                return false;
            }

        }
        
        /// <summary>
        /// Same check as the 64-bit index pass, applied to description markers: marker at byte 496
        /// of a 512-byte node with the header at bytes 488 to 495 and a different pair of fixed
        /// bytes. Accepted nodes are read as 32-byte entries into m_uniqueDescDictList64Bit.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool validateDescNode64Bit()
        {
            int iItemCount = 0;
            int iUnknownValue1 = 0;
            int iUnknownValue2 = 0;
            int iLevel = 0;
            int iUnknownValue3 = 0;
            int iNodeCRC = 0;
            
            try
            {
                int nCnt = m_arrDescMarkLst.Count;
                for (int iTest = nCnt - 1; iTest >= 0; iTest--)
                {
                    try
                    {
                        // Same bounds as the index pass: the node must lie between marker - 496
                        // and marker + 16.
                        if ((long)m_arrDescMarkLst[iTest] - 496L < 0 || ((long)m_arrDescMarkLst[iTest]) + 16L > m_fileStream.Length)
                            continue;
                        iItemCount = 0;
                        iUnknownValue1 = 0;
                        iUnknownValue2 = 0;
                        iLevel = -1;
                        iUnknownValue3 = 0;
                        iNodeCRC = 0;
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest]- 8;
                        // Unlike the index check, a count of 0 passes here; such a node then adds
                        // no entries. At most 15 are allowed, since 15 entries of 32 bytes fill
                        // 480 bytes.
                        iItemCount = m_BinaryReader.ReadByte();
                        //Validating Item Count
                        if (iItemCount < 0 || iItemCount > 15)
                            continue;

                        iUnknownValue1 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 1
                        if (iUnknownValue1 != 0x0F)
                            continue;

                        iUnknownValue2 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 2
                        if (iUnknownValue2 != 0x20)
                            continue;

                        iLevel = m_BinaryReader.ReadByte();
                        //Validating Level
                        if (iLevel != 0x00)
                            continue;

                        iUnknownValue3 = m_BinaryReader.ReadInt32();
                        //Validating Unknown 3
                        if (iUnknownValue3 != 0x00)
                            continue;

                        // NodeCRC again comes from bytes 500 to 503 and is stored without being
                        // checked.
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest]+4;
                        iNodeCRC = m_BinaryReader.ReadInt32();


                        BtreeDescNode DescNodeObj = new BtreeDescNode();
                        // Position is moved back to the node start after reading Data so the entry
                        // reader begins at the first entry.
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest] - 496L;
                        DescNodeObj.FileOffset = m_fileStream.Position;
                        DescNodeObj.Level = iLevel;
                        DescNodeObj.ItemCount = iItemCount;
                        DescNodeObj.NodeCRC = iNodeCRC;
                        DescNodeObj.Childs = new ArrayList();
                        DescNodeObj.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest] - 496L;
                        readDescLeafNode64Bit(m_uniqueDescDictList64Bit, DescNodeObj, m_BinaryReader, m_fileStream);

                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Reads up to p_DNode.ItemCount 32-byte entries (three Int64 values, then two Int32
        /// values) and merges them by Id, like the index reader. When a new entry with the same Id
        /// has a larger DescID, the stored entry takes over its values and the new object is filled
        /// with the old values before it is added as a child, so the main entry always holds the
        /// largest DescID seen for that Id.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool readDescLeafNode64Bit(Dictionary<long, BTreeDescLeafNode> p_DictionaryList, BtreeDescNode p_DNode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            BTreeDescLeafNode LeafNodeObj = new BTreeDescLeafNode();
                
            // The cap of 20 is looser than the caller's 15, so with this caller it never trims the
            // count.
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 20)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                int iCnt = 0;
                for (; iCnt < 20 && iCnt < p_DNode.ItemCount; iCnt++)
                {
                    LeafNodeObj = new BTreeDescLeafNode();
                    LeafNodeObj.FileOffset = p_fileStrm.Position;
                    // No range checks are applied to the values in this layout; every entry read
                    // is merged.
                    LeafNodeObj.Id = p_binReader.ReadInt64();
                    LeafNodeObj.DescID = p_binReader.ReadInt64();
                    LeafNodeObj.ListID = p_binReader.ReadInt64();
                    LeafNodeObj.ParentID = p_binReader.ReadInt32();
                    LeafNodeObj.Unknown2 = p_binReader.ReadInt32();
                    LeafNodeObj.ChildNodes = null;
                    BTreeDescLeafNode LeafNodeObjTemp;
                    BTreeDescLeafNode LeafNodeObjTemp2=new BTreeDescLeafNode();
                    if (p_DictionaryList.TryGetValue(LeafNodeObj.Id, out LeafNodeObjTemp))
                    {
                        bool bFound = false;
                        bool bRplc = false;
                        // An exact repeat of the stored entry is ignored; since DescID is then
                        // equal, no swap is planned either.
                        if (LeafNodeObjTemp.DescID == LeafNodeObj.DescID && LeafNodeObjTemp.ListID == LeafNodeObj.ListID && LeafNodeObjTemp.ParentID == LeafNodeObj.ParentID)
                        {
                            bFound = true;
                        }
                        // The new values are kept aside here, but they only replace the stored
                        // ones if the entry turns out not to be a duplicate of a child.
                        if (LeafNodeObjTemp.DescID < LeafNodeObj.DescID)
                        {
                            LeafNodeObjTemp2 = new BTreeDescLeafNode();
                            LeafNodeObjTemp2.DescID = LeafNodeObj.DescID;
                            LeafNodeObjTemp2.ListID = LeafNodeObj.ListID;
                            LeafNodeObjTemp2.ParentID = LeafNodeObj.ParentID;
                            LeafNodeObjTemp2.FileOffset = LeafNodeObj.FileOffset;
                            LeafNodeObjTemp2.Unknown2 = LeafNodeObj.Unknown2;
                            bRplc = true;
                        }
                        // If the new values match an existing child, nothing changes even when a
                        // swap was planned.
                        if (!bFound && LeafNodeObjTemp.ChildNodes != null)
                        {
                            foreach (BTreeDescLeafNode childNode in LeafNodeObjTemp.ChildNodes)
                            {
                                if (childNode.DescID == LeafNodeObj.DescID && childNode.ListID == LeafNodeObj.ListID && childNode.ParentID == LeafNodeObj.ParentID)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                        if (!bFound)
                        {
                            // Swaps values, not objects: the dictionary keeps the same object with
                            // the larger DescID, and the new object, carrying the displaced
                            // values, is added as a child. For example, stored DescID 100 and new
                            // DescID 150 leaves the main entry at 150 and a child at 100. Id is
                            // not swapped, since both share it.
                            if (bRplc && LeafNodeObjTemp2 != null)
                            {
                                LeafNodeObj.DescID = LeafNodeObjTemp.DescID;
                                LeafNodeObj.ListID = LeafNodeObjTemp.ListID;
                                LeafNodeObj.ParentID = LeafNodeObjTemp.ParentID;
                                LeafNodeObj.FileOffset = LeafNodeObjTemp.FileOffset;
                                LeafNodeObj.Unknown2 = LeafNodeObjTemp.Unknown2;
                                LeafNodeObjTemp.DescID = LeafNodeObjTemp2.DescID;
                                LeafNodeObjTemp.ListID = LeafNodeObjTemp2.ListID;
                                LeafNodeObjTemp.ParentID = LeafNodeObjTemp2.ParentID;
                                LeafNodeObjTemp.FileOffset = LeafNodeObjTemp2.FileOffset;
                                LeafNodeObjTemp.Unknown2 = LeafNodeObjTemp2.Unknown2;
                            }
                            if (LeafNodeObjTemp.ChildNodes == null)
                                LeafNodeObjTemp.ChildNodes = new ArrayList();
                            LeafNodeObjTemp.ChildNodes.Add(LeafNodeObj);                               
                        }
                    }
                    else
                        p_DictionaryList.Add(LeafNodeObj.Id, LeafNodeObj);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Reads index markers with the 32-bit layout: the marker sits 500 bytes into a 512-byte
        /// node, with a zero Int32 and then count, two fixed bytes and level before it. Accepted
        /// nodes are read as 12-byte entries into m_uniqueIndexDictList32Bit.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool validateIndexNode32Bit()
        {
            int iItemCount = 0;
            int iUnknownValue1 = 0;
            int iUnknownValue2 = 0;
            int iLevel = 0;
            int iUnknownValue3 = 0;
            
            try
            {
                int nCnt = m_arrIndexMarkLst.Count;
                for (int iTest = nCnt - 1; iTest >= 0; iTest--)
                {
                    try
                    {
                        // The node starts at marker - 500; the 512 bytes read later end at marker
                        // + 12, so this +16 test also skips markers whose node would end within 4
                        // bytes of the file end.
                        if ((long)m_arrIndexMarkLst[iTest] - 500L < 0 || ((long)m_arrIndexMarkLst[iTest]) + 16L > m_fileStream.Length)
                            continue;
                        iItemCount = 0;
                        iUnknownValue1 = 0;
                        iUnknownValue2 = 0;
                        iLevel = -1;
                        iUnknownValue3 = 0;
                        // Relative to the node start: zero Int32 at bytes 492 to 495, count at 496
                        // (1 to 41), fixed bytes at 497 and 498, level at 499, and the marker at
                        // 500.
                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest]-8;
                        iUnknownValue3 = m_BinaryReader.ReadInt32();
                        //Validating Unknown 3
                        if (iUnknownValue3 != 0x00)
                            continue;

                        iItemCount = m_BinaryReader.ReadByte();
                        //Validating Item Count
                        if (iItemCount <= 0 || iItemCount > 41)
                            continue;

                        iUnknownValue1 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 1
                        if (iUnknownValue1 != 0x29)
                            continue;

                        iUnknownValue2 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 2
                        if (iUnknownValue2 != 0x0C)
                            continue;

                        iLevel = m_BinaryReader.ReadByte();
                        //Validating Level
                        if (iLevel != 0x00)
                            continue;


                        // No NodeCRC is read for this layout, so it keeps its default.
                        BTreeIndexNode IndexNodeObj = new BTreeIndexNode();
                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] - 500L;
                        IndexNodeObj.FileOffset = m_fileStream.Position;
                        IndexNodeObj.Level = iLevel;
                        IndexNodeObj.ItemCount = iItemCount;
                        IndexNodeObj.Childs = new ArrayList();
                        IndexNodeObj.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (long)m_arrIndexMarkLst[iTest] - 500L;
                        // Reading Data moves the stream, so Position is reset to the node start
                        // before the entry reader runs.
                        readIndexLeafNode32Bit(m_uniqueIndexDictList32Bit, IndexNodeObj, m_BinaryReader, m_fileStream);
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("validateIndexNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads up to 41 entries of 12 bytes (Int32 Id, Int32 Offset, Int16 Size, Int16) from the
        /// node start; 41 entries use 492 bytes, just short of the header. Merging by Id works as
        /// in the 64-bit reader, but only entries that pass the range checks below are merged.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool readIndexLeafNode32Bit(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 41)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                BTreeIndexLeafNode LeafNodeObj = new BTreeIndexLeafNode();
                int iCnt = 0;
                for (; iCnt < 41 && iCnt < p_INode.ItemCount; iCnt++)
                {
                    LeafNodeObj = new BTreeIndexLeafNode();
                    LeafNodeObj.FileOffset = p_fileStrm.Position;
                    // Read as 32-bit values and widened into the same fields the 64-bit reader
                    // fills, so both layouts share one entry type and dictionary shape.
                    LeafNodeObj.Id = p_binReader.ReadInt32();
                    LeafNodeObj.Offset = p_binReader.ReadInt32();
                    LeafNodeObj.Size = p_binReader.ReadInt16();
                    LeafNodeObj.AllocTableOffset = p_binReader.ReadInt16();
                    LeafNodeObj.ChildNodes = null;
                    // Drops entries with a non-positive Id or Offset, an Offset at or past the
                    // file size, a Size outside 1 to 8180, or a negative value in the last field;
                    // such an entry is neither stored nor counted as a duplicate.
                    if (LeafNodeObj.Offset < m_fileSize
                        && LeafNodeObj.Id > 0
                        && LeafNodeObj.Offset > 0
                        && LeafNodeObj.Size > 0
                        && LeafNodeObj.Size <= 8180
                        && LeafNodeObj.AllocTableOffset >= 0
                        )
                    {
                        BTreeIndexLeafNode LeafNodeObjTemp;
                        if (p_DictionaryList.TryGetValue(LeafNodeObj.Id, out LeafNodeObjTemp))
                        {
                            bool bFound = false;
                            if (LeafNodeObjTemp.Offset == LeafNodeObj.Offset && LeafNodeObjTemp.Size == LeafNodeObj.Size)
                                bFound = true;
                            if (!bFound && LeafNodeObjTemp.ChildNodes != null)
                            {
                                foreach (BTreeIndexLeafNode childNode in LeafNodeObjTemp.ChildNodes)
                                {
                                    if (childNode.Offset == LeafNodeObj.Offset && childNode.Size == LeafNodeObj.Size)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                if (LeafNodeObjTemp.ChildNodes == null)
                                    LeafNodeObjTemp.ChildNodes = new ArrayList();
                                LeafNodeObjTemp.ChildNodes.Add(LeafNodeObj);                                
                            }
                        }
                        else
                            p_DictionaryList.Add(LeafNodeObj.Id, LeafNodeObj);
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("readIndexLeafNode : Exception reading index leaf nodes childs; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads description markers with the 32-bit layout: marker at byte 500 of a 512-byte node,
        /// header bytes directly before it and a checksum word after it. Accepted nodes are read as
        /// 16-byte entries into m_uniqueDescDictList32Bit.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool validateDescNode32Bit()
        {
            int iItemCount = 0;
            int iUnknownValue1 = 0;
            int iUnknownValue2 = 0;
            int iLevel = 0;

            int iNodeCRC = 0;
            
            try
            {
                int nCnt = m_arrDescMarkLst.Count;
                for (int iTest = nCnt - 1; iTest >= 0; iTest--)
                {
                    try
                    {
                        // The node runs from marker - 500 to marker + 12, matching the 512-byte
                        // read; markers outside the file on either side are skipped.
                        if ((long)m_arrDescMarkLst[iTest] - 500L < 0 || (long)m_arrDescMarkLst[iTest] + 12L > m_fileStream.Length)
                            continue;
                        iItemCount = 0;
                        iUnknownValue1 = 0;
                        iUnknownValue2 = 0;
                        iLevel = -1;

                        iNodeCRC = 0;
                        // The header sits right before the marker: count at node byte 496 (0 to
                        // 31), fixed bytes at 497 and 498, level at 499; a count of 0 is accepted
                        // and adds no entries.
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest]-4;
                        iItemCount = m_BinaryReader.ReadByte();
                        //Validating Item Count
                        if (iItemCount < 0 || iItemCount > 31)
                            continue;
                        iUnknownValue1 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 1
                        if (iUnknownValue1 != 0x1F)
                            continue;
                        iUnknownValue2 = m_BinaryReader.ReadByte();
                        //Validating Unkown field 2
                        if (iUnknownValue2 != 0x10)
                            continue;
                        iLevel = m_BinaryReader.ReadByte();
                        //Validating Level
                        if (iLevel != 0x00)
                            continue;
                        // NodeCRC is read from node bytes 508 to 511 and stored unchecked.
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest]+8;
                        iNodeCRC = m_BinaryReader.ReadInt32();

                        BtreeDescNode DescNodeObj = new BtreeDescNode();
                        // Position returns to the node start after reading Data so the entry
                        // reader begins at the first entry.
                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest] - 500L;
                        DescNodeObj.FileOffset = m_fileStream.Position;
                        DescNodeObj.Level = iLevel;
                        DescNodeObj.ItemCount = iItemCount;
                        DescNodeObj.NodeCRC = iNodeCRC;
                        DescNodeObj.Childs = new ArrayList();
                        DescNodeObj.Data = m_BinaryReader.ReadBytes(512);

                        m_fileStream.Position = (long)m_arrDescMarkLst[iTest] - 500L;
                        readDescLeafNode32bit(m_uniqueDescDictList32Bit, DescNodeObj, m_BinaryReader, m_fileStream);

                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("validateDescNode : Exception validating  index ode object; Exception : " + ex.Message);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Reads up to 31 entries of four Int32 values (16 bytes each, 496 bytes in all) from the
        /// node start and merges them by Id with the same larger-DescID swap as the 64-bit
        /// description reader. Only entries with a positive Id and DescID and non-negative ListID
        /// and ParentID are merged.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool readDescLeafNode32bit(Dictionary<long, BTreeDescLeafNode> p_DictionaryList, BtreeDescNode p_DNode, BinaryReader p_binReader, FileStream p_fileStrm)
        {
            BTreeDescLeafNode LeafNodeObj = new BTreeDescLeafNode();
            
            if (p_DictionaryList == null || p_binReader == null || p_fileStrm == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 31)
            {
                m_objLogFile.Fatal("readDescLeafNode : Some objects are uninitialized");
                return false;
            }
            try
            {
                int iCnt = 0;
                // The loop cap matches the caller's limit of 31, so the header at byte 496 is
                // never read as an entry.
                for (; iCnt < 31 && iCnt < p_DNode.ItemCount; iCnt++)
                {
                    LeafNodeObj = new BTreeDescLeafNode();
                    LeafNodeObj.FileOffset = p_fileStrm.Position;
                    LeafNodeObj.Id = p_binReader.ReadInt32();
                    LeafNodeObj.DescID = p_binReader.ReadInt32();
                    LeafNodeObj.ListID = p_binReader.ReadInt32();
                    LeafNodeObj.ParentID = p_binReader.ReadInt32();
                    // This layout has no fifth field, so it is set to 0 to keep the swap below
                    // consistent.
                    LeafNodeObj.Unknown2 =0;
                    LeafNodeObj.ChildNodes = null;
                    // Entries failing these checks are dropped before the duplicate logic, so they
                    // cannot displace a stored entry.
                    if (LeafNodeObj.Id > 0 && LeafNodeObj.DescID > 0 && LeafNodeObj.ListID >=0 && LeafNodeObj.ParentID >= 0)
                    {
                        BTreeDescLeafNode LeafNodeObjTemp;
                        BTreeDescLeafNode LeafNodeObjTemp2 = new BTreeDescLeafNode();
                        if (p_DictionaryList.TryGetValue(LeafNodeObj.Id, out LeafNodeObjTemp))
                        {
                            bool bFound = false;
                            bool bRplc = false;
                            if (LeafNodeObjTemp.DescID == LeafNodeObj.DescID && LeafNodeObjTemp.ListID == LeafNodeObj.ListID && LeafNodeObjTemp.ParentID == LeafNodeObj.ParentID)
                            {
                                bFound = true;
                            }
                            // As in the 64-bit reader, a larger DescID is staged here and applied
                            // only when the entry matches neither the stored values nor any child.
                            if (LeafNodeObjTemp.DescID < LeafNodeObj.DescID)
                            {
                                LeafNodeObjTemp2 = new BTreeDescLeafNode();
                                LeafNodeObjTemp2.DescID = LeafNodeObj.DescID;
                                LeafNodeObjTemp2.ListID = LeafNodeObj.ListID;
                                LeafNodeObjTemp2.ParentID = LeafNodeObj.ParentID;
                                LeafNodeObjTemp2.FileOffset = LeafNodeObj.FileOffset;
                                LeafNodeObjTemp2.Unknown2 = LeafNodeObj.Unknown2;
                                bRplc = true;
                            }
                            if (!bFound && LeafNodeObjTemp.ChildNodes != null)
                            {
                                foreach (BTreeDescLeafNode childNode in LeafNodeObjTemp.ChildNodes)
                                {
                                    if (childNode.DescID == LeafNodeObj.DescID && childNode.ListID == LeafNodeObj.ListID && childNode.ParentID == LeafNodeObj.ParentID)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                // After the swap the dictionary object holds the larger DescID and
                                // the new object, now holding the older values, becomes a child.
                                if (bRplc && LeafNodeObjTemp2 != null)
                                {
                                    LeafNodeObj.DescID=LeafNodeObjTemp.DescID;
                                    LeafNodeObj.ListID=LeafNodeObjTemp.ListID;
                                    LeafNodeObj.ParentID=LeafNodeObjTemp.ParentID;
                                    LeafNodeObj.FileOffset=LeafNodeObjTemp.FileOffset;
                                    LeafNodeObj.Unknown2=LeafNodeObjTemp.Unknown2;
                                    LeafNodeObjTemp.DescID=LeafNodeObjTemp2.DescID;
                                    LeafNodeObjTemp.ListID=LeafNodeObjTemp2.ListID;
                                    LeafNodeObjTemp.ParentID=LeafNodeObjTemp2.ParentID;
                                    LeafNodeObjTemp.FileOffset=LeafNodeObjTemp2.FileOffset;
                                    LeafNodeObjTemp.Unknown2=LeafNodeObjTemp2.Unknown2;
                                }
                                if (LeafNodeObjTemp.ChildNodes == null)
                                    LeafNodeObjTemp.ChildNodes = new ArrayList();
                                LeafNodeObjTemp.ChildNodes.Add(LeafNodeObj);                                
                            }
                        }
                        else
                            p_DictionaryList.Add(LeafNodeObj.Id, LeafNodeObj);
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal("readDescLeafNode : Exception reading desc leaf nodes childs; Exception : " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Reads and writes the shared static flag, so a stop requested through one instance is
        /// seen by all of them.
        /// </summary>
        public bool Stop
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return m_StopFlag; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { m_StopFlag = value; }
        }
        /// <summary>
        /// Backed by the static length set by openFile and reset by CloseFile; setting it changes
        /// the bound the scan loop and the leaf readers compare against.
        /// </summary>
        public long fileSize
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return m_fileSize; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { m_fileSize = value; }
        }

        /// <summary>
        /// Static fields are not part of an instance's serialized state, so before writing, the
        /// current static dictionaries are referenced from instance fields that are serialized.
        /// </summary>
        [OnSerializing]
        private void onSerializing(StreamingContext p_Context)
        {
            m_savedIndexDictList = m_uniqueIndexDictList;
            m_savedDescDictList = m_uniqueDescDictList;
            m_savedIDToNameDictList = m_IDToNameDictList;
        }

        /// <summary>
        /// Writes the saved dictionaries back into the statics, replacing whatever this process
        /// held, so items read after loading use the saved index, description and name tables.
        /// </summary>
        [OnDeserialized]
        private void onDeserialized(StreamingContext p_Context)
        {
            m_uniqueIndexDictList = m_savedIndexDictList;
            m_uniqueDescDictList = m_savedDescDictList;
            m_IDToNameDictList = m_savedIDToNameDictList;
        }

        /// <summary>
        /// Instance access to the shared status text; setting it through any instance changes what
        /// every instance and CheckFileFormat report.
        /// </summary>
        public string RecoveryError
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return m_RecoveryError; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { m_RecoveryError = value; }
        }
    }
}
