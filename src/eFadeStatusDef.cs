namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Definition of the status of the fading
	/// </summary>
	public enum eFadeStatusDef
	{
		/// <summary>
		/// fsReady is 0, so an unset fade status counts as not fading.
		/// </summary>
		fsReady,
		fsInProgress
	}
}
