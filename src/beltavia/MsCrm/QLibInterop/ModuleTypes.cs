namespace beltavia.MsCrm.QLibInterop
{
	using System;

	public delegate void CloseSessionHandle(Int32 session);

	public delegate Int32 CreateSessionHandle();

	public delegate Boolean ValidateSessionHandle(Int32 session);

	public delegate Int32 ValidateSessionHandle2(Int32 sessionId, Int32 sessionIdx);

	public delegate void SearchDuplicatesPreAction(Int32 session);

	/// <summary>
	/// Module identifiers (AC 4353, DC 4354, TS 4355).
	/// </summary>
	public static class ModId
	{
		public const UInt16 DC = 4354;
	}

	/// <summary>
	/// Result codes passed to QCrmException.
	/// </summary>
	public static class QCrmError
	{
		public const Int32 E_INVALIDARG = 257;
	}
}
