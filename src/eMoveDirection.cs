namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Movement direction
	/// </summary>
	public enum eMoveDirection
	{
		/// <summary>
		/// mdNone is 0, so a default direction means standing still.
		/// </summary>
		mdNone,
		mdRight,
		mdDown,
		mdLeft,
		mdUp
	}
}
