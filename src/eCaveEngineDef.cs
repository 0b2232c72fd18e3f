/*
 * Runs one cave of a tile-based cave game that has portals. Init binds a cave grid, finds the
 * inbox and resets the per-cave counters, and each NextCycle call advances the simulation by one
 * step. A cycle first commits the move Rockford chose on the previous call. It then updates magic
 * wall, outbox, flash, score and timer state, and resets every cell's animation layers and its
 * Used and Processed flags. Next it scans the grid row by row, handing inboxes, expanding walls,
 * boulders, diamonds, fireflies, butterflies and amoeba to their handlers, and then runs a second
 * scan that moves only the tracked Rockford cell, using keys from SetKeyboard or from the cave's
 * demo. The handlers coordinate only through shared grid flags: Processed keeps a cell from being
 * handled twice in a scan, Used keeps movers out of a cell emptied this cycle, and Moveing marks
 * objects that fell on the previous cycle.
 */
using System;
using System.Linq;

namespace BoulderDashPortal.Code
{
	/// <summary>
	/// Holds the mutable state of one running cave, plus values that carry from cave to cave:
	/// lives, aScoreTotal and aDemoMode are never set by Init. Init must run before NextCycle or
	/// SetKeyboard, because both read Cave.
	/// </summary>
	class eCaveEngineDef
	{
		/// <summary>
		/// Grid and cave settings bound by Init. Cave.Info.MagicWallLimit and
		/// Cave.Info.WaitingForRockford are counted down in place during play, and Init does not
		/// restore them.
		/// </summary>
		private eCaveDef Cave;
		public eFadeDef Fade;
		public eSoundDef Sound;
		/// <summary>
		/// Source of the random draws for slime permeability and amoeba growth; each Init reseeds
		/// it from Cave.Index.
		/// </summary>
		public eRandomDef eRandom = new eRandomDef();

		/// <summary>
		/// Tracked Rockford cell. It is -1 before Init, and stays -1 when the cave has no inbox. In
		/// the second scan of NextCycle, only the Rockford cell at this position is handled.
		/// </summary>
		public int RockfordX;
		public int RockfordY;

		/// <summary>
		/// Direction of the step fRockford took this cycle, or mdNone. When it is set, the next
		/// NextCycle copies NextRockfordX/Y into RockfordX/Y and then resets it.
		/// </summary>
		public eMoveDirection RockfordMoveDirection;
		/// <summary>
		/// Last horizontal direction Rockford moved in. It picks the left or right facing animation
		/// for vertical moves, and each Init starts it at mdRight.
		/// </summary>
		private eMoveDirection RockfordMoveDirectionPrevious;

		/// <summary>
		/// Key state read by fRockford. SetKeyboard or demo playback writes it, and it is cleared
		/// after every cycle that reaches the Rockford scan.
		/// </summary>
		public bool kLeft, kRight, kUp, kDown, kControl, kShift;
		/// <summary>
		/// True only while NextCycle's Rockford scan runs; SetKeyboard drops its call during that
		/// window, so the keys cannot change mid-scan.
		/// </summary>
		private bool bUpdateKeyboardDisabled;
		/// <summary>
		/// Cell Rockford stepped into this cycle; it is copied into RockfordX/Y at the start of the
		/// next NextCycle call.
		/// </summary>
		private int NextRockfordX;
		private int NextRockfordY;

		/// <summary>
		/// Portal pair and the element in transit, if any; Init replaces it with a fresh instance
		/// built from the cave.
		/// </summary>
		public ePortalDef Portal;

		/// <summary>
		/// Diamonds collected in this cave: by walking, by CTRL snapping, by pulling a boulder
		/// while stepping onto a diamond, or by leaving a portal onto one. It drives outbox opening
		/// and aScore.
		/// </summary>
		public int aDiamondCount;
		/// <summary>
		/// Set by fExplosion when a blast covers Rockford. From then on it stops the timer and all
		/// element processing.
		/// </summary>
		public bool aRockfordIsDead;

		/// <summary>
		/// aMagicWallEnabled is true until the wall's limit runs out. aMagicWallActive is true from
		/// the first falling object landing on a magic wall until that limit reaches zero.
		/// </summary>
		public bool aMagicWallEnabled;
		public bool aMagicWallActive;

		/// <summary>
		/// aOutboxActive is recomputed every cycle from the diamond count. aRockfordInOutbox is set
		/// when Rockford steps into an open outbox, and it halts the timer, processing and keyboard
		/// input.
		/// </summary>
		public bool aOutboxActive;
		public bool aRockfordInOutbox;

		/// <summary>
		/// aAmoebaCount is recounted every cycle and raised as amoeba grows. aAmoebaCanExpand
		/// gathers whether any amoeba had room during the last scan. Once aAmoebaTransform is set,
		/// every amoeba cell the scan reaches becomes aAmoebaTransformElement.
		/// </summary>
		public int aAmoebaCount;
		public bool aAmoebaCanExpand;
		public bool aAmoebaTransform;
		public bool aAmoebaSoundActivated;

		/// <summary>
		/// Remaining time in cycles. It drops by one per NextCycle while Rockford is alive and not
		/// in the outbox and the game is not paused; at zero no element is processed.
		/// </summary>
		public int aTime;
		/// <summary>
		/// One flag per warning at 90, 80 and so on down to 10 remaining, so each warning sound
		/// plays once per Init.
		/// </summary>
		public bool[] aTimeoutPlayed;
		/// <summary>
		/// aScore is recomputed from aDiamondCount every cycle rather than accumulated. In this
		/// class, aScoreTotal and aLifes are set only by the constructor.
		/// </summary>
		public double aScore;
		public double aScoreTotal;
		public int aLifes;

		/// <summary>
		/// aPause freezes the timer and element processing. aDemoMode takes the keys from the
		/// cave's demo playback instead of SetKeyboard, and it stops recording.
		/// </summary>
		public bool aPause;
		public bool aDemoMode;
		/// <summary>
		/// aFlash is raised when the diamond count equals the minimum and is never lowered in this
		/// class; aFlashed keeps it from being raised again before the next Init.
		/// </summary>
		public bool aFlash;
		public bool aFlashed;

		/// <summary>
		/// What amoeba cells turn into once aAmoebaTransform is set: diamonds when the amoeba is
		/// enclosed, boulders when it reaches AmoebaCountLimit.
		/// </summary>
		private eElementTypeDef aAmoebaTransformElement;

		/// <summary>
		/// Neighbour offsets filled in by the constructor: Box8 holds the eight surrounding cells,
		/// and Box4 the four orthogonal ones.
		/// </summary>
		private eBoxDef[] Box8 = new eBoxDef[8];
		private eBox4Def[] Box4 = new eBox4Def[4];

		/// <summary>
		/// Sets up the values that live across caves. The per-cave state is reset by Init.
		/// </summary>
		public eCaveEngineDef()
		{
			this.Fade = new eFadeDef();
			this.Sound = new eSoundDef();
			this.RockfordX = -1;
			this.RockfordY = -1;
			this.kShift = this.kControl = this.kDown = this.kUp = this.kRight = this.kLeft = false;

			// Box8 walks the ring clockwise from the upper-left cell, with Y growing downward;
			// fExplosion uses it to cover the 3x3 block around a center.
			this.Box8[0] = new eBoxDef(-1, -1);
			this.Box8[1] = new eBoxDef(0, -1);
			this.Box8[2] = new eBoxDef(1, -1);
			this.Box8[3] = new eBoxDef(1, 0);
			this.Box8[4] = new eBoxDef(1, 1);
			this.Box8[5] = new eBoxDef(0, 1);
			this.Box8[6] = new eBoxDef(-1, 1);
			this.Box8[7] = new eBoxDef(-1, 0);

			// Box4 order is right, down, left, up. Creatures turn by adding or subtracting one
			// from an index into this array, so this order decides which way a turn goes.
			this.Box4[0] = new eBox4Def(1, 0);
			this.Box4[1] = new eBox4Def(0, 1);
			this.Box4[2] = new eBox4Def(-1, 0);
			this.Box4[3] = new eBox4Def(0, -1);

			// Three lives and zero totals belong to a new game. Init leaves them alone, so they
			// carry from cave to cave.
			this.aLifes = 3;
			this.aScore = 0;
			this.aScoreTotal = 0;
			// Nine slots, one per warning from 90 down to 10 remaining time.
			this.aTimeoutPlayed = new bool[9];
		}

		/// <summary>
		/// Binds a cave and resets the per-cave state. Rockford is not on the grid yet: fInbox's
		/// countdown later turns the inbox into Rockford, but RockfordX/Y already point at the
		/// inbox.
		/// </summary>
		public void Init(eCaveDef Cave)
		{
			this.Cave = Cave;
			this.RockfordMoveDirection = eMoveDirection.mdNone;
			this.RockfordMoveDirectionPrevious = eMoveDirection.mdRight;

			this.RockfordX = this.RockfordY = -1;
			// Row-major search for the first inbox. If the cave has none, RockfordX/Y stay -1, and
			// no cell matches them in the Rockford scan.
			for (int Y = 0; Y < Cave.SizeY; Y++)
			{
				for (int X = 0; X < Cave.SizeX; X++)
				{
					if (Cave.Cell[X, Y].ElementType == eElementTypeDef.etInbox)
					{
						this.RockfordX = X;
						this.RockfordY = Y;
						break;
					}
				}
				// The break above leaves only the column loop; this check ends the row loop as
				// well.
				if (this.RockfordX != -1)
				{
					break;
				}
			}
			// No pending move: NextCycle commits these only while RockfordMoveDirection is not
			// mdNone.
			this.NextRockfordX = this.NextRockfordY = -1;

			// new Portal
			this.Portal = new ePortalDef(Cave);

			// reset cave variable
			this.aDiamondCount = 0;
			this.aRockfordIsDead = false;

			// magic wall
			this.aMagicWallEnabled = true;
			// Each cave starts with its magic wall usable but dormant; the first falling object to
			// land on it activates it.
			this.aMagicWallActive = false;

			// outbox
			this.aOutboxActive = false;
			this.aRockfordInOutbox = false;

			// amoeba
			this.aAmoebaCanExpand = true;
			this.aAmoebaCount = 0;
			this.aAmoebaTransform = false;
			// Diamonds are the default transform result; fAmoeba switches this to boulders only
			// when the size limit is reached.
			this.aAmoebaTransformElement = eElementTypeDef.etDiamond;
			this.aAmoebaSoundActivated = false;

			// time
			this.aTime = Cave.Info.TimeLimit;
			for (int i = 0; i < this.aTimeoutPlayed.Length; i++)
			{
				this.aTimeoutPlayed[i] = false;
			}

			// cave engine
			this.aFlash = false;
			this.aFlashed = false;
			this.aPause = false;
			// Reseeding with the cave index gives every Init of the same cave the same seed.
			this.eRandom.Randomize(Cave.Index);
			this.bUpdateKeyboardDisabled = false;
		}

		/// <summary>
		/// Advances the cave one step. Move commit, bookkeeping, animation reset, portal transfer,
		/// score, timer and warnings run on every call. Element and Rockford processing run only
		/// while Rockford is alive and not in the outbox, time remains, and the game is not paused.
		/// </summary>
		public void NextCycle()
		{
			int X, Y, i;

			// Commits the step fRockford chose on the previous call, so RockfordX/Y lag the grid
			// by one call after each step.
			if (this.RockfordMoveDirection != eMoveDirection.mdNone)
			{
				if (
					(this.RockfordMoveDirection == eMoveDirection.mdLeft) ||
					(this.RockfordMoveDirection == eMoveDirection.mdRight)
				   )
				{
					// Only horizontal moves update the remembered facing; vertical moves keep the
					// last left or right.
					this.RockfordMoveDirectionPrevious = this.RockfordMoveDirection;
				}
				this.RockfordMoveDirection = eMoveDirection.mdNone;
				this.RockfordX = this.NextRockfordX;
				this.RockfordY = this.NextRockfordY;
			}

			// is Magic Wall active ?

			if (this.aMagicWallActive)
			{
				// The limit counts down once per cycle while the wall is active. A limit of 3
				// reaches zero on the third cycle after activation, which disables the wall before
				// that cycle's scan.
				this.Cave.Info.MagicWallLimit -= 1;

				if (this.Cave.Info.MagicWallLimit == 0)
				{
					this.aMagicWallEnabled = false;
					this.aMagicWallActive = false;
					this.Sound.Stop(eSoundElementDef.seMagicWall);
				}
			}

			// is Outbox active ?
			this.aOutboxActive = (this.aDiamondCount >= this.Cave.Info.MinDiamondCount);
			if (this.aDiamondCount == this.Cave.Info.MinDiamondCount)
			{
				if (!this.aFlashed)
				{
					this.aFlashed = true;
					this.aFlash = true;
					this.Sound.Play(eSoundElementDef.seFlash);
				}
			}

			// Initialize
			// reset animation IDs && update aMagicWallActive && aOutboxActive
			this.aAmoebaCount = 0;
			// Each cell's overlay layers are cleared and its base animation is rebuilt from its
			// element type, so a movement animation set by a handler lasts exactly one cycle.
			for (Y = 0; Y < this.Cave.SizeY; Y++)
			{
				for (X = 0; X < this.Cave.SizeX; X++)
				{
					this.Cave.Cell[X, Y].AnimationB.None();
					this.Cave.Cell[X, Y].AnimationC.None();

					// Active magic walls, open outboxes and portals get their special static look;
					// every other type gets its default animation.
					if (
						(this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etMagicWall) &&
						this.aMagicWallActive
					   )
					{
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aMagicWallActive, eAnimationType.atStatic);
					}
					else
						if (
							(this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etOutbox) &&
							this.aOutboxActive
						   )
						{
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aOutboxActive, eAnimationType.atStatic);
						}
						else if (this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etPortal)
						{
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aPortal, eAnimationType.atStatic);
							// The orange end's overlay goes on AnimationB and the blue end's on
							// AnimationC, so a cell holding both ends shows both.
							if ((X == this.Portal.Orange.X) && (Y == this.Portal.Orange.Y))
							{
								this.Cave.Cell[X, Y].AnimationB.PortalOrange(this.Portal.Orange.Side);
							}
							if ((X == this.Portal.Blue.X) && (Y == this.Portal.Blue.Y))
							{
								this.Cave.Cell[X, Y].AnimationC.PortalBlue(this.Portal.Blue.Side);
							}
						}
						else
						{
							this.Cave.Cell[X, Y].AnimationA.ByElementType(this.Cave.Cell[X, Y].ElementType);
						}

					// Used marks a cell emptied this cycle, which movers refuse to enter.
					// Processed marks a cell already handled, which the scans skip. Both start
					// each cycle cleared.
					this.Cave.Cell[X, Y].Used = false;
					this.Cave.Cell[X, Y].Processed = false;

					// Counting here, before processing, gives aAmoebaCount a fresh base that
					// fAmoeba then adds to as the amoeba grows.
					if (this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etAmoeba)
					{
						this.aAmoebaCount += 1;
					}

				}
			}

			// start sound for Amoeba
			if (!this.aAmoebaSoundActivated && (this.aAmoebaCount > 0))
			{
				// The amoeba sound starts once per Init when any amoeba exists; the transform
				// paths stop it.
				this.aAmoebaSoundActivated = true;
				this.Sound.Play(eSoundElementDef.seAmoeba);
			}

			// Portal Init
			switch (this.Portal.Status)
			{
				// Portal transfers advance on every call, before the pause, death and time checks.
				// psGoIn becomes psGoOut once an entry side is known, and psGoOut tries to place
				// the carried element. Only one stage runs per call, so an exit comes at the
				// earliest one call after the switch.
				case ePortalStatusDef.psGoIn:
					this.fPortalIn();
					break;
				case ePortalStatusDef.psGoOut:
					this.fPortalOut();
					break;
			}

			// Score
			if (this.aDiamondCount >= this.Cave.Info.MinDiamondCount)
			{
				// Example: MinDiamondCount 10, DiamondValueMain 5 and DiamondValueSub 15. 12
				// diamonds give 10*5 + 2*15 = 80; 7 diamonds give 7*5 = 35.
				this.aScore = this.Cave.Info.MinDiamondCount * this.Cave.Info.DiamondValueMain + (this.aDiamondCount - this.Cave.Info.MinDiamondCount) * this.Cave.Info.DiamondValueSub;
			}
			else
			{
				this.aScore = this.aDiamondCount * this.Cave.Info.DiamondValueMain;
			}

			// Time -1
			if ((this.aTime > 0) && !this.aRockfordInOutbox && !this.aRockfordIsDead && !this.aPause)
			{
				// The timer stops while Rockford is dead, in the outbox or paused, and the > 0
				// test keeps it from going below zero.
				this.aTime -= 1;
			}

			// Timeout Sound
			if (this.aTime <= 90)
			{
				// Maps a multiple of ten from 90 to 10 onto slot 0 to 8. For example, aTime 70
				// gives slot 2, which plays seTimeout with index 2 once. Any other value leaves i
				// at -1.
				i = -1;
				switch (this.aTime)
				{
					case 90:
						i = 0;
						break;
					case 80:
						i = 1;
						break;
					case 70:
						i = 2;
						break;
					case 60:
						i = 3;
						break;
					case 50:
						i = 4;
						break;
					case 40:
						i = 5;
						break;
					case 30:
						i = 6;
						break;
					case 20:
						i = 7;
						break;
					case 10:
						i = 8;
						break;
				}
				if (i != -1)
				{
					if (!this.aTimeoutPlayed[i])
					{
						this.aTimeoutPlayed[i] = true;
						this.Sound.Play(eSoundElementDef.seTimeout, i);
					}
				}
			}

			// Process
			if (
			  !this.aRockfordInOutbox &&
			  !this.aRockfordIsDead &&
			  (this.aTime != 0)
			)
			{
				// Process ! :-))

				if (this.aPause)
				{
					// A paused call ends here, after animations and sounds were updated but before
					// any element acts. The keys survive for the next unpaused cycle.
					return;
				}

				// Cleared before the scan and ORed by each fAmoeba call. After the scan, it tells
				// whether any amoeba cell had an empty or dirt neighbour.
				this.aAmoebaCanExpand = false;

				// First scan: row-major over every cell not yet Processed. An element that moves
				// down or right is Processed at its new cell, so the scan does not handle it again
				// when it gets there.
				for (Y = 0; Y < this.Cave.SizeY; Y++)
				{
					for (X = 0; X < this.Cave.SizeX; X++)
					{
						if (!this.Cave.Cell[X, Y].Processed)
						{
							switch (this.Cave.Cell[X, Y].ElementType)
							{
								case eElementTypeDef.etInbox:
									this.fInbox(X, Y);
									break;
								case eElementTypeDef.etExpandWall:
									this.fExpandWall(X, Y);
									break;
								case eElementTypeDef.etBoulder:
									this.fBoulderOrDiamond(X, Y, eElementTypeDef.etBoulder);
									break;
								case eElementTypeDef.etDiamond:
									this.fBoulderOrDiamond(X, Y, eElementTypeDef.etDiamond);
									break;
								case eElementTypeDef.etFirefly:
									this.fFireflyOrButterfly_v2(X, Y, eElementTypeDef.etFirefly);
									break;
								case eElementTypeDef.etButterfly:
									this.fFireflyOrButterfly_v2(X, Y, eElementTypeDef.etButterfly);
									break;
								case eElementTypeDef.etAmoeba:
									this.fAmoeba(X, Y);
									break;
							}
						}
					}
				}

				// No amoeba could grow this cycle, so from now on the scan turns amoeba into
				// diamonds. This also fires when the cave has no amoeba at all; there are then no
				// cells to change.
				if (!this.aAmoebaTransform && !this.aAmoebaCanExpand)
				{
					this.aAmoebaTransformElement = eElementTypeDef.etDiamond;
					this.aAmoebaTransform = true;
					this.Sound.Stop(eSoundElementDef.seAmoeba);
				}

				// Run Keyboard or Record
				if (this.Cave.Info.WaitingForRockford < 0)
				{
					// Demo input applies only after the inbox countdown. Playback overwrites all
					// six key fields through out parameters; otherwise the current keys are
					// recorded.
					if (this.aDemoMode)
					{
						this.Cave.Demo.Play(out this.kLeft, out this.kRight, out this.kUp, out this.kDown, out this.kControl, out this.kShift);
					}
					else
					{
						this.Cave.Demo.Record(this.kLeft, this.kRight, this.kUp, this.kDown, this.kControl, this.kShift);
					}
				}

				// The second scan runs after every other element has acted, so Rockford responds
				// to the cave after this cycle's falls and creature moves.
				this.bUpdateKeyboardDisabled = true;

				for (Y = 0; Y < this.Cave.SizeY; Y++)
				{
					for (X = 0; X < this.Cave.SizeX; X++)
					{
						if
						(
						  !this.Cave.Cell[X, Y].Processed &&
						  (this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etRockford)
						)
						{
							// Only the tracked Rockford acts. A Rockford cell Rockford stepped
							// into this cycle is already Processed and is skipped too.
							if ((X != this.RockfordX) || (Y != this.RockfordY))
							{
								continue;
							}
							this.fRockford(X, Y);
						}
					}
				}

				// Key updates are accepted again once Rockford has acted.
				this.bUpdateKeyboardDisabled = false;
				
				// Keys are used up once per processed cycle. A held key must be reported through
				// SetKeyboard again before the next call to keep acting.
				this.kShift = this.kControl = this.kDown = this.kUp = this.kRight = this.kLeft = false;
			}
		}

		/// <summary>
		/// Stores the six keys for the next processed cycle. Calls are dropped while Rockford is in
		/// the outbox, in demo mode, during the inbox countdown, and during the Rockford scan. The
		/// last accepted call before a cycle wins, including releases.
		/// </summary>
		public void SetKeyboard(bool Left, bool Right, bool Up, bool Down, bool Control, bool Shift)
		{
			if (
			  !this.aRockfordInOutbox &&
			  !this.aDemoMode &&
			  (this.Cave.Info.WaitingForRockford < 0) &&
			  !this.bUpdateKeyboardDisabled
			)
			{
				this.kDown = Down;
				this.kLeft = Left;
				this.kRight = Right;
				this.kUp = Up;
				this.kControl = Control;
				this.kShift = Shift;
			}
		}

		/// <summary>
		/// Runs the inbox countdown held in Cave.Info.WaitingForRockford, one step per processed
		/// cycle, and finally turns the inbox into Rockford.
		/// </summary>
		private void fInbox(int X, int Y)
		{
			// The countdown freezes while a fade is in progress.
			if (this.Fade.Status == eFadeStatusDef.fsInProgress)
			{
				return;
			}

			// Example starting at 2: two cycles show the waiting animation (2 to 1, then 1 to 0),
			// the next shows the explosion (0 to -1), and the one after that turns the cell into
			// Rockford.
			if (this.Cave.Info.WaitingForRockford > 0)
			{
				this.Cave.Cell[X, Y].AnimationA.AnimationID = eAnimationID.aWaitingForRockford;
				this.Cave.Info.WaitingForRockford -= 1;
			}
			else
			{
				if (this.Cave.Info.WaitingForRockford == 0)
				{
					this.Cave.Cell[X, Y].AnimationA.AnimationID = eAnimationID.aInboxExplosion;
					this.Cave.Info.WaitingForRockford -= 1;
				}
				else
				{
					if (this.Cave.Info.WaitingForRockford == -1)
					{
						// The cell is not marked Processed, so the Rockford scan later in the same
						// cycle can already move him. SetKeyboard accepts keys from here on,
						// because WaitingForRockford is below zero.
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etRockford;
						this.Cave.Cell[X, Y].AnimationA.AnimationID = eAnimationID.aRockford;
						this.RockfordX = X;
						this.RockfordY = Y;
						this.Sound.Play(eSoundElementDef.seInboxExplosion);
					}
				}
			}
		}

		/// <summary>
		/// Handles one Rockford turn from the current keys. With CTRL he acts on a neighbour from
		/// where he stands, pulls a boulder, or sets the orange portal end. With SHIFT he sets the
		/// blue end. Otherwise he walks, pushes a boulder or enters a portal. A step is not applied
		/// to RockfordX/Y here; it is left in NextRockfordX/Y and RockfordMoveDirection.
		/// </summary>
		private void fRockford(int X, int Y)
		{
			bool bFlag;
			eAnimationID AnimationID = eAnimationID.aRockford;
			eAnimationID SpaceAnimationID;
			eMoveDirection MoveDirectionNow = eMoveDirection.mdNone;
			int i, j;

			// Reset so that only a successful step in this call leaves a direction for NextCycle
			// to commit.
			this.RockfordMoveDirection = eMoveDirection.mdNone;

			// Only one direction is used, with priority left, right, up, down; holding left and up
			// together moves left. i and j are the column and row steps toward the target.
			i = j = 0;
			// key pushed ?
			if (this.kLeft)
			{
				i = -1;
				j = 0;
				MoveDirectionNow = eMoveDirection.mdLeft;
			}
			else
				if (this.kRight)
				{
					i = 1;
					j = 0;
					MoveDirectionNow = eMoveDirection.mdRight;
				}
				else
					if (this.kUp)
					{
						i = 0;
						j = -1;
						MoveDirectionNow = eMoveDirection.mdUp;
					}
					else
						if (this.kDown)
						{
							i = 0;
							j = 1;
							MoveDirectionNow = eMoveDirection.mdDown;
						}

			// Horizontal keys face that way; vertical keys reuse the last horizontal facing.
			switch (MoveDirectionNow)
			{
				case eMoveDirection.mdLeft:
					AnimationID = eAnimationID.aRockfordMoveLeft;
					break;
				case eMoveDirection.mdRight:
					AnimationID = eAnimationID.aRockfordMoveRight;
					break;

				case eMoveDirection.mdDown:
				case eMoveDirection.mdUp:
					switch (this.RockfordMoveDirectionPrevious)
					{
						case eMoveDirection.mdLeft:
							AnimationID = eAnimationID.aRockfordMoveLeft;
							break;
						case eMoveDirection.mdRight:
							AnimationID = eAnimationID.aRockfordMoveRight;
							break;
					}
					break;
			}

			// bFlag first says whether the one-step target lies inside the grid. The branches
			// below reuse it to mean the move succeeded, and the check after them decides the
			// static pose.
			bFlag = ((X + i >= 0) && (X + i < this.Cave.SizeX) && (Y + j >= 0) && (Y + j < this.Cave.SizeY));

			if (bFlag && (MoveDirectionNow != eMoveDirection.mdNone))
			{
				// key CTRL
				if (this.kControl)
				{
					// select
					if
					(
					  this.kLeft &&
					  (this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etDiamond) &&
					  !this.Cave.Cell[X - 1, Y].Moveing
					)
					{
						// select Left
						this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X - 1, Y].Used = true;
						// Rockford stays in place: only his own cell is marked Processed and no
						// next position is set, so the diamond is collected from a distance. A
						// falling diamond (Moveing) cannot be snapped.
						this.Cave.Cell[X, Y].Processed = true;
						// visible
						this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
						this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aDiamond, eAnimationType.atMoveOutToRight);
						// variable
						this.aDiamondCount += 1;
						this.Sound.Play(eSoundElementDef.seDiamondGet);
					}
					else
						if (
						  this.kRight &&
						  (this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etDiamond) &&
						  !this.Cave.Cell[X + 1, Y].Moveing
						)
						{
							// select Right
							this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etEmptySpace;
							this.Cave.Cell[X + 1, Y].Used = true;
							this.Cave.Cell[X, Y].Processed = true;
							// visible
							this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
							this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aDiamond, eAnimationType.atMoveOutToLeft);
							// variable
							this.aDiamondCount += 1;
							this.Sound.Play(eSoundElementDef.seDiamondGet);
						}
						else
							if (
							  this.kDown &&
							  (this.Cave.Cell[X, Y + 1].ElementType == eElementTypeDef.etDiamond) &&
							  !this.Cave.Cell[X, Y + 1].Moveing
							)
							{
								// select Down
								this.Cave.Cell[X, Y + 1].ElementType = eElementTypeDef.etEmptySpace;
								this.Cave.Cell[X, Y + 1].Used = true;
								this.Cave.Cell[X, Y].Processed = true;
								// visible
								this.Cave.Cell[X, Y + 1].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromDown);
								this.Cave.Cell[X, Y + 1].AnimationB.Set(eAnimationID.aDiamond, eAnimationType.atMoveOutToUp);
								// variable
								this.aDiamondCount += 1;
								this.Sound.Play(eSoundElementDef.seDiamondGet);
							}
							else
								if (
								  this.kUp &&
								  (this.Cave.Cell[X, Y - 1].ElementType == eElementTypeDef.etDiamond) &&
								  !this.Cave.Cell[X, Y - 1].Moveing
								)
								{
									// select Up
									this.Cave.Cell[X, Y - 1].ElementType = eElementTypeDef.etEmptySpace;
									this.Cave.Cell[X, Y - 1].Used = true;
									this.Cave.Cell[X, Y].Processed = true;
									// visible
									this.Cave.Cell[X, Y - 1].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
									this.Cave.Cell[X, Y - 1].AnimationB.Set(eAnimationID.aDiamond, eAnimationType.atMoveOutToDown);
									// variable
									this.aDiamondCount += 1;
									this.Sound.Play(eSoundElementDef.seDiamondGet);
								}
								else
									// remove
									if (
									  this.kLeft &&
									  (this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etDirt)
									)
									{
										// remove Left
										this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etEmptySpace;
										// Dirt is removed from a distance the same way. No Moveing
										// check applies here, and no diamond is counted.
										this.Cave.Cell[X - 1, Y].Used = true;
										this.Cave.Cell[X, Y].Processed = true;
										// visible
										this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
										this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aDirt, eAnimationType.atFillOutToLeft);
										this.Sound.Play(eSoundElementDef.seRockfordMove);
									}
									else
										if (
										  this.kRight &&
										  (this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etDirt)
										)
										{
											// remove Right
											this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etEmptySpace;
											this.Cave.Cell[X + 1, Y].Used = true;
											this.Cave.Cell[X, Y].Processed = true;
											// visible
											this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
											this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aDirt, eAnimationType.atFillOutToRight);
											this.Sound.Play(eSoundElementDef.seRockfordMove);
										}
										else
											if (
											  this.kDown &&
											  (this.Cave.Cell[X, Y + 1].ElementType == eElementTypeDef.etDirt)
											)
											{
												// remove Down
												this.Cave.Cell[X, Y + 1].ElementType = eElementTypeDef.etEmptySpace;
												this.Cave.Cell[X, Y + 1].Used = true;
												this.Cave.Cell[X, Y].Processed = true;
												// visible
												this.Cave.Cell[X, Y + 1].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
												this.Cave.Cell[X, Y + 1].AnimationB.Set(eAnimationID.aDirt, eAnimationType.atFillOutToDown);
												this.Sound.Play(eSoundElementDef.seRockfordMove);
											}
											else
												if (
												  this.kUp &&
												  (this.Cave.Cell[X, Y - 1].ElementType == eElementTypeDef.etDirt)
												)
												{
													// remove Up
													this.Cave.Cell[X, Y - 1].ElementType = eElementTypeDef.etEmptySpace;
													this.Cave.Cell[X, Y - 1].Used = true;
													this.Cave.Cell[X, Y].Processed = true;
													// visible
													this.Cave.Cell[X, Y - 1].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromDown);
													this.Cave.Cell[X, Y - 1].AnimationB.Set(eAnimationID.aDirt, eAnimationType.atFillOutToUp);
													this.Sound.Play(eSoundElementDef.seRockfordMove);
												}
												else
													// move boulder
													if (
													  this.kLeft &&
													  (this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etBoulder) &&
													  !this.Cave.Cell[X - 1, Y].Moveing
													)
													{
														// With CTRL, a resting boulder is pushed one cell
														// while Rockford stays put. The landing cell must be
														// empty and not Used, so it cannot be a cell emptied
														// this cycle.
														if ((this.Cave.Cell[X - 2, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X - 2, Y].Used)
														{
															// move Boulder
															this.Cave.Cell[X, Y].Processed = true;
															this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etEmptySpace;
															this.Cave.Cell[X - 1, Y].Used = true;
															this.Cave.Cell[X - 2, Y].ElementType = eElementTypeDef.etBoulder;
															this.Cave.Cell[X - 2, Y].Processed = true;
															// visible
															this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
															this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToLeft);
															this.Cave.Cell[X - 2, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromRight);
															this.Cave.Cell[X - 2, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToLeft);
															this.Sound.Play(eSoundElementDef.seBoulder);
														}
														else
															if (
															  (this.Cave.Cell[X - 2, Y].ElementType == eElementTypeDef.etPortal) &&
															  (this.Portal.Status == ePortalStatusDef.psNone)
															)
															{
																// Portal.Init decides whether the boulder can enter.
																// Only on psGoIn is the boulder's cell emptied, and
																// the boulder animation is stored for both portal
																// ends.
																if (this.Portal.Init(X - 2, Y, eMoveDirection.mdLeft, eElementTypeDef.etBoulder) == ePortalStatusDef.psGoIn)
																{
																	// move Left Boulder into Portal In
																	this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etEmptySpace;
																	this.Cave.Cell[X - 1, Y].Used = true;
																	// visible
																	this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
																	this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToLeft);
																	this.Portal.AnimationIDOut = this.Portal.AnimationIDIn = eAnimationID.aBoulder;
																	this.Sound.Play(eSoundElementDef.seBoulder);
																}
															}
													}
													else
													// move boulder
													if (
													  this.kRight &&
													  (this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etBoulder) &&
													  !this.Cave.Cell[X + 1, Y].Moveing
													)
													{
														if ((this.Cave.Cell[X + 2, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + 2, Y].Used)
														{
															// move Boulder
															this.Cave.Cell[X, Y].Processed = true;
															this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etEmptySpace;
															this.Cave.Cell[X + 1, Y].Used = true;
															this.Cave.Cell[X + 2, Y].ElementType = eElementTypeDef.etBoulder;
															this.Cave.Cell[X + 2, Y].Processed = true;
															// visible
															this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
															this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToRight);
															this.Cave.Cell[X + 2, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromLeft);
															this.Cave.Cell[X + 2, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToRight);
															this.Sound.Play(eSoundElementDef.seBoulder);
														}
														else
															if (
															  (this.Cave.Cell[X + 2, Y].ElementType == eElementTypeDef.etPortal) &&
															  (this.Portal.Status == ePortalStatusDef.psNone)
															)
															{
																if (this.Portal.Init(X + 2, Y, eMoveDirection.mdRight, eElementTypeDef.etBoulder) == ePortalStatusDef.psGoIn)
																{
																	// move Right Boulder into Portal In
																	this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etEmptySpace;
																	this.Cave.Cell[X + 1, Y].Used = true;
																	// visible
																	this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
																	this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToRight);
																	this.Portal.AnimationIDOut = this.Portal.AnimationIDIn = eAnimationID.aBoulder;
																	this.Sound.Play(eSoundElementDef.seBoulder);
																}
															}
													}
													else
													// move boulder and go
													if (
													  this.kLeft &&
													  (this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etBoulder) &&
													  !this.Cave.Cell[X + 1, Y].Moveing
													)
													{
														// Pull: the left key with a resting boulder on the
														// right. Rockford steps left onto an empty unused
														// cell, dirt, or a resting diamond, and the boulder
														// follows into his old cell. With Rockford at X=5,
														// he goes to 4, the boulder goes from 6 to 5, and
														// cell 6 ends empty and Used.
														bFlag = ((this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X - 1, Y].Used) ||
																(this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etDirt) ||
																((this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etDiamond) && !this.Cave.Cell[X - 1, Y].Moveing);
														if (bFlag)
														{
															eAnimationID LeftSpaceAnimationID = eAnimationID.aEmptySpace;
															switch (this.Cave.Cell[X - 1, Y].ElementType)
															{
																case eElementTypeDef.etEmptySpace:
																	LeftSpaceAnimationID = eAnimationID.aEmptySpace;
																	break;
																case eElementTypeDef.etDirt:
																	LeftSpaceAnimationID = eAnimationID.aDirt;
																	break;
																case eElementTypeDef.etDiamond:
																	LeftSpaceAnimationID = eAnimationID.aDiamond;
																	break;
															}
															if (this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etDiamond)
															{
																this.aDiamondCount += 1;
															}
															// real
															this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etRockford;
															// Both Rockford's new cell and the boulder's new
															// cell are marked Processed; the emptied boulder
															// cell is marked Used.
															this.Cave.Cell[X - 1, Y].Processed = true;
															this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etBoulder;
															this.Cave.Cell[X, Y].Processed = true;
															this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etEmptySpace;
															this.Cave.Cell[X + 1, Y].Used = true;
															// visible
															this.Cave.Cell[X - 1, Y].AnimationA.Set(LeftSpaceAnimationID, eAnimationType.atFillOutToLeft);
															this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aRockfordMoveLeft, eAnimationType.atMoveInFromRight);
															this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aRockfordMoveLeft, eAnimationType.atMoveOutToLeft);
															this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromRight);
															this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToLeft);
															this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
															// keyboard
															this.NextRockfordX = X - 1;
															// Like a plain step, the pull is committed to
															// RockfordX/Y at the start of the next cycle.
															this.NextRockfordY = Y;
															this.RockfordMoveDirection = eMoveDirection.mdLeft;
															this.Sound.Play(eSoundElementDef.seBoulder);
														}
													}
													else
													// move boulder and go
													if (
													  this.kRight &&
													  (this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etBoulder) &&
													  !this.Cave.Cell[X - 1, Y].Moveing
													)
													{
														// Mirror of the left pull: the right key with a
														// resting boulder on the left, stepping right.
														bFlag = ((this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + 1, Y].Used) ||
																(this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etDirt) ||
																((this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etDiamond) && !this.Cave.Cell[X + 1, Y].Moveing);
														if (bFlag)
														{
															eAnimationID RightSpaceAnimationID = eAnimationID.aEmptySpace;
															switch (this.Cave.Cell[X + 1, Y].ElementType)
															{
																case eElementTypeDef.etEmptySpace:
																	RightSpaceAnimationID = eAnimationID.aEmptySpace;
																	break;
																case eElementTypeDef.etDirt:
																	RightSpaceAnimationID = eAnimationID.aDirt;
																	break;
																case eElementTypeDef.etDiamond:
																	RightSpaceAnimationID = eAnimationID.aDiamond;
																	break;
															}
															if (this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etDiamond)
															{
																this.aDiamondCount += 1;
															}
															// real
															this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etRockford;
															this.Cave.Cell[X + 1, Y].Processed = true;
															this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etBoulder;
															this.Cave.Cell[X, Y].Processed = true;
															this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etEmptySpace;
															this.Cave.Cell[X - 1, Y].Used = true;
															// visible
															this.Cave.Cell[X + 1, Y].AnimationA.Set(RightSpaceAnimationID, eAnimationType.atFillOutToRight);
															this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aRockfordMoveRight, eAnimationType.atMoveInFromLeft);
															this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aRockfordMoveRight, eAnimationType.atMoveOutToRight);
															this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromLeft);
															this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToRight);
															this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
															// keyboard
															this.NextRockfordX = X + 1;
															this.NextRockfordY = Y;
															this.RockfordMoveDirection = eMoveDirection.mdRight;
															this.Sound.Play(eSoundElementDef.seBoulder);
														}
													}
													else
														if
														(
														  (this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etPortal)
														)
														{
															//Portal Orange
															ePortalSide Side = this.Portal.Check(X + i, Y + j, MoveDirectionNow);
															// Portal.Check gives the side of the portal cell met
															// from this direction. psNone leaves the orange end
															// where it was.
															if (Side != ePortalSide.psNone)
															{
																this.Portal.Orange.Set(X + i, Y + j, Side);
															}
															// Rockford's turn is used up even when no side was
															// found.
															this.Cave.Cell[X, Y].Processed = true;
														}
				}
				else
					//is SHIFT active
					if (this.kShift)
					{
						// SHIFT with a direction toward a portal cell sets the blue end the same
						// way; toward anything else it does nothing.
						if
						(
						  (this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etPortal)
						)
						{
							//Portal Blue
							ePortalSide Side = this.Portal.Check(X + i, Y + j, MoveDirectionNow);
							if (Side != ePortalSide.psNone)
							{
								this.Portal.Blue.Set(X + i, Y + j, Side);
							}
							this.Cave.Cell[X, Y].Processed = true;
						}

					}
					else // neither CTRL nor SHIFT
					{
						// A plain left or right into a resting boulder pushes it. j is 0 here,
						// because a horizontal key won the priority.
						if (
						  (this.kLeft || this.kRight) &&
						  (this.Cave.Cell[X + i, Y].ElementType == eElementTypeDef.etBoulder) &&
						  !this.Cave.Cell[X + i, Y].Moveing
						)
						{
							// move Boulder Left ,Right
							bFlag = false;
							// Example with i = 1 and Rockford at X=5: the boulder moves from 6 to
							// 7 and Rockford from 5 to 6, provided cell 7 is empty and not Used.
							if ((this.Cave.Cell[X + i * 2, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + i * 2, Y].Used)
							{
								bFlag = true;
								this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
								this.Cave.Cell[X, Y].Used = true;
								this.Cave.Cell[X + i, Y].ElementType = eElementTypeDef.etRockford;
								this.Cave.Cell[X + i, Y].Processed = true;
								this.Cave.Cell[X + i * 2, Y].ElementType = eElementTypeDef.etBoulder;
								this.Cave.Cell[X + i * 2, Y].Processed = true;
								// Each of the three cells gets an incoming and an outgoing layer,
								// so the step and the push animate together.
								switch (MoveDirectionNow)
								{
									case eMoveDirection.mdRight:
										this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveOutToRight);
										this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
										this.Cave.Cell[X + i, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromLeft);
										this.Cave.Cell[X + i, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToRight);
										this.Cave.Cell[X + i * 2, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromLeft);
										this.Cave.Cell[X + i * 2, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToRight);
										break;
									case eMoveDirection.mdLeft:
										this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
										this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToLeft);
										this.Cave.Cell[X + i, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromRight);
										this.Cave.Cell[X + i, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToLeft);
										this.Cave.Cell[X + i * 2, Y].AnimationA.Set(eAnimationID.aBoulder, eAnimationType.atMoveInFromRight);
										this.Cave.Cell[X + i * 2, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToLeft);
										break;
								}
								this.NextRockfordX = X + i;
								this.NextRockfordY = Y + j;
								this.RockfordMoveDirection = MoveDirectionNow;
								this.Sound.Play(eSoundElementDef.seBoulder);
							}
							else
								if (
								  (this.Cave.Cell[X + i * 2, Y].ElementType == eElementTypeDef.etPortal) &&
								  (this.Portal.Status == ePortalStatusDef.psNone)
								)
								{
									// select && go
									if (this.Portal.Init(X + i * 2, Y, MoveDirectionNow, eElementTypeDef.etBoulder) == ePortalStatusDef.psGoIn)
									{
										// Boulder go into Portal!
										this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
										// The boulder goes into the portal two cells away, and
										// Rockford takes its old cell.
										this.Cave.Cell[X, Y].Used = true;
										this.Cave.Cell[X + i, Y].ElementType = eElementTypeDef.etRockford;
										this.Cave.Cell[X + i, Y].Processed = true;
										switch (MoveDirectionNow)
										{
											case eMoveDirection.mdRight:
												this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
												this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aRockford, eAnimationType.atMoveOutToRight);
												this.Cave.Cell[X + i, Y].AnimationA.Set(eAnimationID.aRockford, eAnimationType.atMoveInFromLeft);
												this.Cave.Cell[X + i, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToRight);
												break;
											case eMoveDirection.mdLeft:
												this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
												this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aRockford, eAnimationType.atMoveOutToLeft);
												this.Cave.Cell[X + i, Y].AnimationA.Set(eAnimationID.aRockford, eAnimationType.atMoveInFromRight);
												this.Cave.Cell[X + i, Y].AnimationB.Set(eAnimationID.aBoulder, eAnimationType.atMoveOutToLeft);
												break;
										}
										// Both portal ends show the boulder while it is in
										// transit.
										this.Portal.AnimationIDOut = this.Portal.AnimationIDIn = eAnimationID.aBoulder;
										this.NextRockfordX = X + i;
										this.NextRockfordY = Y;
										this.RockfordMoveDirection = MoveDirectionNow;
										this.Sound.Play(eSoundElementDef.seBoulder);
									}
								}
						}
						else
							if (
							  (this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etPortal)
							)
							{
								//Portal Go In
								if (this.Portal.Status == ePortalStatusDef.psNone)
								{
									bFlag = false;
									// Rockford himself enters. Portal.In is read only after Init
									// returns psGoIn; its cell is emptied and marked Used.
									// RockfordX/Y stay unchanged until fPortalOut places him, so
									// meanwhile the Rockford scan finds no Rockford at the tracked
									// cell.
									if (this.Portal.Init(X + i, Y + j, MoveDirectionNow, eElementTypeDef.etRockford) == ePortalStatusDef.psGoIn)
									{
										this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].ElementType = eElementTypeDef.etEmptySpace; // unuse
										this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].Used = true;
										this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].AnimationA.Set(eAnimationID.aEmptySpace, this.Portal.In.FillIn); // visible
										this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].AnimationB.Set(AnimationID, this.Portal.In.MoveOut); // visible
										// The portal keeps Rockford's facing animation, so he
										// reappears with it.
										this.Portal.AnimationIDOut = this.Portal.AnimationIDIn = AnimationID;
										bFlag = true;
									}
								}
							}
							else // Go Right, Left, Up, Down Process
							{
								// Plain step. Only empty space, dirt, diamonds and the outbox can
								// be entered.
								eSoundElementDef SoundElementID = eSoundElementDef.seNone;
								// A cell emptied this cycle (Used) cannot be entered even when it
								// is empty.
								bFlag = !this.Cave.Cell[X + i, Y + j].Used;
								switch (this.Cave.Cell[X + i, Y + j].ElementType)
								{
									case eElementTypeDef.etEmptySpace:
										SpaceAnimationID = eAnimationID.aEmptySpace;
										SoundElementID = eSoundElementDef.seRockfordMove;
										break;
									case eElementTypeDef.etDirt:
										SpaceAnimationID = eAnimationID.aDirt;
										SoundElementID = eSoundElementDef.seRockfordMove;
										break;
									case eElementTypeDef.etDiamond:
										SpaceAnimationID = eAnimationID.aDiamond;
										SoundElementID = eSoundElementDef.seDiamondGet;
										break;
									case eElementTypeDef.etOutbox:
										SpaceAnimationID = eAnimationID.aOutboxActive;
										break;

									// Walls, boulders, creatures and every other type block the
									// step.
									default:
										bFlag = false;
										SpaceAnimationID = eAnimationID.aNone;
										break;
								}

								// A falling diamond cannot be collected by walking into it.
								if ((this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etDiamond) && this.Cave.Cell[X + i, Y + j].Moveing)
								{
									bFlag = false;
								}
								// A closed outbox blocks like a wall.
								if ((this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etOutbox) && !this.aOutboxActive)
								{
									bFlag = false;
								}

								if (bFlag)
								{
									if (this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etDiamond)
									{
										this.aDiamondCount += 1;
									}
									// Entering the open outbox halts the timer, element processing
									// and keyboard input from the next call on.
									if (this.Cave.Cell[X + i, Y + j].ElementType == eElementTypeDef.etOutbox)
									{
										// Rock go in The outbox 
										this.aRockfordInOutbox = true;
									}
									// real
									this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
									// The old cell is emptied, marked Used so nothing slides in
									// behind him this cycle, and marked Processed.
									this.Cave.Cell[X, Y].Used = true;
									this.Cave.Cell[X, Y].Processed = true;
									this.Cave.Cell[X + i, Y + j].ElementType = eElementTypeDef.etRockford;
									// Rockford's new cell is marked Processed, so the scan does
									// not move him again when it reaches that cell after a right
									// or down step.
									this.Cave.Cell[X + i, Y + j].Processed = true;
									// visible
									switch (MoveDirectionNow)
									{
										case eMoveDirection.mdRight:
											this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveOutToRight);
											this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
											this.Cave.Cell[X + i, Y + j].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromLeft);
											this.Cave.Cell[X + i, Y + j].AnimationB.Set(SpaceAnimationID, eAnimationType.atFillOutToRight);
											break;
										case eMoveDirection.mdLeft:
											this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveOutToLeft);
											this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
											this.Cave.Cell[X + i, Y + j].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromRight);
											this.Cave.Cell[X + i, Y + j].AnimationB.Set(SpaceAnimationID, eAnimationType.atFillOutToLeft);
											break;
										case eMoveDirection.mdUp:
											this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveOutToUp);
											this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromDown);
											this.Cave.Cell[X + i, Y + j].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromDown);
											this.Cave.Cell[X + i, Y + j].AnimationB.Set(SpaceAnimationID, eAnimationType.atFillOutToUp);
											break;
										case eMoveDirection.mdDown:
											this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveOutToDown);
											this.Cave.Cell[X, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
											this.Cave.Cell[X + i, Y + j].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromUp);
											this.Cave.Cell[X + i, Y + j].AnimationB.Set(SpaceAnimationID, eAnimationType.atFillOutToDown);
											break;
									}
									// keyboard
									this.NextRockfordX = X + i;
									// Committed to RockfordX/Y at the start of the next NextCycle.
									this.NextRockfordY = Y + j;
									this.RockfordMoveDirection = MoveDirectionNow;
									// sound
									if (SoundElementID != eSoundElementDef.seNone)
									{
										this.Sound.Play(SoundElementID);
									}
								} //bFlag
							} //else Go Right, Left, Up, Down ...
					}
			}

			// bFlag is false here when the key pointed off the grid, or a plain step, push or pull
			// was blocked. Rockford then keeps his cell, marked Processed, in a static pose facing
			// the key. The type check skips cells he already left.
			if (!bFlag)
			{
				if ((this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etRockford) && (MoveDirectionNow != eMoveDirection.mdNone))
				{
					this.Cave.Cell[X, Y].Processed = true;
					this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atStatic);
					this.Cave.Cell[X, Y].AnimationB.None();
				}
			}
		}

		/// <summary>
		/// Turns the center cell and its eligible neighbours in the 3x3 block into NewElementType:
		/// empty space for a firefly or for an object landing on Rockford or a firefly, diamonds
		/// for a butterfly. Each changed cell is marked Used and Processed, so nothing enters or
		/// acts on it for the rest of the cycle.
		/// </summary>
		private void fExplosion(int X, int Y, eElementTypeDef NewElementType)
		{
			eAnimationID AnimationID;
			int i, x, y;

			// Empty space uses explosion animation A and diamonds use B; any other type gets
			// aNone.
			switch (NewElementType)
			{
				case eElementTypeDef.etEmptySpace:
					AnimationID = eAnimationID.aExplosionA;
					break;
				case eElementTypeDef.etDiamond:
					AnimationID = eAnimationID.aExplosionB;
					break;
				default:
					AnimationID = eAnimationID.aNone;
					break;
			}

			// The center is replaced whatever it holds; a Rockford center marks him dead.
			if (this.Cave.Cell[X, Y].ElementType == eElementTypeDef.etRockford)
			{
				this.aRockfordIsDead = true;
			}
			this.Cave.Cell[X, Y].ElementType = NewElementType;
			this.Cave.Cell[X, Y].Used = true;
			this.Cave.Cell[X, Y].Processed = true;
			this.Cave.Cell[X, Y].AnimationA.Set(AnimationID, eAnimationType.atStatic);
			this.Cave.Cell[X, Y].AnimationB.None();

			for (i = 0; i < this.Box8.Length; i++)
			{
				x = X + this.Box8[i].DX;
				y = Y + this.Box8[i].DY;
				// Only the listed types are replaced. An inbox, outbox or portal in the ring
				// survives, as does any other unlisted type.
				switch (this.Cave.Cell[x, y].ElementType)
				{
					case eElementTypeDef.etEmptySpace:
					case eElementTypeDef.etDirt:
					case eElementTypeDef.etWall:
					case eElementTypeDef.etMagicWall:
					case eElementTypeDef.etExpandWall:
					case eElementTypeDef.etBoulder:
					case eElementTypeDef.etDiamond:
					case eElementTypeDef.etFirefly:
					case eElementTypeDef.etButterfly:
					case eElementTypeDef.etAmoeba:
					case eElementTypeDef.etSlime:
					case eElementTypeDef.etRockford:
						if (this.Cave.Cell[x, y].ElementType == eElementTypeDef.etRockford)
						{
							this.aRockfordIsDead = true;
						}
						this.Cave.Cell[x, y].ElementType = NewElementType;
						this.Cave.Cell[x, y].Used = true;
						this.Cave.Cell[x, y].Processed = true;
						this.Cave.Cell[x, y].AnimationA.Set(AnimationID, eAnimationType.atStatic);
						this.Cave.Cell[x, y].AnimationB.None();
						break;
				}
			}
			// One explosion sound per blast, however many cells changed.
			this.Sound.Play(eSoundElementDef.seExplosion);
		}

		/// <summary>
		/// Moves one boulder or diamond: it falls into an empty cell below, rolls off a wall,
		/// boulder or diamond, passes through slime, crushes fireflies, butterflies or Rockford,
		/// goes through a magic wall, or enters a portal. Moveing on a cell means the object there
		/// fell this cycle; it is read on the next cycle to tell a landing from a resting object.
		/// </summary>
		private void fBoulderOrDiamond(int X, int Y, eElementTypeDef ElementType)
		{
			eAnimationID AnimationID;
			eSoundElementDef SoundElementID = eSoundElementDef.seNone;
			// bMoveIn is read before Moveing is cleared. For example, a boulder that fell last
			// cycle and now meets Rockford below explodes, while a boulder already resting on him
			// does nothing.
			bool bMoveIn = this.Cave.Cell[X, Y].Moveing;

			this.Cave.Cell[X, Y].Moveing = false;

			bool bFlag;
			eAnimationID BrickAnimationID;
			eElementTypeDef BrickElementType;

			// Each kind has its own landing sound, used only when bMoveIn is true.
			switch (ElementType)
			{
				case eElementTypeDef.etBoulder:
					AnimationID = eAnimationID.aBoulder;
					SoundElementID = eSoundElementDef.seBoulder;
					break;
				case eElementTypeDef.etDiamond:
					AnimationID = eAnimationID.aDiamond;
					SoundElementID = eSoundElementDef.seDiamond;
					break;

				default:
					AnimationID = eAnimationID.aNone;
					break;
			}

			switch (this.Cave.Cell[X, Y + 1].ElementType)
			{
				case eElementTypeDef.etEmptySpace:
					// A cell emptied this cycle below the object is not entered, so the object
					// waits a cycle.
					if (!this.Cave.Cell[X, Y + 1].Used)
					{
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X, Y].Used = true;
						this.Cave.Cell[X, Y + 1].ElementType = ElementType;
						this.Cave.Cell[X, Y + 1].Processed = true;
						// Marking the new cell Moveing makes the next cycle treat any contact
						// below it as a landing.
						this.Cave.Cell[X, Y + 1].Moveing = true;
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
						this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToDown);
						this.Cave.Cell[X, Y + 1].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromUp);
						this.Cave.Cell[X, Y + 1].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToDown);
					}
					break;
				case eElementTypeDef.etWall:
				case eElementTypeDef.etBoulder:
				case eElementTypeDef.etDiamond:
					// Rolling right is tried first. It needs the right cell empty and not Used,
					// and the lower-right cell empty, so the object can fall on a later cycle.
					bFlag = ((this.Cave.Cell[X + 1, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + 1, Y].Used) &&
						(this.Cave.Cell[X + 1, Y + 1].ElementType == eElementTypeDef.etEmptySpace);
					if (bFlag)
					{
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X, Y].Used = true;
						this.Cave.Cell[X + 1, Y].ElementType = ElementType;
						this.Cave.Cell[X + 1, Y].Processed = true;
						this.Cave.Cell[X + 1, Y].Moveing = true;
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromLeft);
						this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToRight);
						this.Cave.Cell[X + 1, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromLeft);
						this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToRight);
					}
					else
					{
						// If rolling right fails, the same test is made on the left. With both
						// sides blocked, the object stays and its Moveing stays cleared.
						bFlag = ((this.Cave.Cell[X - 1, Y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X - 1, Y].Used) &&
							(this.Cave.Cell[X - 1, Y + 1].ElementType == eElementTypeDef.etEmptySpace);
						if (bFlag)
						{
							this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
							this.Cave.Cell[X, Y].Used = true;
							this.Cave.Cell[X - 1, Y].ElementType = ElementType;
							this.Cave.Cell[X - 1, Y].Processed = true;
							this.Cave.Cell[X - 1, Y].Moveing = true;
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromRight);
							this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToLeft);
							this.Cave.Cell[X - 1, Y].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromRight);
							this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToLeft);
						}
					}
					// The landing sound plays when a falling object stops or rolls; a resting
					// object that rolls makes no sound.
					if (bMoveIn)
					{
						this.Sound.Play(SoundElementID);
					}
					break;
				case eElementTypeDef.etSlime:
					// Slime lets the object drop two rows, into the cell below the slime, when
					// that cell is empty and not Used and the random draw returns 0.
					if ((this.Cave.Cell[X, Y + 2].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X, Y + 2].Used)
					{
						bFlag = this.eRandom.Number(this.Cave.Info.SlimePermeability) == 0;
						if (bFlag)
						{
							this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
							this.Cave.Cell[X, Y].Used = true;
							this.Cave.Cell[X, Y + 2].ElementType = ElementType;
							this.Cave.Cell[X, Y + 2].Processed = true;
							this.Cave.Cell[X, Y + 2].Moveing = true;
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
							this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToDown);
							this.Cave.Cell[X, Y + 2].AnimationA.Set(AnimationID, eAnimationType.atMoveInFromUp);
							this.Cave.Cell[X, Y + 2].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToDown);
						}
					}
					if (bMoveIn)
					{
						this.Sound.Play(SoundElementID);
					}
					break;
				// Only a falling object crushes; one resting on Rockford or a firefly stays put.
				case eElementTypeDef.etFirefly:
				case eElementTypeDef.etRockford:
					if (bMoveIn)
					{
						this.fExplosion(X, Y + 1, eElementTypeDef.etEmptySpace);
					}
					break;
				case eElementTypeDef.etButterfly:
					if (bMoveIn)
					{
						// A butterfly hit by a falling object leaves a 3x3 block of diamonds.
						this.fExplosion(X, Y + 1, eElementTypeDef.etDiamond);
					}
					break;
				case eElementTypeDef.etMagicWall:
					if (bMoveIn)
					{
						// The first landing activates the wall unless its limit has already run
						// out.
						if (this.aMagicWallEnabled && !this.aMagicWallActive)
						{
							this.aMagicWallActive = true;
							this.Sound.Play(eSoundElementDef.seMagicWall);
						}
						// The object leaves its cell even when the wall is disabled or the cell
						// two rows down is taken; in those cases nothing appears below.
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X, Y].Used = true;
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, eAnimationType.atFillInFromUp);
						this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, eAnimationType.atMoveOutToDown);

						if (this.aMagicWallActive && ((this.Cave.Cell[X, Y + 2].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X, Y + 2].Used))
						{
							// An active wall swaps the kind: a boulder comes out as a diamond and
							// a diamond as a boulder.
							switch (ElementType)
							{
								case eElementTypeDef.etBoulder:
									BrickElementType = eElementTypeDef.etDiamond;
									BrickAnimationID = eAnimationID.aDiamond;
									break;
								case eElementTypeDef.etDiamond:
									BrickElementType = eElementTypeDef.etBoulder;
									BrickAnimationID = eAnimationID.aBoulder;
									break;
								default:
									BrickAnimationID = eAnimationID.aNone;
									BrickElementType = eElementTypeDef.etEmptySpace;
									break;
							}
							this.Cave.Cell[X, Y + 2].ElementType = BrickElementType;
							this.Cave.Cell[X, Y + 2].Processed = true;
							this.Cave.Cell[X, Y + 2].AnimationA.Set(BrickAnimationID, eAnimationType.atMoveInFromUp);
							this.Cave.Cell[X, Y + 2].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToDown);
						}
					}
					break;
				case eElementTypeDef.etPortal:
					// A portal below takes the object only when no transfer is under way and
					// Portal.Init accepts the downward entry.
					if (this.Portal.Status == ePortalStatusDef.psNone)
					{
						if (this.Portal.Init(X, Y + 1, eMoveDirection.mdDown, ElementType) == ePortalStatusDef.psGoIn)
						{
							this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace; // unuse
							this.Cave.Cell[X, Y].Used = true;
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Portal.In.FillIn); // visible
							this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Portal.In.MoveOut); // visible
							this.Portal.AnimationIDIn = this.Portal.AnimationIDOut = AnimationID;
						}
					}
					if (bMoveIn)
					{
						this.Sound.Play(SoundElementID);
					}
					break;
				// Any other type below stops the object; a landing plays the sound.
				default:
					if (bMoveIn)
					{
						this.Sound.Play(SoundElementID);
					}
					break;
			}
		}

		/// <summary>
		/// Same steps as fFireflyOrButterfly_v2, except that a blocked creature never enters a
		/// portal.
		/// </summary>
		private void fFireflyOrButterfly(int X, int Y, eElementTypeDef ElementType)
		{
			eAnimationID AnimationID;
			int Turn;
			int i, x, y;
			bool bExplosion = false;
			eElementTypeDef NewElementType = eElementTypeDef.etEmptySpace;

			switch (ElementType)
			{
				case eElementTypeDef.etButterfly:
					Turn = 1;
					AnimationID = eAnimationID.aButterfly;
					NewElementType = eElementTypeDef.etDiamond;
					break;

				case eElementTypeDef.etFirefly:
					Turn = -1;
					AnimationID = eAnimationID.aFirefly;
					NewElementType = eElementTypeDef.etEmptySpace; //N/A
					break;

				default:
					AnimationID = eAnimationID.aNone;
					Turn = 0; //N/A
					break;
			}

			for (i = 0; i < this.Box4.Length; i++)
			{
				x = this.Box4[i].DX;
				y = this.Box4[i].DY;
				switch (this.Cave.Cell[X + x, Y + y].ElementType)
				{
					case eElementTypeDef.etAmoeba:
					case eElementTypeDef.etRockford:
						bExplosion = true;
						this.fExplosion(X, Y, NewElementType);
						break;
				}
				if (bExplosion)
				{
					break;
				}
			}
			if (bExplosion)
			{
				return;
			}

			if (this.Cave.Cell[X, Y].MoveDirection != eMoveDirection.mdNone)
			{
				i = (int)this.Cave.Cell[X, Y].MoveDirection - 1;

				// try to make a left turn
				i += Turn;
				if (i < 0)
				{
					i = 3;
				}
				if (i > 3)
				{
					i = 0;
				}
				x = this.Box4[i].DX;
				y = this.Box4[i].DY;
				if ((this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + x, Y + y].Used)
				{
					this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
					this.Cave.Cell[X + x, Y + y].Processed = true;
					this.Cave.Cell[X, Y].Used = true;
					this.Cave.Cell[X + x, Y + y].ElementType = ElementType;
					this.Cave.Cell[X + x, Y + y].MoveDirection = this.Box4[i].MoveDirection;
					this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Box4[i].OldPosAnimationAType);
					this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Box4[i].OldPosAnimationBType);
					this.Cave.Cell[X + x, Y + y].AnimationA.Set(AnimationID, this.Box4[i].NewPosAnimationAType);
					this.Cave.Cell[X + x, Y + y].AnimationB.Set(eAnimationID.aEmptySpace, this.Box4[i].NewPosAnimationBType);
				}
				else // go-forward
					{
					i -= Turn;
					if (i < 0)
					{
						i = 3;
					}
					if (i > 3)
					{
						i = 0;
					}
					x = this.Box4[i].DX;
					y = this.Box4[i].DY;
					if ((this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + x, Y + y].Used)
					{
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X + x, Y + y].Processed = true;
						this.Cave.Cell[X, Y].Used = true;
						this.Cave.Cell[X + x, Y + y].ElementType = ElementType;
						this.Cave.Cell[X + x, Y + y].MoveDirection = this.Box4[i].MoveDirection;
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Box4[i].OldPosAnimationAType);
						this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Box4[i].OldPosAnimationBType);
						this.Cave.Cell[X + x, Y + y].AnimationA.Set(AnimationID, this.Box4[i].NewPosAnimationAType);
						this.Cave.Cell[X + x, Y + y].AnimationB.Set(eAnimationID.aEmptySpace, this.Box4[i].NewPosAnimationBType);
					}
					else  // try to make a right turn
						{
						i -= Turn;
						if (i < 0)
						{
							i = 3;
						}
						if (i > 3)
						{
							i = 0;
						}
						this.Cave.Cell[X, Y].MoveDirection = this.Box4[i].MoveDirection;
						this.Cave.Cell[X, Y].Processed = true;
					}
				}
			}
		}

		/// <summary>
		/// Moves a firefly or butterfly one step. First, an amoeba or Rockford next to it explodes
		/// the creature. Otherwise it tries a turned heading, then its current heading, entering
		/// empty unused cells or an idle portal; if both are blocked, it only rotates its heading
		/// the other way.
		/// </summary>
		private void fFireflyOrButterfly_v2(int X, int Y, eElementTypeDef ElementType)
		{
			eAnimationID AnimationID;
			int Turn;
			int i, x, y;
			bool bExplosion = false;
			bool bFlag = false;
			eElementTypeDef NewElementType = eElementTypeDef.etEmptySpace;

			// Turn is the index step in Box4: +1 for butterflies and -1 for fireflies, so the two
			// kinds turn opposite ways.
			switch (ElementType)
			{
				case eElementTypeDef.etButterfly:
					Turn = 1;
					AnimationID = eAnimationID.aButterfly;
					NewElementType = eElementTypeDef.etDiamond;
					break;

				case eElementTypeDef.etFirefly:
					Turn = -1;
					AnimationID = eAnimationID.aFirefly;
					NewElementType = eElementTypeDef.etEmptySpace; //N/A
					break;

				default:
					AnimationID = eAnimationID.aNone;
					Turn = 0; //N/A
					break;
			}

			// Neighbours are checked in Box4 order. The blast is centered on the creature, leaving
			// diamonds for a butterfly and empty space for a firefly, and the creature does not
			// move afterwards.
			for (i = 0; i < this.Box4.Length; i++)
			{
				x = this.Box4[i].DX;
				y = this.Box4[i].DY;
				switch (this.Cave.Cell[X + x, Y + y].ElementType)
				{
					case eElementTypeDef.etAmoeba:
					case eElementTypeDef.etRockford:
						bExplosion = true;
						this.fExplosion(X, Y, NewElementType);
						break;
				}
				if (bExplosion)
				{
					break;
				}
			}
			if (bExplosion)
			{
				return;
			}

			// A creature with no heading never moves.
			if (this.Cave.Cell[X, Y].MoveDirection != eMoveDirection.mdNone)
			{
				// The heading's integer value minus one is used as the Box4 index, so the enum's
				// values from 1 upward must follow Box4's order (right, down, left, up).
				i = (int)this.Cave.Cell[X, Y].MoveDirection - 1;

				// try to make a left turn
				i += Turn;
				// Example with i = 0 (one cell right): a butterfly first tries index 1 (down), and
				// a firefly gets -1, wrapped to 3 (up). The wraps keep the index in 0..3.
				if (i < 0)
				{
					i = 3;
				}
				if (i > 3)
				{
					i = 0;
				}
				x = this.Box4[i].DX;
				y = this.Box4[i].DY;
				// Moving stores the new heading on the destination cell; the old cell becomes
				// empty and Used.
				if ((this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + x, Y + y].Used)
				{
					this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
					this.Cave.Cell[X + x, Y + y].Processed = true;
					this.Cave.Cell[X, Y].Used = true;
					this.Cave.Cell[X + x, Y + y].ElementType = ElementType;
					this.Cave.Cell[X + x, Y + y].MoveDirection = this.Box4[i].MoveDirection;
					this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Box4[i].OldPosAnimationAType);
					this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Box4[i].OldPosAnimationBType);
					this.Cave.Cell[X + x, Y + y].AnimationA.Set(AnimationID, this.Box4[i].NewPosAnimationAType);
					this.Cave.Cell[X + x, Y + y].AnimationB.Set(eAnimationID.aEmptySpace, this.Box4[i].NewPosAnimationBType);
					bFlag = true;
				}
				else
					if (
					  (this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etPortal) &&
					  (this.Portal.Status == ePortalStatusDef.psNone)
					)
					{
						// A portal on the turned heading is entered when no transfer is under way;
						// the creature's direction goes with it through Portal.Init.
						if (this.Portal.Init(X + x, Y + y, this.Box4[i].MoveDirection, ElementType) == ePortalStatusDef.psGoIn)
						{
							this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace; // unuse
							this.Cave.Cell[X, Y].Used = true;
							this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Portal.In.FillIn); // visible
							this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Portal.In.MoveOut); // visible
							this.Portal.AnimationIDIn = this.Portal.AnimationIDOut = AnimationID;
							bFlag = true;
						}
					}
					
				if (!bFlag)
				{
					// Subtracting Turn restores the original index, so this second try keeps the
					// current heading; in the example above both kinds try index 0 again.
					i -= Turn;
					if (i < 0)
					{
						i = 3;
					}
					if (i > 3)
					{
						i = 0;
					}
					x = this.Box4[i].DX;
					y = this.Box4[i].DY;
					if ((this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + x, Y + y].Used)
					{
						this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
						this.Cave.Cell[X + x, Y + y].Processed = true;
						this.Cave.Cell[X, Y].Used = true;
						this.Cave.Cell[X + x, Y + y].ElementType = ElementType;
						this.Cave.Cell[X + x, Y + y].MoveDirection = this.Box4[i].MoveDirection;
						this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Box4[i].OldPosAnimationAType);
						this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Box4[i].OldPosAnimationBType);
						this.Cave.Cell[X + x, Y + y].AnimationA.Set(AnimationID, this.Box4[i].NewPosAnimationAType);
						this.Cave.Cell[X + x, Y + y].AnimationB.Set(eAnimationID.aEmptySpace, this.Box4[i].NewPosAnimationBType);
						bFlag = true;
					}
					else
						if (
						  (this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etPortal) &&
						  (this.Portal.Status == ePortalStatusDef.psNone)
						)
						{
							if (this.Portal.Init(X + x, Y + y, this.Box4[i].MoveDirection, ElementType) == ePortalStatusDef.psGoIn)
							{
								this.Cave.Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace; // unuse
								this.Cave.Cell[X, Y].Used = true;
								this.Cave.Cell[X, Y].AnimationA.Set(eAnimationID.aEmptySpace, this.Portal.In.FillIn); // visible
								this.Cave.Cell[X, Y].AnimationB.Set(AnimationID, this.Portal.In.MoveOut); // visible
								this.Portal.AnimationIDIn = this.Portal.AnimationIDOut = AnimationID;
								bFlag = true;
							}
						}
				}
				if (!bFlag)
				{
					// A second subtraction rotates the other way: from index 0, a butterfly gets
					// -1, wrapped to 3, and a firefly gets 1. Only the stored heading changes; the
					// creature stays put, marked Processed, and tries from the new heading next
					// cycle.
					i -= Turn;
					if (i < 0)
					{
						i = 3;
					}
					if (i > 3)
					{
						i = 0;
					}
					this.Cave.Cell[X, Y].MoveDirection = this.Box4[i].MoveDirection;
					this.Cave.Cell[X, Y].Processed = true;
					bFlag = true;
				}
			}
		}

		/// <summary>
		/// Grows an expanding wall one cell to the right and one to the left each cycle, into empty
		/// cells that were not emptied this cycle.
		/// </summary>
		private void fExpandWall(int X, int Y)
		{
			bool bFlag;

			// The new right cell is marked Processed, so the scan, which reaches it next, does not
			// expand it again in the same cycle.
			bFlag = (this.Cave.Cell[X + 1, Y].ElementType != eElementTypeDef.etEmptySpace) || this.Cave.Cell[X + 1, Y].Used;
			if (!bFlag)
			{
				this.Cave.Cell[X + 1, Y].ElementType = eElementTypeDef.etExpandWall;
				this.Cave.Cell[X + 1, Y].AnimationA.Set(eAnimationID.aExpandWall, eAnimationType.atFillInFromLeft);
				this.Cave.Cell[X + 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToRight);
				this.Cave.Cell[X + 1, Y].Processed = true;
				this.Sound.Play(eSoundElementDef.seExpandingWall);
			}

			// The left cell has already been scanned, so its new wall first expands on the next
			// cycle.
			bFlag = (this.Cave.Cell[X - 1, Y].ElementType != eElementTypeDef.etEmptySpace) || this.Cave.Cell[X - 1, Y].Used;
			if (!bFlag)
			{
				this.Cave.Cell[X - 1, Y].ElementType = eElementTypeDef.etExpandWall;
				this.Cave.Cell[X - 1, Y].AnimationA.Set(eAnimationID.aExpandWall, eAnimationType.atFillInFromRight);
				this.Cave.Cell[X - 1, Y].AnimationB.Set(eAnimationID.aEmptySpace, eAnimationType.atFillOutToLeft);
				this.Cave.Cell[X - 1, Y].Processed = true;
				this.Sound.Play(eSoundElementDef.seExpandingWall);
			}
		}

		/// <summary>
		/// Either converts the amoeba cell once a transform is on, or lets it grow into one
		/// neighbour and records whether it had room at all.
		/// </summary>
		private void fAmoeba(int X, int Y)
		{
			eAnimationID SpaceAnimationID = eAnimationID.aNone;
			bool bExpand, bFlag;
			int i, x, y;

			if (this.aAmoebaTransform)
			{
				// Cells the scan reaches after the transform flag is set in the same scan are
				// converted at once.
				this.Cave.Cell[X, Y].ElementType = this.aAmoebaTransformElement;
				this.Cave.Cell[X, Y].Processed = true;
			}
			else
			{
				// At most one growth per cell per cycle, and only when the random draw returns 0.
				bFlag = this.eRandom.Number(this.Cave.Info.AmoebaSpeedIndex) == 0;
				// Neighbours are tried in Box4 order, so with several open neighbours the right
				// one wins, then down, left and up.
				for (i = 0; i < this.Box4.Length; i++)
				{
					x = this.Box4[i].DX;
					y = this.Box4[i].DY;
					// Growth needs an empty cell that was not emptied this cycle; dirt is taken
					// regardless of Used.
					if ((this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[X + x, Y + y].Used)
					{
						bExpand = true;
						SpaceAnimationID = eAnimationID.aEmptySpace;
					}
					else
						if (this.Cave.Cell[X + x, Y + y].ElementType == eElementTypeDef.etDirt)
						{
							bExpand = true;
							SpaceAnimationID = eAnimationID.aDirt;
						}
						else
						{
							bExpand = false;
						}

					if (bExpand && bFlag)
					{
						// Clearing the draw result stops further growth from this cell; the loop
						// goes on only to update aAmoebaCanExpand.
						bFlag = false;
						this.Cave.Cell[X + x, Y + y].ElementType = eElementTypeDef.etAmoeba;
						this.Cave.Cell[X + x, Y + y].Processed = true;
						this.Cave.Cell[X + x, Y + y].AnimationA.Set(eAnimationID.aAmoeba, this.Box4[i].OldPosAnimationAType);
						this.Cave.Cell[X + x, Y + y].AnimationB.Set(SpaceAnimationID, this.Box4[i].NewPosAnimationBType);
						this.aAmoebaCount += 1;
						// Reaching the size limit exactly turns the amoeba into boulders and ends
						// the neighbour loop.
						if (this.aAmoebaCount == this.Cave.Info.AmoebaCountLimit)
						{
							this.aAmoebaTransform = true;
							this.aAmoebaTransformElement = eElementTypeDef.etBoulder;
							this.Sound.Stop(eSoundElementDef.seAmoeba);
							break;
						}
					}
					// Any free or dirt neighbour, even one not grown into, keeps the amoeba from
					// turning into diamonds this cycle.
					this.aAmoebaCanExpand = this.aAmoebaCanExpand | bExpand;
				}
			}
		}

		/// <summary>
		/// Moves a transfer from entering to leaving once the entry side is known; otherwise it
		/// leaves Status at psGoIn and tries again next call.
		/// </summary>
		private void fPortalIn()
		{
			if (this.Portal.In.Side == ePortalSide.psNone)
			{
				return;
			}
			this.Portal.Status = ePortalStatusDef.psGoOut;
		}

		/// <summary>
		/// Places the element held by the portal at the exit end. If the exit is blocked, it
		/// returns the element to the entry cell; if both are blocked, Status stays psGoOut and
		/// both are retried next call.
		/// </summary>
		private void fPortalOut()
		{
			eCellDef Cell;
			bool bFlag;
			int x, y;

			bFlag = this.Portal.Out.Side == ePortalSide.psNone;
			if (bFlag)
			{
				return;
			}
			// Cell is the exit cell, and the code below works on it directly.
			Cell = this.Cave.Cell[this.Portal.Out.CellX, this.Portal.Out.CellY];
			if (this.Portal.ElementType == eElementTypeDef.etRockford)
			{
				// Rockford leaving onto a resting boulder pushes it one cell along Out.DX/DY, when
				// that cell is empty and not Used, and takes the exit cell.
				if (Cell.ElementType == eElementTypeDef.etBoulder && !Cell.Moveing)
				{
					x = this.Portal.Out.CellX + this.Portal.Out.DX;
					y = this.Portal.Out.CellY + this.Portal.Out.DY;
					if ((this.Cave.Cell[x, y].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[x, y].Used)
					{
						Cell.ElementType = eElementTypeDef.etRockford;
						Cell.Processed = true;
						this.Cave.Cell[x, y].ElementType = eElementTypeDef.etBoulder;
						this.Cave.Cell[x, y].Processed = true;
						Cell.AnimationA.Set(eAnimationID.aRockford, this.Portal.Out.MoveIn); // visible
						Cell.AnimationB.Set(eAnimationID.aBoulder, this.Portal.Out.MoveOut); // visible
						this.Cave.Cell[x, y].AnimationA.Set(eAnimationID.aBoulder, this.Portal.Out.MoveIn); // visible
						this.Cave.Cell[x, y].AnimationB.Set(eAnimationID.aEmptySpace, this.Portal.Out.FillOut); // visible
						this.RockfordX = this.Portal.Out.CellX;
						this.RockfordY = this.Portal.Out.CellY;
						this.Portal.Status = ePortalStatusDef.psNone;
						bFlag = true;
					}
				}
				else
					if (Cell.ElementType == eElementTypeDef.etDiamond && !Cell.Moveing)
					{
						// Rockford leaving onto a resting diamond collects it and takes its cell.
						Cell.ElementType = eElementTypeDef.etRockford;
						Cell.Processed = true;
						Cell.AnimationA.Set(eAnimationID.aRockford, this.Portal.Out.MoveIn); // visible
						Cell.AnimationB.Set(eAnimationID.aDiamond, this.Portal.Out.FillOut); // visible
						this.RockfordX = this.Portal.Out.CellX;
						this.RockfordY = this.Portal.Out.CellY;
						this.aDiamondCount += 1;
						this.Portal.Status = ePortalStatusDef.psNone;
						bFlag = true;
					}
					else
					{
						// Otherwise Rockford exits only into an empty cell that was not emptied
						// this cycle. In every exit case RockfordX/Y are set directly, with no
						// one-cycle lag.
						if ((Cell.ElementType == eElementTypeDef.etEmptySpace) && !Cell.Used)
						{
							Cell.ElementType = eElementTypeDef.etRockford;
							Cell.Processed = true;
							Cell.AnimationA.Set(eAnimationID.aRockford, this.Portal.Out.MoveIn); // visible
							Cell.AnimationB.Set(eAnimationID.aEmptySpace, this.Portal.Out.FillOut); // visible
							this.RockfordX = this.Portal.Out.CellX;
							this.RockfordY = this.Portal.Out.CellY;
							this.Portal.Status = ePortalStatusDef.psNone;
							bFlag = true;
						}
					}
			}
			else
				if
				  (
					this.Portal.ElementType == eElementTypeDef.etDiamond ||
					this.Portal.ElementType == eElementTypeDef.etBoulder ||
					this.Portal.ElementType == eElementTypeDef.etFirefly ||
					this.Portal.ElementType == eElementTypeDef.etButterfly
				  )
				{
					// Boulders, diamonds and creatures exit only into an empty unused cell; other
					// carried types never exit here and fall back to the entry.
					if ((Cell.ElementType == eElementTypeDef.etEmptySpace) && !Cell.Used)
					{
						Cell.ElementType = this.Portal.ElementType;
						Cell.Processed = true;
						// Creatures keep the heading they had on entering.
						if (this.Portal.ElementType == eElementTypeDef.etFirefly || this.Portal.ElementType == eElementTypeDef.etButterfly)
						{
							Cell.MoveDirection = this.Portal.MoveDirection;
						}
						Cell.AnimationA.Set(this.Portal.AnimationIDOut, this.Portal.Out.MoveIn); // visible
						Cell.AnimationB.Set(eAnimationID.aEmptySpace, this.Portal.Out.FillOut); // visible
						this.Portal.Status = ePortalStatusDef.psNone;
						bFlag = true;
					}
				}

			// The exit failed, so the element goes back out of the entry cell if that cell is
			// empty and not Used.
			if (!bFlag)
			{
				if ((this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].ElementType == eElementTypeDef.etEmptySpace) && !this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].Used)
				{
					this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].ElementType = this.Portal.ElementType;
					this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].Processed = true;
					// SetAnimationTypeOut runs before In.FillOut and In.MoveIn are read below, so
					// the entry cell animates the element coming back out.
					this.Portal.In.SetAnimationTypeOut();
					this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].AnimationA.Set(eAnimationID.aEmptySpace, this.Portal.In.FillOut); // visible
					this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].AnimationB.Set(this.Portal.AnimationIDOut, this.Portal.In.MoveIn); // visible
					if (this.Portal.ElementType == eElementTypeDef.etFirefly || this.Portal.ElementType == eElementTypeDef.etButterfly)
					{
						this.Cave.Cell[this.Portal.In.CellX, this.Portal.In.CellY].MoveDirection = this.Portal.MoveDirection;
					}
					// A returned Rockford is tracked at the entry cell.
					if (this.Portal.ElementType == eElementTypeDef.etRockford)
					{
						this.RockfordX = this.Portal.In.CellX;
						this.RockfordY = this.Portal.In.CellY;
					}
					this.Portal.Status = ePortalStatusDef.psNone;
				}
			}
		}

	}
}
