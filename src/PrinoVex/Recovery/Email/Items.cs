/*
 * Plain data classes for the items recovered from a mail store. OutlookItem holds the fields every
 * kind shares, and each kind has its own subclass. The enum tags which kind an item is. The export
 * converters copy these fields onto Redemption items, so a field added here reaches an export only
 * if a converter copies it.
 */
using System;
using System.Collections;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Kind of a recovered item, as Folder.GetItem hands it back with the item.
    /// </summary>
    public enum sde_pst_object_type_t
    {
        /// <summary>
        /// Zero is the enum's default value, so a type that was never set reads as unknown.
        /// </summary>
        SDE_PST_OBJECT_TYPE_UNKNOWN = 0,
        SDE_PST_OBJECT_TYPE_EMAIL = 1,
        SDE_PST_SUBOBJECT_TYPE_CONTACT = 2,
        SDE_PST_SUBOBJECT_TYPE_APPOINTMENT = 3,
        SDE_PST_OBJECT_TYPE_NOTE = 4,
        SDE_PST_SUBOBJECT_TYPE_TASK = 5,
        SDE_PST_OBJECT_TYPE_JOURNAL = 6,
        SDE_PST_OBJECT_TYPE_DISTLIST = 7
    }

    /// <summary>
    /// Members every recovered item carries.
    /// </summary>
    public abstract class OutlookItem
    {
        /// <summary>
        /// Exported only when non-empty; otherwise the Redemption item keeps its own message class.
        /// </summary>
        public string MessageClass;
        public string Subject;
        public string SenderName;
        public string SenderEmailAddress;
        public DateTime ReceivedTime;
        public DateTime CreationTime;
        public int Size;
        public string Categories;
        public string Body;
    }

    public class Attachment
    {
        public string FileName;
        public byte[] Data;
    }

    /// <summary>
    /// A recipient of a mail or a member of a distribution list; Type is 1 (To), 2 (Cc) or 3 (Bcc).
    /// </summary>
    public class Recipient
    {
        public string Name;
        public string EmailAddress;
        /// <summary>
        /// On export, any value outside 1 to 3 becomes 1.
        /// </summary>
        public int Type;
    }

    public class EmailItem : OutlookItem
    {
        public string To;
        public string CC;
        public DateTime SentOn;
        public string HTMLBody;
        public string RTFBody;
        /// <summary>
        /// Starts as an empty list; on export, entries that are not Recipient objects are skipped.
        /// </summary>
        public ArrayList Recipients = new ArrayList();
        /// <summary>
        /// Unlike Recipients, this starts null, and the mail exporter checks for null before
        /// reading it.
        /// </summary>
        public ArrayList Attachments;
    }

    public class ContactItem : OutlookItem
    {
        public string FullName;
        public string FirstName;
        public string LastName;
        public string CompanyName;
        public string FileAs;
        public string Email1Address;
        public string BusinessTelephoneNumber;
        public string BusinessFaxNumber;
        public string HomeTelephoneNumber;
        public string MobileTelephoneNumber;
    }

    public class AppointmentItem : OutlookItem
    {
        public string Location;
        public DateTime Start;
        public DateTime End;
        public int Duration;
        public bool IsRecurring;
        public string RecurrencePattern;
    }

    public class NoteItem : OutlookItem
    {
    }

    public class TaskItem : OutlookItem
    {
        public int Status;
        public int PercentComplete;
        public DateTime StartDate;
        public DateTime DueDate;
        public bool Complete;
    }

    public class JournalItem : OutlookItem
    {
        public string Type;
        public DateTime Start;
        public DateTime End;
        public int Duration;
    }

    public class DistListItem : OutlookItem
    {
        public string DLName;
        public string Companies;
        public string FileAs;
        /// <summary>
        /// On export, only the Name and EmailAddress of each Recipient entry are used, added with
        /// the address type "SMTP".
        /// </summary>
        public ArrayList Members = new ArrayList();
    }
}
