// Stands in for the Redemption COM library (Interop.Redemption), which this machine lacks; this
// stand-in is deliberate and not a defect. Base of ISafeAppointmentItem / ISafeContactItem in
// src/Redemption/Redemption.cs, which re-declare these members with "new".
namespace Redemption
{
    public interface _ISafeItem
    {
        int GetIDsFromNames(string GUID, object ID);
        void Send();
        void Import(string Path, int Type);
        void SaveAs(string Path, object Type);
        void CopyTo(object Item);
    }
}
