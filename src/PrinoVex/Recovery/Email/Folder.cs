/*
 * Models one recovered folder and the path from its table row to its recovered items. The
 * constructor takes the id, name, type and path from the row and the parent id from
 * PSTReaderManager.m_uniqueDescDictList. Once every Folder exists, GetSubFoldersList collects
 * child ids, GetObjectLinks turns them into Folder objects and GetEmailList collects and sorts
 * message ids; the index-based GetFolder and GetItem read those lists. GetItem has the reader
 * recover a message row with attachment and recipient tables, picks an item type by message class
 * and fills it through the column helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// A recovered folder: built from its row of the folders table, it knows its subfolders and
    /// the messages whose parent it is, and recovers those messages through the reader.
    /// </summary>
    [Serializable]
    public class Folder
    {
        /// <summary>
        /// Used only by GetItem, to recover a message's row and tables.
        /// </summary>
        private PSTReaderManager m_Reader;
        /// <summary>
        /// Ids from GetSubFoldersList, resolved into m_SubFolders by GetObjectLinks; both lists
        /// stay empty until those calls run.
        /// </summary>
        private ArrayList m_SubFolderIDs = new ArrayList();
        private ArrayList m_SubFolders = new ArrayList();
        /// <summary>
        /// Boxed long node ids of this folder's messages, in ascending order after GetEmailList.
        /// </summary>
        private ArrayList m_EmailIDs = new ArrayList();

        public long FolderID;
        public long ParentID;
        public string Name;
        public string AbsolutePath;
        public string DefaultFolderType;

        public Folder(DataRow p_FolderRow, PSTReaderManager p_Reader)
        {
            BTreeDescLeafNode descNode;
            m_Reader = p_Reader;
            // The id must parse as a long; a row without a numeric Folder ID throws here.
            FolderID = long.Parse(p_FolderRow["Folder ID"].ToString());
            Name = cellText(p_FolderRow, "3001");
            DefaultFolderType = cellText(p_FolderRow, "3613");
            AbsolutePath = cellText(p_FolderRow, "Folder Path");
            // A folder absent from the dictionary keeps ParentID 0.
            if (PSTReaderManager.m_uniqueDescDictList.TryGetValue(FolderID, out descNode))
                ParentID = descNode.ParentID;
        }

        public int TotalRecoverableEmails
        {
            // Zero until GetEmailList has run.
            get { return m_EmailIDs.Count; }
        }

        public int TotalRecoverableSubfolders
        {
            // Counts linked Folder objects, so zero before GetObjectLinks and possibly fewer than
            // the ids found.
            get { return m_SubFolders.Count; }
        }

        /// <summary>
        /// Finds the folders of the table whose parent is this folder.
        /// </summary>
        public void GetSubFoldersList(ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode descNode;
            // Rebuilt on each call, so calling again doesn't duplicate ids.
            m_SubFolderIDs = new ArrayList();
            foreach (DataRow row in p_dTblFolders.Rows)
            {
                long id = long.Parse(row["Folder ID"].ToString());
                // A row naming its own id as parent is not taken as its own child, a repeated row
                // adds its id once, and folders missing from the dictionary are never children.
                if (id != FolderID && PSTReaderManager.m_uniqueDescDictList.TryGetValue(id, out descNode)
                    && descNode.ParentID == FolderID && !m_SubFolderIDs.Contains(id))
                    m_SubFolderIDs.Add(id);
            }
        }

        /// <summary>
        /// Finds the messages whose parent is this folder, in the order of their node ids.
        /// </summary>
        public void GetEmailList(ref Dictionary<long, BTreeDescLeafNode> p_DescDictList, ArrayList p_AllMessageList)
        {
            BTreeDescLeafNode descNode;
            m_EmailIDs = new ArrayList();
            // Elements must be boxed longs; unboxing a boxed int to long throws
            // InvalidCastException.
            foreach (long id in p_AllMessageList)
            {
                // Membership comes from the dictionary passed in, while GetItem later resolves
                // these ids through PSTReaderManager.m_uniqueDescDictList.
                if (p_DescDictList.TryGetValue(id, out descNode) && descNode.ParentID == FolderID)
                    m_EmailIDs.Add(id);
            }
            // Sorting fixes the index order GetItem uses: ids 8452 and 8324 end up as 8324 at
            // index 0 and 8452 at index 1.
            m_EmailIDs.Sort();
        }

        /// <summary>
        /// Links the Folder objects of the subfolders found by GetSubFoldersList.
        /// </summary>
        public void GetObjectLinks(ref Folder[] p_AllFolders)
        {
            m_SubFolders = new ArrayList();
            // Children follow the row order of GetSubFoldersList; null slots are skipped and an id
            // with no Folder in the array is dropped. Each id costs a linear scan of the array.
            foreach (long id in m_SubFolderIDs)
            {
                foreach (Folder folderObj in p_AllFolders)
                {
                    if (folderObj != null && folderObj.FolderID == id)
                    {
                        m_SubFolders.Add(folderObj);
                        break;
                    }
                }
            }
        }

        public bool GetFolder(int p_iIndex, out Folder p_FolderObj)
        {
            // The out value is null whenever false is returned.
            p_FolderObj = null;
            if (p_iIndex < 0 || p_iIndex >= m_SubFolders.Count)
                return false;
            p_FolderObj = (Folder)m_SubFolders[p_iIndex];
            return true;
        }

        /// <summary>
        /// Recovers the item at p_iIndex and hands it back as the item class of its message class,
        /// with its sde_pst_object_type_t value in p_iItemType.
        /// </summary>
        public bool GetItem(int p_iIndex, out object p_ItemObj, ref int p_iItemType)
        {
            BTreeDescLeafNode descNode;
            DataTable attachments, recipients;
            int mailItemType = 0;
            p_ItemObj = null;
            // False for an index out of range or an id no longer in the dictionary.
            if (p_iIndex < 0 || p_iIndex >= m_EmailIDs.Count
                || !PSTReaderManager.m_uniqueDescDictList.TryGetValue((long)m_EmailIDs[p_iIndex], out descNode))
                return false;

            // A detached row of an empty table goes in by ref, so recoverItem can hand back
            // another row; the helpers treat any column it lacks as empty.
            DataRow row = new DataTable().NewRow();
            if (!m_Reader.recoverItem(descNode, ref row, out attachments, out recipients, ref mailItemType))
                return false;

            string messageClass = cellText(row, "MessageClass");
            OutlookItem item;
            // Prefixes are compared ordinally ignoring case, so IPM.Contact.Custom counts as a
            // contact; any class matching no prefix, an empty one included, becomes an email.
            if (messageClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase))
            {
                item = newContactItem(row);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT;
            }
            else if (messageClass.StartsWith("IPM.DistList", StringComparison.OrdinalIgnoreCase))
            {
                item = newDistListItem(row);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST;
            }
            else if (messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase))
            {
                item = newAppointmentItem(row);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT;
            }
            else if (messageClass.StartsWith("IPM.StickyNote", StringComparison.OrdinalIgnoreCase))
            {
                // A note gets only the shared fields set below.
                item = new NoteItem();
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE;
            }
            else if (messageClass.StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase))
            {
                item = newTaskItem(row);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK;
            }
            else if (messageClass.StartsWith("IPM.Activity", StringComparison.OrdinalIgnoreCase))
            {
                item = newJournalItem(row);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL;
            }
            else
            {
                item = newEmailItem(row, attachments, recipients);
                p_iItemType = (int)sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL;
            }

            // Shared fields go onto the OutlookItem base after the type-specific builder; the
            // attachment and recipient tables are used only for emails.
            item.MessageClass = messageClass;
            item.Subject = subjectText(row);
            item.SenderName = cellText(row, "SenderName");
            item.SenderEmailAddress = cellText(row, "SenderEmailAddress");
            item.ReceivedTime = cellTime(row, "MessageDeliveryTime");
            item.CreationTime = cellTime(row, "CreationTime");
            item.Size = cellInt(row, "MessageSize");
            item.Categories = cellText(row, "Keywords");
            item.Body = cellText(row, "Body");
            p_ItemObj = item;
            return true;
        }

        #region Item builders
        private static EmailItem newEmailItem(DataRow p_Row, DataTable p_Attachments, DataTable p_Recipients)
        {
            EmailItem mail = new EmailItem();
            mail.To = cellText(p_Row, "DisplayTo");
            mail.CC = cellText(p_Row, "DisplayCc");
            mail.SentOn = cellTime(p_Row, "ClientSubmitTime");
            byte[] html = cellBytes(p_Row, "Html");
            // The HTML bytes are decoded as UTF-8.
            if (html != null)
                mail.HTMLBody = Encoding.UTF8.GetString(html);
            byte[] rtf = cellBytes(p_Row, "RtfCompressed");
            if (rtf != null)
                mail.RTFBody = RtfDecompressor.Decompress(rtf);

            if (p_Recipients != null)
            {
                foreach (DataRow recipRow in p_Recipients.Rows)
                {
                    Recipient recip = new Recipient();
                    recip.Name = cellText(recipRow, "3001");
                    recip.EmailAddress = cellText(recipRow, "39fe");
                    // The "3003" column is read only when "39fe" is empty or missing; the type
                    // falls back to 0 when "c15" doesn't parse.
                    if (recip.EmailAddress.Length == 0)
                        recip.EmailAddress = cellText(recipRow, "3003");
                    recip.Type = cellInt(recipRow, "c15");
                    mail.Recipients.Add(recip);
                }
            }

            // With no attachment rows Attachments keeps whatever EmailItem set it to; a new list
            // replaces it only when rows exist.
            if (p_Attachments != null && p_Attachments.Rows.Count > 0)
            {
                mail.Attachments = new ArrayList();
                foreach (DataRow attachRow in p_Attachments.Rows)
                {
                    Attachment attach = new Attachment();
                    // The long file name, else the short one, as Unicode or 8-bit string.
                    attach.FileName = "";
                    // The first non-empty column wins: with "3707,001f" empty and "3707,001e"
                    // holding report.pdf, the name is report.pdf and the later columns are not
                    // read.
                    foreach (string column in new string[] { "3707,001f", "3707,001e", "3704,001f", "3704,001e" })
                    {
                        if (attach.FileName.Length == 0)
                            attach.FileName = cellText(attachRow, column);
                    }
                    attach.Data = cellBytes(attachRow, "3701,0102");
                    mail.Attachments.Add(attach);
                }
            }
            return mail;
        }

        internal static ContactItem newContactItem(DataRow p_Row)
        {
            ContactItem contact = new ContactItem();
            contact.FullName = cellText(p_Row, "DisplayName");
            contact.FirstName = cellText(p_Row, "GivenName");
            contact.LastName = cellText(p_Row, "Surname");
            contact.CompanyName = cellText(p_Row, "CompanyName");
            contact.FileAs = cellText(p_Row, "FileUnder");
            contact.Email1Address = cellText(p_Row, "Email1EmailAddress");
            contact.BusinessTelephoneNumber = cellText(p_Row, "BusinessTelephoneNumber");
            contact.BusinessFaxNumber = cellText(p_Row, "BusinessFaxNumber");
            contact.HomeTelephoneNumber = cellText(p_Row, "HomeTelephoneNumber");
            contact.MobileTelephoneNumber = cellText(p_Row, "MobileTelephoneNumber");
            return contact;
        }

        private static DistListItem newDistListItem(DataRow p_Row)
        {
            DistListItem distList = new DistListItem();
            distList.DLName = cellText(p_Row, "DistributionListName");
            distList.FileAs = cellText(p_Row, "FileUnder");
            distList.Companies = cellText(p_Row, "CompanyName");
            // Each value is a one-off entry id: flags (4), provider uid (16), version (2), flags
            // (2), then display name, address type and address, each NUL-terminated, in UTF-16
            // when bit 0x8000 of the second flags is set.
            foreach (string hexValue in cellText(p_Row, "DistributionListOneOffMembers").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Two hex digits make one byte, so "0A1B" becomes 0x0A, 0x1B; an odd last digit is
                // dropped, and a non-hex pair throws out of GetItem.
                byte[] entryID = new byte[hexValue.Length / 2];
                for (int i = 0; i < entryID.Length; i++)
                    entryID[i] = byte.Parse(hexValue.Substring(i * 2, 2), NumberStyles.HexNumber);
                // Entries too short for the 24-byte header are skipped.
                if (entryID.Length < 24)
                    continue;
                // Bytes 22 and 23 give the second flags in machine byte order; 00 80 on a
                // little-endian machine reads as 0x8000, so the strings are UTF-16.
                bool unicode = (BitConverter.ToUInt16(entryID, 22) & 0x8000) != 0;
                Encoding encoding = unicode ? Encoding.Unicode : Encoding.GetEncoding(1252);
                // Splitting on NUL yields name, address type and address in slots 0 to 2; the
                // trailing NUL leaves an empty last slot.
                string[] parts = encoding.GetString(entryID, 24, entryID.Length - 24).Split('\0');
                Recipient member = new Recipient();
                member.Name = parts[0];
                // An entry with fewer than three strings gets an empty address.
                member.EmailAddress = (parts.Length > 2) ? parts[2] : "";
                distList.Members.Add(member);
            }
            return distList;
        }

        private static AppointmentItem newAppointmentItem(DataRow p_Row)
        {
            AppointmentItem appointment = new AppointmentItem();
            appointment.Location = cellText(p_Row, "Location");
            appointment.Start = cellTime(p_Row, "AppointmentStartWhole");
            appointment.End = cellTime(p_Row, "AppointmentEndWhole");
            appointment.Duration = cellInt(p_Row, "AppointmentDuration");
            // Only the text "1" counts as recurring.
            appointment.IsRecurring = cellText(p_Row, "Recurring") == "1";
            appointment.RecurrencePattern = cellText(p_Row, "RecurrencePattern");
            return appointment;
        }

        private static TaskItem newTaskItem(DataRow p_Row)
        {
            TaskItem task = new TaskItem();
            double percent;
            task.Status = cellInt(p_Row, "TaskStatus");
            if (double.TryParse(cellText(p_Row, "PercentComplete"), out percent))
                task.PercentComplete = (int)Math.Round(percent * 100);
            task.StartDate = cellTime(p_Row, "TaskStartDate");
            task.DueDate = cellTime(p_Row, "TaskDueDate");
            task.Complete = cellText(p_Row, "TaskComplete") == "1";
            return task;
        }

        private static JournalItem newJournalItem(DataRow p_Row)
        {
            JournalItem journal = new JournalItem();
            journal.Type = cellText(p_Row, "LogType");
            journal.Start = cellTime(p_Row, "LogStart");
            journal.End = cellTime(p_Row, "LogEnd");
            journal.Duration = cellInt(p_Row, "LogDuration");
            return journal;
        }

        /// <summary>
        /// The subject without the marker that a stored subject with a prefix starts with
        /// (0x01 and the length of the prefix).
        /// </summary>
        private static string subjectText(DataRow p_Row)
        {
            string subject = cellText(p_Row, "Subject");
            // Example: a stored subject of 0x01, 0x04, then "RE: Lunch" comes back as "RE: Lunch";
            // a one-character subject is returned unchanged.
            if (subject.Length >= 2 && subject[0] == '\u0001')
                subject = subject.Substring(2);
            return subject;
        }

        private static string cellText(DataRow p_Row, string p_strColumn)
        {
            // A missing column or a DBNull value reads as an empty string; trailing NUL characters
            // are trimmed.
            if (!p_Row.Table.Columns.Contains(p_strColumn) || p_Row.IsNull(p_strColumn))
                return "";
            return p_Row[p_strColumn].ToString().TrimEnd('\0');
        }

        private static byte[] cellBytes(DataRow p_Row, string p_strColumn)
        {
            if (!p_Row.Table.Columns.Contains(p_strColumn) || p_Row.IsNull(p_strColumn))
                return null;
            // The as cast gives null for a value that is not a byte array.
            return p_Row[p_strColumn] as byte[];
        }

        private static int cellInt(DataRow p_Row, string p_strColumn)
        {
            int value;
            // A failed parse leaves 0, so missing or non-numeric cells read as 0.
            int.TryParse(cellText(p_Row, p_strColumn), out value);
            return value;
        }

        private static DateTime cellTime(DataRow p_Row, string p_strColumn)
        {
            DateTime value;
            // A failed parse leaves DateTime.MinValue; the text comes from ToString on the cell
            // and is read back in the same current culture.
            DateTime.TryParse(cellText(p_Row, p_strColumn), out value);
            return value;
        }
        #endregion Item builders
    }
}
