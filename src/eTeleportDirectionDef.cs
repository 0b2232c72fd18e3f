namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Type of shining adjacent portals when Rockford goes in or comes out of it
	/// </summary>
	public enum eTeleportDirectionDef
	{
		/// <summary>
		/// tdNone is 0, so the default means no adjacent portal shines.
		/// </summary>
		tdNone,
		tdIn,
		tdOut
	}
}
