namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Use this definition for setting the three statuses
	/// Moving in or out of the portal
	/// </summary>
	public enum ePortalStatusDef
	{
		/// <summary>
		/// psNone is 0, so the default means not passing through a portal.
		/// </summary>
		psNone,
		psGoIn,
		psGoOut
	}
}
