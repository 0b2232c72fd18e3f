namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Animation ID 
	/// Does not have to be unique between animations of different categories.
	/// You can therefore use e.g. a dirt animation ID also to look for a dirt animation
	/// in the editorlist or a dying rockford animation ID in the animations of the dying rockford
	/// </summary>
	public enum eAnimationID
	{
		//  Program will chrash without this line!
		//  DO NOT use in Array
		aNone,

		/// <summary>
		/// aNone takes the default value 0, so an unset field reads as aNone. The real animations
		/// therefore start at 1.
		/// </summary>
		aEmptySpace,
		aDirt,
		aInbox,
		aOutbox,
		aSteelWall,
		aWall,
		aMagicWall,
		aExpandWall,
		aBoulder,
		aDiamond,
		aFirefly,
		aButterfly,
		aAmoeba,
		aSlime,
		aRockford,
		aWaitingForRockford,
		aInboxExplosion,
		aRockfordMoveLeft,
		aRockfordMoveRight,
		aExplosionA,
		aExplosionB,
		aMagicWallActive,
		aOutboxActive,
		aPortal,
		/// <summary>
		/// The four portal directions follow the same Right, Down, Left, Up order as eMoveDirection
		/// and ePortalSide.
		/// </summary>
		aPortalOrangeRight,
		aPortalOrangeDown,
		aPortalOrangeLeft,
		aPortalOrangeUp,
		aPortalBlueRight,
		aPortalBlueDown,
		aPortalBlueLeft,
		aPortalBlueUp,
		aCaveIntroStart,
		aCaveIntroEnd,
		//  Special IDs for the editor
		aEditorInbox,
		/// <summary>
		/// Editor-only IDs come last, so every gameplay ID has a lower value than any editor ID.
		/// </summary>
		aEditorOutbox,
		aEditorExpandWall,
		aEditorMoveDirectionLeft,
		aEditorMoveDirectionUp,
		aEditorMoveDirectionRight,
		aEditorMoveDirectionDown
	}
}
