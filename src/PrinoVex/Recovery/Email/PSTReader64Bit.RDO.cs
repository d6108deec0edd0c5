/*
 * Routes the reader's public export methods to the static converters shared in PSTReaderManager.
 * Each override is a direct call with the same arguments, returning the converter's bool
 * unchanged. A null argument or an exception during the copy gives false.
 */
using System;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region Export Converters (shared in PSTReaderManager.RDO.cs)

        /// <summary>
        /// The ref Redemption object is filled in place and not replaced, so the caller's reference
        /// still points at the same object afterwards.
        /// </summary>
        public override bool EmailItemToRDOMail(EmailItem p_EmailItemObj, ref Redemption.RDOMail p_RDOMailObj) { return emailItemToRDOMail(p_EmailItemObj, ref p_RDOMailObj); }
        public override bool ContactItemToRDOCont(ContactItem p_ContactItemObj, ref Redemption.RDOContactItem rdoContObj) { return contactItemToRDOCont(p_ContactItemObj, ref rdoContObj); }
        public override bool AppointmentItemToRDOAppt(AppointmentItem apptItem, ref Redemption.RDOAppointmentItem rdoAppObj) { return appointmentItemToRDOAppt(apptItem, ref rdoAppObj); }
        public override bool NoteItemToRDONote(NoteItem noteItem, ref Redemption.RDONoteItem rdoNoteObj) { return noteItemToRDONote(noteItem, ref rdoNoteObj); }
        public override bool TaskItemToRDOTask(TaskItem taskItem, ref Redemption.RDOTaskItem rdoTaskObj) { return taskItemToRDOTask(taskItem, ref rdoTaskObj); }
        public override bool JournalItemToRDOJrnl(JournalItem JrnlItem, ref Redemption.RDOJournalItem rdoJrnlObj) { return journalItemToRDOJrnl(JrnlItem, ref rdoJrnlObj); }
        public override bool DistListItemToRDODistLst(DistListItem distListItem, ref Redemption.RDODistListItem rdoDistLstObj) { return distListItemToRDODistLst(distListItem, ref rdoDistLstObj); }

        #endregion
    }
}
