// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. The item kinds besides mail; each derives from RDOMail
// and adds its own fields to the RFC 822 text, the .msg and (contacts, lists) the vCard.
using System;
using System.Collections.Generic;
using System.Text;

namespace Redemption
{
    public class RDOContactItem : RDOMail
    {
        public RDOContactItem()
        {
            MessageClass = "IPM.Contact";
        }

        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string FileAs { get; set; }
        public string Email1Address { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }

        private string displayName()
        {
            if (!string.IsNullOrEmpty(FullName)) return FullName;
            string strName = ((FirstName ?? "") + " " + (LastName ?? "")).Trim();
            if (strName.Length > 0) return strName;
            return !string.IsNullOrEmpty(FileAs) ? FileAs : (Subject ?? "");
        }

        internal override void appendDetails(StringBuilder p_sbText)
        {
            appendDetail(p_sbText, "Full name", displayName());
            appendDetail(p_sbText, "Company", CompanyName);
            appendDetail(p_sbText, "File as", FileAs);
            appendDetail(p_sbText, "E-mail", Email1Address);
            appendDetail(p_sbText, "Business phone", BusinessTelephoneNumber);
            appendDetail(p_sbText, "Business fax", BusinessFaxNumber);
            appendDetail(p_sbText, "Home phone", HomeTelephoneNumber);
            appendDetail(p_sbText, "Mobile phone", MobileTelephoneNumber);
        }

        internal override MsgKit.Email createMsg(MsgKit.Sender p_Sender)
        {
            return new MsgKit.Contact(p_Sender, string.IsNullOrEmpty(Subject) ? displayName() : Subject, !Sent, false);
        }

        internal override void fillMsg(MsgKit.Email p_Msg)
        {
            MsgKit.Contact contact = (MsgKit.Contact) p_Msg;
            MsgKit.Enums.PropertyFlags flags = MsgKit.Enums.PropertyFlags.PROPATTR_READABLE | MsgKit.Enums.PropertyFlags.PROPATTR_WRITABLE;
            contact.AddProperty(MsgKit.PropertyTags.PR_DISPLAY_NAME_W, displayName(), flags);
            if (!string.IsNullOrEmpty(CompanyName))
                contact.AddProperty(MsgKit.PropertyTags.PR_COMPANY_NAME_W, CompanyName, flags);
            contact.GivenName = FirstName;
            contact.SurName = LastName;
            contact.FileUnder = FileAs;
            if (!string.IsNullOrEmpty(Email1Address))
                contact.Email1 = new MsgKit.Address(Email1Address, displayName());
            contact.Business = new MsgKit.ContactBusiness();
            contact.Business.TelephoneNumber = BusinessTelephoneNumber;
            contact.Business.FaxNumber = BusinessFaxNumber;
            contact.Home = new MsgKit.ContactHome();
            contact.Home.TelephoneNumber = HomeTelephoneNumber;
            contact.MobileTelephoneNumber = MobileTelephoneNumber;
        }

        internal override void writeVCard(string p_Path)
        {
            List<string> lstLines = new List<string>();
            lstLines.Add("N:" + vCardText(LastName) + ";" + vCardText(FirstName) + ";;;");
            lstLines.Add("FN:" + vCardText(displayName()));
            if (!string.IsNullOrEmpty(CompanyName))
                lstLines.Add("ORG:" + vCardText(CompanyName));
            if (!string.IsNullOrEmpty(FileAs))
                lstLines.Add("SORT-STRING:" + vCardText(FileAs));
            if (!string.IsNullOrEmpty(Email1Address))
                lstLines.Add("EMAIL;TYPE=INTERNET,PREF:" + vCardText(Email1Address));
            if (!string.IsNullOrEmpty(BusinessTelephoneNumber))
                lstLines.Add("TEL;TYPE=WORK,VOICE:" + vCardText(BusinessTelephoneNumber));
            if (!string.IsNullOrEmpty(BusinessFaxNumber))
                lstLines.Add("TEL;TYPE=WORK,FAX:" + vCardText(BusinessFaxNumber));
            if (!string.IsNullOrEmpty(HomeTelephoneNumber))
                lstLines.Add("TEL;TYPE=HOME,VOICE:" + vCardText(HomeTelephoneNumber));
            if (!string.IsNullOrEmpty(MobileTelephoneNumber))
                lstLines.Add("TEL;TYPE=CELL,VOICE:" + vCardText(MobileTelephoneNumber));
            addVCardCategories(lstLines, Categories);
            if (!string.IsNullOrEmpty(Body))
                lstLines.Add("NOTE:" + vCardText(Body));
            writeVCardLines(p_Path, lstLines);
        }
    }

    public class RDOAppointmentItem : RDOMail
    {
        public RDOAppointmentItem()
        {
            MessageClass = "IPM.Appointment";
        }

        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>Minutes.</summary>
        public int Duration { get; set; }
        public bool IsRecurring { get; set; }
        /// <summary>Recurrence pattern as text.</summary>
        public string RecurrencePattern { get; set; }

        internal override void appendDetails(StringBuilder p_sbText)
        {
            appendDetail(p_sbText, "Location", Location);
            appendDetail(p_sbText, "Start", formatDate(Start));
            appendDetail(p_sbText, "End", formatDate(End));
            if (Duration != 0)
                appendDetail(p_sbText, "Duration", Duration + " minutes");
            if (IsRecurring || !string.IsNullOrEmpty(RecurrencePattern))
                appendDetail(p_sbText, "Recurrence", string.IsNullOrEmpty(RecurrencePattern) ? "yes" : RecurrencePattern);
        }

        internal override MsgKit.Email createMsg(MsgKit.Sender p_Sender)
        {
            return new MsgKit.Appointment(p_Sender, Subject ?? "", !Sent);
        }

        internal override void fillMsg(MsgKit.Email p_Msg)
        {
            MsgKit.Appointment appointment = (MsgKit.Appointment) p_Msg;
            appointment.Location = Location;
            if (Start != DateTime.MinValue)
                appointment.MeetingStart = Start;
            if (End != DateTime.MinValue)
                appointment.MeetingEnd = End;
            appointment.AddProperty(MsgKit.NamedPropertyTags.PidLidAppointmentDuration, Duration);
            appointment.AddProperty(MsgKit.NamedPropertyTags.PidLidRecurring, IsRecurring);
            if (!string.IsNullOrEmpty(RecurrencePattern))
                appointment.AddProperty(MsgKit.NamedPropertyTags.PidLidRecurrencePattern, RecurrencePattern);
        }
    }

    public class RDONoteItem : RDOMail
    {
        public RDONoteItem()
        {
            MessageClass = "IPM.StickyNote";
        }
    }

    public class RDOTaskItem : RDOMail
    {
        public RDOTaskItem()
        {
            MessageClass = "IPM.Task";
        }

        /// <summary>0 not started, 1 in progress, 2 complete, 3 waiting, 4 deferred.</summary>
        public int Status { get; set; }
        public int PercentComplete { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public bool Complete { get; set; }

        internal override void appendDetails(StringBuilder p_sbText)
        {
            string[] arrStatus = { "Not started", "In progress", "Completed", "Waiting on someone else", "Deferred" };
            appendDetail(p_sbText, "Status", Status >= 0 && Status < arrStatus.Length ? arrStatus[Status] : Status.ToString());
            appendDetail(p_sbText, "Percent complete", PercentComplete + "%");
            appendDetail(p_sbText, "Start date", formatDate(StartDate));
            appendDetail(p_sbText, "Due date", formatDate(DueDate));
            appendDetail(p_sbText, "Complete", Complete ? "yes" : "no");
        }

        internal override MsgKit.Email createMsg(MsgKit.Sender p_Sender)
        {
            return new MsgKit.Task(p_Sender, Subject ?? "", !Sent);
        }

        internal override void fillMsg(MsgKit.Email p_Msg)
        {
            MsgKit.Task task = (MsgKit.Task) p_Msg;
            if (Status >= 0 && Status <= 4)
                task.Status = (MsgKit.Enums.TaskStatus) Status;
            task.PercentageComplete = PercentComplete / 100.0;
            if (StartDate != DateTime.MinValue)
                task.StartDate = StartDate;
            if (DueDate != DateTime.MinValue)
                task.DueDate = DueDate;
            task.Complete = Complete;
        }
    }

    public class RDOJournalItem : RDOMail
    {
        public RDOJournalItem()
        {
            MessageClass = "IPM.Activity";
        }

        /// <summary>Entry type as Outlook names it (e.g. "Phone call").</summary>
        public string Type { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>Minutes.</summary>
        public int Duration { get; set; }

        internal override void appendDetails(StringBuilder p_sbText)
        {
            appendDetail(p_sbText, "Entry type", Type);
            appendDetail(p_sbText, "Start", formatDate(Start));
            appendDetail(p_sbText, "End", formatDate(End));
            if (Duration != 0)
                appendDetail(p_sbText, "Duration", Duration + " minutes");
        }

        internal override void fillMsg(MsgKit.Email p_Msg)
        {
            if (!string.IsNullOrEmpty(Type))
                p_Msg.AddProperty(MsgKit.NamedPropertyTags.PidLidLogType, Type);
            if (Start != DateTime.MinValue)
                p_Msg.AddProperty(MsgKit.NamedPropertyTags.PidLidLogStart, Start.ToUniversalTime());
            if (End != DateTime.MinValue)
                p_Msg.AddProperty(MsgKit.NamedPropertyTags.PidLidLogEnd, End.ToUniversalTime());
            p_Msg.AddProperty(MsgKit.NamedPropertyTags.PidLidLogDuration, Duration);
        }
    }

    public class RDODistListItem : RDOMail
    {
        private readonly List<RDORecipient> m_lstMembers = new List<RDORecipient>();

        public RDODistListItem()
        {
            MessageClass = "IPM.DistList";
        }

        public string DLName { get; set; }

        public void AddMemberEx(string p_Name, string p_Address, string p_AddressType)
        {
            // p_AddressType is ignored and the member's Type stays 0, whereas Redemption uses the
            // address type to build the member's one-off entry; only the name and address are
            // kept, for the text body and vCard.
            RDORecipient member = new RDORecipient();
            member.Name = p_Name;
            member.Address = p_Address;
            m_lstMembers.Add(member);
        }

        private string listName()
        {
            return !string.IsNullOrEmpty(DLName) ? DLName : (Subject ?? "");
        }

        internal override void appendDetails(StringBuilder p_sbText)
        {
            appendDetail(p_sbText, "Distribution list", listName());
            foreach (RDORecipient member in m_lstMembers)
            {
                string strMember = string.IsNullOrEmpty(member.Address) ? member.Name
                    : (string.IsNullOrEmpty(member.Name) ? member.Address : member.Name + " <" + member.Address + ">");
                appendDetail(p_sbText, "Member", strMember);
            }
        }

        internal override MsgKit.Email createMsg(MsgKit.Sender p_Sender)
        {
            return new MsgKit.Email(p_Sender, string.IsNullOrEmpty(Subject) ? listName() : Subject, !Sent, false, false);
        }

        internal override void fillMsg(MsgKit.Email p_Msg)
        {
            // Members go into the body as text; the binary member entry IDs are not written.
            p_Msg.BodyText = textWithDetails();
            p_Msg.AddProperty(MsgKit.NamedPropertyTags.PidLidDistributionListName, listName());
        }

        internal override void writeVCard(string p_Path)
        {
            List<string> lstLines = new List<string>();
            lstLines.Add("N:" + vCardText(listName()) + ";;;;");
            lstLines.Add("FN:" + vCardText(listName()));
            foreach (RDORecipient member in m_lstMembers)
            {
                if (!string.IsNullOrEmpty(member.Address))
                    lstLines.Add("EMAIL;TYPE=INTERNET:" + vCardText(member.Address));
            }
            addVCardCategories(lstLines, Categories);
            if (!string.IsNullOrEmpty(Body))
                lstLines.Add("NOTE:" + vCardText(Body));
            writeVCardLines(p_Path, lstLines);
        }
    }
}
