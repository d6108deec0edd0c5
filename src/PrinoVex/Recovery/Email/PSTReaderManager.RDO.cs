/*
 * Copies recovered items field by field onto Redemption items supplied by the caller. Every
 * converter follows the same pattern. It returns false at once when either argument is null, then
 * fills the shared fields through copyCommonFields, then the kind's own fields. Finally it returns
 * true, or logs and returns false on an exception. Fields set before an exception stay set on the
 * Redemption item. Mails and distribution lists also turn their Recipient entries into Redemption
 * recipients or members.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Copying recovered items into the Redemption items an export hands over; one implementation
    /// for both readers (PSTReader32Bit / PSTReader64Bit override the abstract methods with these).
    /// </summary>
    public abstract partial class PSTReaderManager
    {
        #region Export Converters

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool emailItemToRDOMail(EmailItem p_EmailItemObj, ref Redemption.RDOMail p_RDOMailObj)
        {
            // Either argument null gives false, with nothing written and nothing logged.
            if (p_EmailItemObj == null || p_RDOMailObj == null)
                return false;
            try
            {
                copyCommonFields(p_EmailItemObj, p_RDOMailObj);
                p_RDOMailObj.SentOn = p_EmailItemObj.SentOn;
                p_RDOMailObj.HTMLBody = p_EmailItemObj.HTMLBody;
                p_RDOMailObj.RTFBody = p_EmailItemObj.RTFBody;

                // Recipients is read without a null check, unlike Attachments below. Entries that
                // are not Recipient objects are skipped.
                foreach (object objRecipient in p_EmailItemObj.Recipients)
                {
                    Recipient recipient = objRecipient as Recipient;
                    if (recipient == null)
                        continue;
                    // The display name falls back to the address when Name is null or empty; for
                    // example, a recipient with no name and address "a@b" is added as "a@b".
                    Redemption.RDORecipient rdoRecipient = p_RDOMailObj.Recipients.Add(String.IsNullOrEmpty(recipient.Name) ? recipient.EmailAddress : recipient.Name);
                    rdoRecipient.Address = recipient.EmailAddress;
                    // Types 1 to 3 are kept; anything else, such as 0 or 5, is sent as 1.
                    rdoRecipient.Type = (recipient.Type >= 1 && recipient.Type <= 3) ? recipient.Type : 1;
                }

                // Attachments starts null on EmailItem, so a mail without attachments skips this
                // loop.
                if (p_EmailItemObj.Attachments != null)
                {
                    foreach (object objAttachment in p_EmailItemObj.Attachments)
                    {
                        Attachment attachment = objAttachment as Attachment;
                        if (attachment != null)
                            p_RDOMailObj.Attachments.Add(attachment.FileName, attachment.Data);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logged as fatal with the exception text; the caller sees only false.
                m_objLogFile.Fatal("emailItemToRDOMail : Exception copying mail item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool contactItemToRDOCont(ContactItem p_ContactItemObj, ref Redemption.RDOContactItem p_RDOContObj)
        {
            if (p_ContactItemObj == null || p_RDOContObj == null)
                return false;
            try
            {
                // Shared fields first, then the contact fields, each copied as it is, including
                // nulls.
                copyCommonFields(p_ContactItemObj, p_RDOContObj);
                p_RDOContObj.FullName = p_ContactItemObj.FullName;
                p_RDOContObj.FirstName = p_ContactItemObj.FirstName;
                p_RDOContObj.LastName = p_ContactItemObj.LastName;
                p_RDOContObj.CompanyName = p_ContactItemObj.CompanyName;
                p_RDOContObj.FileAs = p_ContactItemObj.FileAs;
                p_RDOContObj.Email1Address = p_ContactItemObj.Email1Address;
                p_RDOContObj.BusinessTelephoneNumber = p_ContactItemObj.BusinessTelephoneNumber;
                p_RDOContObj.BusinessFaxNumber = p_ContactItemObj.BusinessFaxNumber;
                p_RDOContObj.HomeTelephoneNumber = p_ContactItemObj.HomeTelephoneNumber;
                p_RDOContObj.MobileTelephoneNumber = p_ContactItemObj.MobileTelephoneNumber;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("contactItemToRDOCont : Exception copying contact item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool appointmentItemToRDOAppt(AppointmentItem p_ApptItemObj, ref Redemption.RDOAppointmentItem p_RDOApptObj)
        {
            if (p_ApptItemObj == null || p_RDOApptObj == null)
                return false;
            try
            {
                // Start, End and Duration are copied separately, so they are not checked against
                // each other.
                copyCommonFields(p_ApptItemObj, p_RDOApptObj);
                p_RDOApptObj.Location = p_ApptItemObj.Location;
                p_RDOApptObj.Start = p_ApptItemObj.Start;
                p_RDOApptObj.End = p_ApptItemObj.End;
                p_RDOApptObj.Duration = p_ApptItemObj.Duration;
                p_RDOApptObj.IsRecurring = p_ApptItemObj.IsRecurring;
                p_RDOApptObj.RecurrencePattern = p_ApptItemObj.RecurrencePattern;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("appointmentItemToRDOAppt : Exception copying appointment item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool noteItemToRDONote(NoteItem p_NoteItemObj, ref Redemption.RDONoteItem p_RDONoteObj)
        {
            if (p_NoteItemObj == null || p_RDONoteObj == null)
                return false;
            try
            {
                copyCommonFields(p_NoteItemObj, p_RDONoteObj);
                // A note's subject is the first line of its text.
                if (String.IsNullOrEmpty(p_RDONoteObj.Subject) && !String.IsNullOrEmpty(p_NoteItemObj.Body))
                    p_RDONoteObj.Subject = p_NoteItemObj.Body.Split(new char[] { '\r', '\n' }, 2)[0];
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("noteItemToRDONote : Exception copying note item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool taskItemToRDOTask(TaskItem p_TaskItemObj, ref Redemption.RDOTaskItem p_RDOTaskObj)
        {
            if (p_TaskItemObj == null || p_RDOTaskObj == null)
                return false;
            try
            {
                copyCommonFields(p_TaskItemObj, p_RDOTaskObj);
                // Status and PercentComplete are passed as the raw recovered numbers, with no
                // range check here.
                p_RDOTaskObj.Status = p_TaskItemObj.Status;
                p_RDOTaskObj.PercentComplete = p_TaskItemObj.PercentComplete;
                p_RDOTaskObj.StartDate = p_TaskItemObj.StartDate;
                p_RDOTaskObj.DueDate = p_TaskItemObj.DueDate;
                p_RDOTaskObj.Complete = p_TaskItemObj.Complete;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("taskItemToRDOTask : Exception copying task item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool journalItemToRDOJrnl(JournalItem p_JrnlItemObj, ref Redemption.RDOJournalItem p_RDOJrnlObj)
        {
            if (p_JrnlItemObj == null || p_RDOJrnlObj == null)
                return false;
            try
            {
                copyCommonFields(p_JrnlItemObj, p_RDOJrnlObj);
                // Type is copied as text, unlike Recipient.Type, which is a number.
                p_RDOJrnlObj.Type = p_JrnlItemObj.Type;
                p_RDOJrnlObj.Start = p_JrnlItemObj.Start;
                p_RDOJrnlObj.End = p_JrnlItemObj.End;
                p_RDOJrnlObj.Duration = p_JrnlItemObj.Duration;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("journalItemToRDOJrnl : Exception copying journal item; Exception : " + ex.Message);
                return false;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected static bool distListItemToRDODistLst(DistListItem p_DistListItemObj, ref Redemption.RDODistListItem p_RDODistLstObj)
        {
            if (p_DistListItemObj == null || p_RDODistLstObj == null)
                return false;
            try
            {
                copyCommonFields(p_DistListItemObj, p_RDODistLstObj);
                // An empty DLName falls back to the item's Subject.
                p_RDODistLstObj.DLName = String.IsNullOrEmpty(p_DistListItemObj.DLName) ? p_DistListItemObj.Subject : p_DistListItemObj.DLName;
                if (p_DistListItemObj.Members != null)
                {
                    foreach (object objMember in p_DistListItemObj.Members)
                    {
                        Recipient member = objMember as Recipient;
                        // Each member is added with the address type "SMTP", whatever its address
                        // looks like; Recipient.Type is not used here.
                        if (member != null)
                            p_RDODistLstObj.AddMemberEx(member.Name, member.EmailAddress, "SMTP");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("distListItemToRDODistLst : Exception copying distribution list; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The fields every recovered item carries; the message class only when one was recovered
        /// (otherwise the Redemption item keeps the class of its kind).
        /// </summary>
        private static void copyCommonFields(OutlookItem p_ItemObj, Redemption.RDOMail p_RDOItemObj)
        {
            // Takes RDOMail so that every Redemption item kind passes through one method. An empty
            // message class leaves the class the Redemption item already has.
            if (!String.IsNullOrEmpty(p_ItemObj.MessageClass))
                p_RDOItemObj.MessageClass = p_ItemObj.MessageClass;
            // These fields are assigned even when null or default, so they overwrite whatever the
            // Redemption item held.
            p_RDOItemObj.Subject = p_ItemObj.Subject;
            p_RDOItemObj.SenderName = p_ItemObj.SenderName;
            p_RDOItemObj.SenderEmailAddress = p_ItemObj.SenderEmailAddress;
            p_RDOItemObj.ReceivedTime = p_ItemObj.ReceivedTime;
            p_RDOItemObj.Categories = p_ItemObj.Categories;
            p_RDOItemObj.Body = p_ItemObj.Body;
        }

        #endregion Export Converters
    }
}
