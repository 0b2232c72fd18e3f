namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Record for defining a rectangle of the text
	/// </summary>
	public struct eRect
	{
		/// <summary>
		/// This is a value type, so assigning it copies all four fields.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
}
