using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PrinoVex.Recovery.Email;
using Xunit;

namespace EmailRecovery.Tests
{
    /// <summary>
    /// The reader as FrmMain's scan uses it: CheckFileFormat, Open, GetIPMRoot, then the folders
    /// and their items.
    /// </summary>
    public class ReaderTests
    {
        /// <summary>
        /// Opens a sample the way the scan does and returns its IPM root. Each step is asserted, so
        /// a failure names the step instead of surfacing later as a null.
        /// </summary>
        private static Folder openRoot(string p_strSample, Type p_ReaderType)
        {
            PSTReaderManager reader;
            Assert.True(PSTReaderManager.CheckFileFormat(TestSupport.Sample(p_strSample), out reader));
            Assert.IsType(p_ReaderType, reader);
            List<int> progress = new List<int>();
            // Records every progress value. If Open never raises ItemFound, the
            // progress[progress.Count - 1] below throws instead of failing an assert.
            reader.ItemFound += (p, b) => progress.Add(p);
            // RecoveryError is only the assert message, shown when Open returns false.
            Assert.True(reader.Open(TestSupport.Sample(p_strSample), false, true), reader.RecoveryError);
            Assert.Equal(100, progress[progress.Count - 1]);
            Folder root;
            Assert.True(reader.GetIPMRoot(out root));
            return root;
        }

        /// <summary>
        /// Walks subfolders by index until GetFolder returns false; the first name match wins.
        /// Throwing with both names makes a missing folder obvious in the failure.
        /// </summary>
        private static Folder child(Folder p_Parent, string p_strName)
        {
            Folder sub;
            for (int i = 0; p_Parent.GetFolder(i, out sub); i++)
                if (sub.Name == p_strName)
                    return sub;
            throw new Exception(p_strName + " not found under " + p_Parent.Name);
        }

        /// <summary>
        /// Checks the type code GetItem reports before the cast, so a wrong item kind fails as a
        /// type mismatch rather than an InvalidCastException.
        /// </summary>
        private static T item<T>(Folder p_Folder, int p_iIndex, sde_pst_object_type_t p_Type)
        {
            object itemObj;
            int itemType = 0;
            Assert.True(p_Folder.GetItem(p_iIndex, out itemObj, ref itemType));
            Assert.Equal((int)p_Type, itemType);
            return (T)itemObj;
        }

        /// <summary>
        /// The ANSI sample must get the 32-bit reader and both Unicode samples the 64-bit one. Only
        /// the mail size differs between formats; every other value is shared.
        /// </summary>
        [Theory]
        [InlineData("sample-unicode.pst", typeof(PSTReader64Bit), 1838)]
        [InlineData("sample-ansi.pst", typeof(PSTReader32Bit), 1580)]
        [InlineData("sample-unicode-plain.pst", typeof(PSTReader64Bit), 1838)]
        public void Opens_the_sample_and_reads_its_folders_and_items(string p_strSample, Type p_ReaderType, int p_iMailSize)
        {
            Folder root = openRoot(p_strSample, p_ReaderType);
            Folder top = child(root, "Top of Personal Folders");
            Assert.Equal(3, root.TotalRecoverableSubfolders);
            Assert.Equal(8, top.TotalRecoverableSubfolders);
            Folder inbox = child(top, "Inbox");
            Assert.Equal("IPMRoot\\Top of Personal Folders\\Inbox", inbox.AbsolutePath);
            Assert.Equal("IPF.Note", inbox.DefaultFolderType);
            Assert.Equal(3, inbox.TotalRecoverableEmails);
            Assert.Equal(1, child(inbox, "Projects").TotalRecoverableEmails);

            EmailItem mail = item<EmailItem>(inbox, 0, sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL);
            Assert.Equal("Quarterly report", mail.Subject);
            Assert.Equal("Alice Archer", mail.SenderName);
            Assert.Equal("alice@example.org", mail.SenderEmailAddress);
            Assert.Equal("Bob Baker", mail.To);
            Assert.Equal("Carol Clark", mail.CC);
            // Expectations are UTC times. Comparing after ToUniversalTime keeps them valid
            // whatever the machine's time zone.
            Assert.Equal(new DateTime(2026, 3, 2, 9, 15, 0), mail.SentOn.ToUniversalTime());
            Assert.Equal(p_iMailSize, mail.Size);
            Assert.Equal("Please find the quarterly figures attached.\r\nRevenue rose 12 percent.\r\n", mail.Body);
            Assert.StartsWith("{\\rtf1\\ansi", mail.RTFBody);
            Assert.Contains("Revenue rose 12 percent.", mail.HTMLBody);
            Assert.Equal("carol@example.org", ((Recipient)mail.Recipients[1]).EmailAddress);
            Assert.Equal(2, ((Recipient)mail.Recipients[1]).Type);
            Attachment attachment = (Attachment)mail.Attachments[0];
            Assert.Equal("figures.csv", attachment.FileName);
            Assert.Equal("quarter,revenue\r\nQ1,100\r\nQ2,112\r\n", System.Text.Encoding.ASCII.GetString(attachment.Data));
            Assert.Equal(20007, item<EmailItem>(inbox, 2, sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_EMAIL).Body.Length);

            Folder contacts = child(top, "Contacts");
            Assert.Equal("IPF.Contact", contacts.DefaultFolderType);
            // Contacts, appointments and tasks report SDE_PST_SUBOBJECT_* codes. Mail, lists,
            // notes and journal entries report SDE_PST_OBJECT_* codes.
            ContactItem contact = item<ContactItem>(contacts, 0, sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_CONTACT);
            // Joining with "|" checks several fields in one assert; an empty field shows up as two
            // adjacent bars.
            Assert.Equal("Frank Foster|Foster Logistics|Foster, Frank|Suppliers|+1 555 0104|frank@example.org",
                string.Join("|", contact.FullName, contact.CompanyName, contact.FileAs, contact.Categories, contact.MobileTelephoneNumber, contact.Email1Address));
            // One folder can hold items of different kinds: index 2 of Contacts is a distribution
            // list.
            DistListItem list = item<DistListItem>(contacts, 2, sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_DISTLIST);
            Assert.Equal("Project team", list.DLName);
            Assert.Equal("grace@example.org", ((Recipient)list.Members[1]).EmailAddress);

            AppointmentItem appointment = item<AppointmentItem>(child(top, "Calendar"), 0, sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT);
            Assert.Equal("Budget review|Room 101|60|Finance", string.Join("|", appointment.Subject, appointment.Location, appointment.Duration, appointment.Categories));
            Assert.Equal(new DateTime(2026, 4, 1, 14, 0, 0), appointment.Start.ToUniversalTime());
            Assert.True(item<AppointmentItem>(child(top, "Calendar"), 1, sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_APPOINTMENT).IsRecurring);

            TaskItem task = item<TaskItem>(child(top, "Tasks"), 0, sde_pst_object_type_t.SDE_PST_SUBOBJECT_TYPE_TASK);
            // Complete is a bool, so it joins as "False".
            Assert.Equal("Prepare slides|1|50|False", string.Join("|", task.Subject, task.Status, task.PercentComplete, task.Complete));
            Assert.Equal(new DateTime(2026, 4, 3), task.DueDate.ToUniversalTime());

            NoteItem note = item<NoteItem>(child(top, "Notes"), 0, sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_NOTE);
            Assert.Equal("Door code 4711\r\nfor the side entrance", note.Body);

            JournalItem journal = item<JournalItem>(child(top, "Journal"), 0, sde_pst_object_type_t.SDE_PST_OBJECT_TYPE_JOURNAL);
            Assert.Equal("Call with Frank|Phone call|20", string.Join("|", journal.Subject, journal.Type, journal.Duration));
        }

        /// <summary>
        /// Runs the private scans directly by reflection and checks the tables they fill.
        /// </summary>
        [Theory]
        [InlineData("sample-unicode.pst", typeof(PSTReader64Bit))]
        [InlineData("sample-ansi.pst", typeof(PSTReader32Bit))]
        public void The_mail_and_contact_scans_keep_every_item_in_named_columns(string p_strSample, Type p_ReaderType)
        {
            PSTReaderManager reader;
            Assert.True(PSTReaderManager.CheckFileFormat(TestSupport.Sample(p_strSample), out reader));
            Assert.True(reader.Open(TestSupport.Sample(p_strSample), false, true));
            // Static is needed for the tables, which are read with a null target; Instance is
            // needed for the scan methods.
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            foreach (string scan in new[] { "recoverMails", "recoverContacts" })
            {
                Assert.True((bool)p_ReaderType.GetMethod(scan, flags).Invoke(reader, null));
                // The tables are static, so every reader and every test shares them.
                DataTable table = (DataTable)typeof(PSTReaderManager).GetField(scan == "recoverMails" ? "m_dTblEmail" : "m_dTblMailObj", flags).GetValue(null);
                Assert.Equal("MessageClass", table.Columns[0].ColumnName);
                // r["Subject"] throws if the table has no Subject column.
                List<string> subjects = table.Rows.Cast<DataRow>().Select(r => r["Subject"].ToString()).ToList();
                Assert.Contains("Lunch on Friday?", subjects);
                Assert.Contains("Frank Foster", subjects);
            }
        }

        [Fact]
        public void A_file_in_neither_format_fails_once_the_format_dialog_is_cancelled()
        {
            PSTReaderManager reader = null;
            bool valid = true;
            // CheckFileFormat opens a modal "Select File Format" dialog for an unknown file, so it
            // must run on the UI thread, where Cancel answers it.
            List<string> dialogs = TestSupport.RunUI(() =>
                valid = PSTReaderManager.CheckFileFormat(TestSupport.Sample("not-a-pst.pst"), out reader), DialogResult.Cancel);
            Assert.False(valid);
            Assert.Null(reader);
            // m_RecoveryError is static, so it holds the message after the call even though no
            // reader is returned.
            Assert.Equal("Invalid PST file format", PSTReaderManager.m_RecoveryError);
            Assert.Contains(dialogs, d => d.StartsWith("Select File Format"));
        }
    }
}
