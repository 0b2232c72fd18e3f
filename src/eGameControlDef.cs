/*
 * Lists the game control states: screen, playing, pause, death, timeout, next cave, game over and
 * editor, several with a fade step.
 */
namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Definition of the game control states
	/// </summary>
	public enum eGameControlDef
	{
		gcScreen,
		gcScreenFadeOut,
		gcScreenFadeIn,
		gcPlaying,
		gcPlayingExitFadeOut,
		gcPauseFadeOut,
		gcPause,
		gcPauseFadeIn,
		gcRockfordIsDeadFadeOut,
		gcRockfordIsDead,
		gcRockfordTimeOutFadeOut,
		gcRockfordTimeOut,
		gcRockfordInOutboxFadeOut,
		gcNextCave,
		gcGameOverFadeOut,
		gcEditor
	}
}
