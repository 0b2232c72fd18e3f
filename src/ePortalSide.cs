namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Side of the portal
	/// </summary>
	public enum ePortalSide
	{
		/// <summary>
		/// The values match eMoveDirection one to one, so the two enums can be cast to each other.
		/// </summary>
		psNone,
		psRight,
		psDown,
		psLeft,
		psUp
	}
}
