// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. Values follow the Outlook/Redemption numbering.
namespace Redemption
{
    public enum rdoItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olDistributionListItem = 7
    }

    public enum rdoSaveAsType
    {
        olMSG = 3,
        olVCard = 6,
        olRFC822 = 1024
    }

    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13
    }
}
