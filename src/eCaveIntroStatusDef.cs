namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Definition of the cave intro
	/// </summary>
	public enum eCaveIntroStatusDef
	{
		/// <summary>
		/// cisNone is 0, so a new status starts with no intro running.
		/// </summary>
		cisNone,
		cisInProgress
	}
}
