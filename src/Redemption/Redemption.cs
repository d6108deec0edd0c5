/*
 * Declares COM interop interfaces for the appointment and contact variants of a Redemption safe
 * item, each deriving from _ISafeItem and redeclaring its members with new so calls bind to the
 * listed dispatch IDs. The dual and dispatchable flags allow calls through either the vtable or
 * IDispatch. Warning 1591, about missing XML comments, is off for the whole file and restored at
 * its end.
 */
#pragma warning disable 1591

namespace Redemption
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// Redemption is designed to allow access to protected Microsoft Outlook item properties that are considered unsafe, but are still required.
	/// _ISafeItem
	/// Send
	/// Import
	/// SaveAs
	/// CopyTo
	/// </summary>

	[ComImport()]
	[Guid("35EFAD55-134A-47BF-912A-44A9D9FD556F")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ISafeAppointmentItem : _ISafeItem
	{
		#region ISafeAppointmentItem Members

		#region Named properties

		[DispId(12245933)]
		new int GetIDsFromNames([In, MarshalAs(UnmanagedType.BStr)] string GUID, [In, MarshalAs(UnmanagedType.Struct)] object ID);

		#endregion

		#region Methods

		[DispId(61557)]
		new void Send();

		[DispId(12245936)]
		new void Import([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, DefaultParameterValue(3)] int Type);

		/// <summary>
		/// Type is an optional VARIANT, so when a caller omits it the runtime passes a
		/// missing-argument marker rather than any default number.
		/// </summary>
		[DispId(61521)]
		new void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);

		[DispId(12245938)]
		new void CopyTo([In, MarshalAs(UnmanagedType.Struct)] object Item);
		#endregion

		#endregion
	}

	/// <summary>
	/// Mirrors ISafeAppointmentItem member for member, with identical dispatch IDs, under its own
	/// interface GUID.
	/// </summary>
	[ComImport()]
	[Guid("3120A5E4-552D-4EDF-8C48-70C5D5FF22D2")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ISafeContactItem : _ISafeItem
	{
		#region ISafeContactItem Members

		#region Named properties

		[DispId(12245933)]
		new int GetIDsFromNames([In, MarshalAs(UnmanagedType.BStr)] string GUID, [In, MarshalAs(UnmanagedType.Struct)] object ID);

		#endregion

		#region Methods

		[DispId(61557)]
		new void Send();

		[DispId(12245936)]
		new void Import([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, DefaultParameterValue(3)] int Type);

		[DispId(61521)]
		new void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);

		[DispId(12245938)]
		new void CopyTo([In, MarshalAs(UnmanagedType.Struct)] object Item);
		#endregion
		#endregion
	}
}
#pragma warning restore 1591
