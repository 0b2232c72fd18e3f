/*
 * Names how an animation is drawn: static, or moving or filling in or out along one of four
 * directions.
 */
namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Animation type
	/// </summary>
	public enum eAnimationType
	{
		/// <summary>
		/// Value 0, so it is the default for any field of this type.
		/// </summary>
		atStatic,
		atMoveInFromLeft,
		atMoveInFromUp,
		atMoveInFromRight,
		atMoveInFromDown,
		atMoveOutToLeft,
		atMoveOutToUp,
		atMoveOutToRight,
		atMoveOutToDown,
		atFillInFromLeft,
		atFillInFromUp,
		atFillInFromRight,
		atFillInFromDown,
		atFillOutToLeft,
		atFillOutToRight,
		atFillOutToUp,
		atFillOutToDown
	}
}
