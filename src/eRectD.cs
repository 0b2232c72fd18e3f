using Microsoft.Xna.Framework;

namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Record to define a source and a target rectangle
	/// </summary>
	public struct eRectD
	{
		/// <summary>
		/// Rectangle is a struct, so copying this record also copies both rectangles.
		/// </summary>
		public Rectangle Source;
		public Rectangle Target;
	}
}
