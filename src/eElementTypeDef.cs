namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Definition of the element types
	/// </summary>
	public enum eElementTypeDef
	{
		/// <summary>
		/// Names and order match aEmptySpace to aRockford, but each value is one lower because
		/// eAnimationID has aNone first.
		/// </summary>
		etEmptySpace,
		etDirt,
		etInbox,
		etOutbox,
		etSteelWall,
		etWall,
		etMagicWall,
		etExpandWall,
		etBoulder,
		etDiamond,
		etFirefly,
		etButterfly,
		etAmoeba,
		etSlime,
		etRockford,
        etPortal
	}
}
