namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Definition of the sounds
	/// </summary>
	public enum eSoundElementDef
	{
		/// <summary>
		/// Because seNone is -1, the real sounds are numbered from 0 up.
		/// </summary>
		seNone = -1,
		seDiamond,
		seRockfordMove,
		seInboxExplosion,
		seBoulder,
		seDiamondGet,
		seExplosion,
		seAmoeba,
		seMagicWall,
		seExpandingWall,
		seFlash,
		seTimeout
	}
}
