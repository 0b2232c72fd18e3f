/*
 * Tracks two portal ends, Orange and Blue, each placed on a grid position with an open side, and
 * sets up an element's pass through them. Set places an end and derives its step and facing cell.
 * Init starts a pass only when no pass is running and both ends have been placed: it picks which
 * end is the entry by matching the move against each end's position and side, gives each end its
 * in or out animation types, records the element and direction, and sets Status to psGoIn. Calling
 * Init while a pass is running, or while an end is unplaced, clears the pass state instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BoulderDashPortal.Code
{
    internal class ePortalItemDef
    {
        #region "Point"
        /// <summary>
        /// Grid position of the portal itself; it stays -1 until Set places it.
        /// </summary>
        public int X = -1;
        public int Y = -1;
        #endregion

        #region "Direction"
        /// <summary>
        /// Unit step from the portal toward its open side; it stays zero for psNone.
        /// </summary>
        public int DX = 0;
        public int DY = 0;
        #endregion

        #region "Cell"
        /// <summary>
        /// The neighbouring cell that the open side faces, equal to the position plus the step.
        /// </summary>
        public int CellX = -1;
        public int CellY = -1;
        #endregion

        #region "Side"
        public ePortalSide Side = ePortalSide.psNone;
        #endregion

        #region "Animation"
        public eAnimationType MoveIn = eAnimationType.atStatic;
        public eAnimationType MoveOut = eAnimationType.atStatic;
        public eAnimationType FillIn = eAnimationType.atStatic;
        public eAnimationType FillOut = eAnimationType.atStatic;
        #endregion

        //-------------------------------------

        private eCaveDef Cave;

        //-------------------------------------

        public ePortalItemDef(eCaveDef Cave)
        {
            this.Cave = Cave;
        }

        //-------------------------------------

        public void Set(int X, int Y, ePortalSide Side)
        {
            // Example: X=5, Y=3 with psLeft gives DX=-1, DY=0, so the facing cell is (4,3).
            this.X = X;
            this.Y = Y;
            this.Side = Side;

            // Both axes are cleared first because each case sets only one axis, and psNone matches
            // no case and must leave the step at zero.
            this.DX = this.DY = 0;
            switch (Side)
            {
                case ePortalSide.psRight: this.DX =  1; break;
                case ePortalSide.psDown : this.DY =  1; break;
                case ePortalSide.psLeft : this.DX = -1; break;
                case ePortalSide.psUp   : this.DY = -1; break;
            }

            this.CellX = X + this.DX;
            this.CellY = Y + this.DY;

            // Animations from an earlier pass are dropped whenever the portal is moved.
            MoveIn = MoveOut = FillIn = FillOut = eAnimationType.atStatic;
        }
        /// <summary>
        /// Used on the entry end. MoveIn and FillIn come from the open side, and MoveOut and
        /// FillOut go toward the opposite side; for example, psRight gives atMoveInFromRight and
        /// atMoveOutToLeft.
        /// </summary>
        public void SetAnimationTypeIn()
        {
            switch (Side)
            {
                default: MoveIn = MoveOut = FillIn = FillOut = eAnimationType.atStatic; break;
                case ePortalSide.psRight: MoveIn = eAnimationType.atMoveInFromRight; MoveOut = eAnimationType.atMoveOutToLeft ; FillIn = eAnimationType.atFillInFromRight; FillOut = eAnimationType.atFillOutToLeft ; break;
                case ePortalSide.psDown : MoveIn = eAnimationType.atMoveInFromDown ; MoveOut = eAnimationType.atMoveOutToUp   ; FillIn = eAnimationType.atFillInFromDown ; FillOut = eAnimationType.atFillOutToUp   ; break; 
                case ePortalSide.psLeft : MoveIn = eAnimationType.atMoveInFromLeft ; MoveOut = eAnimationType.atMoveOutToRight; FillIn = eAnimationType.atFillInFromLeft ; FillOut = eAnimationType.atFillOutToRight; break; 
                case ePortalSide.psUp   : MoveIn = eAnimationType.atMoveInFromUp   ; MoveOut = eAnimationType.atMoveOutToDown ; FillIn = eAnimationType.atFillInFromUp   ; FillOut = eAnimationType.atFillOutToDown ; break; 
            }
        }
        /// <summary>
        /// Used on the exit end. This mirrors SetAnimationTypeIn, so the same side gives the
        /// opposite directions: psRight gives atMoveInFromLeft and atMoveOutToRight.
        /// </summary>
        public void SetAnimationTypeOut()
        {
            switch (Side)
            {
                default: MoveIn = MoveOut = FillIn = FillOut = eAnimationType.atStatic; break;
                case ePortalSide.psRight: MoveIn = eAnimationType.atMoveInFromLeft ; MoveOut = eAnimationType.atMoveOutToRight; FillIn = eAnimationType.atFillInFromLeft ; FillOut = eAnimationType.atFillOutToRight; break;
                case ePortalSide.psDown : MoveIn = eAnimationType.atMoveInFromUp   ; MoveOut = eAnimationType.atMoveOutToDown ; FillIn = eAnimationType.atFillInFromUp   ; FillOut = eAnimationType.atFillOutToDown ; break; 
                case ePortalSide.psLeft : MoveIn = eAnimationType.atMoveInFromRight; MoveOut = eAnimationType.atMoveOutToLeft ; FillIn = eAnimationType.atFillInFromRight; FillOut = eAnimationType.atFillOutToLeft ; break; 
                case ePortalSide.psUp   : MoveIn = eAnimationType.atMoveInFromDown ; MoveOut = eAnimationType.atMoveOutToUp   ; FillIn = eAnimationType.atFillInFromDown ; FillOut = eAnimationType.atFillOutToUp   ; break; 
            }
        }
    }

    internal class ePortalDef
    {
        private eCaveDef Cave;

        /// <summary>
        /// The two ends, created with the portal object and placed later through Set.
        /// </summary>
        public ePortalItemDef Orange;
        public ePortalItemDef Blue;
        public ePortalStatusDef Status = ePortalStatusDef.psNone;

        /// <summary>
        /// Entry and exit of the current pass. Init points them at Orange or Blue, and its reset
        /// path sets them back to null.
        /// </summary>
        public ePortalItemDef In = null;
        public ePortalItemDef Out = null;
        public eElementTypeDef ElementType = eElementTypeDef.etEmptySpace;
        public eMoveDirection MoveDirection = eMoveDirection.mdNone;
        /// <summary>
        /// Set back to aNone by Init's reset path.
        /// </summary>
        public eAnimationID AnimationIDIn = eAnimationID.aNone;
        public eAnimationID AnimationIDOut = eAnimationID.aNone;

        public ePortalDef(eCaveDef Cave)
        {
            this.Cave = Cave;

            Orange = new ePortalItemDef(Cave);
            Blue = new ePortalItemDef(Cave);
        }

        public ePortalSide Check(int PortalX, int PortalY, eMoveDirection MoveDirection)
        {
            ePortalSide Result = ePortalSide.psNone;

            // A move reaches the side that faces against it: moving right meets a left-facing
            // side, and so on. mdNone leaves psNone.
            switch (MoveDirection)
            {
                case eMoveDirection.mdRight: Result = ePortalSide.psLeft; break;
                case eMoveDirection.mdDown: Result = ePortalSide.psUp; break;
                case eMoveDirection.mdLeft: Result = ePortalSide.psRight; break;
                case eMoveDirection.mdUp: Result = ePortalSide.psDown; break;
            }

            if (!((Result != ePortalSide.psNone) && 
                 !((Result == Orange.Side) && (PortalX == Orange.X) && (PortalY == Orange.Y)) && 
                 !((Result == Blue  .Side) && (PortalX == Blue  .X) && (PortalY == Blue  .Y))))
            {
                Result = ePortalSide.psNone;
            }

            return Result;
        }
        public ePortalStatusDef Init(int PortalX, int PortalY, eMoveDirection MoveDirection, eElementTypeDef ElementType)
        {
            // A pass can start only from psNone, and only when both ends have been given a side
            // through Set.
            bool Success = (Status == ePortalStatusDef.psNone) && (Orange.Side != ePortalSide.psNone) && (Blue.Side != ePortalSide.psNone);

            if (Success)
            {
                ePortalSide PortalSide = ePortalSide.psNone;
                // The same direction-to-side mapping as in Check.
                switch (MoveDirection)
                {
                    case eMoveDirection.mdRight: PortalSide = ePortalSide.psLeft; break;
                    case eMoveDirection.mdDown: PortalSide = ePortalSide.psUp; break;
                    case eMoveDirection.mdLeft: PortalSide = ePortalSide.psRight; break;
                    case eMoveDirection.mdUp: PortalSide = ePortalSide.psDown; break;
                }
                // Blue is tested first, so if both ends share a position and side, Blue becomes
                // the entry. Example: Orange at (3,4) facing psUp, and a downward move onto (3,4),
                // gives In=Orange and Out=Blue.
                if ((Blue.Side == PortalSide) && (PortalX == Blue.X) && (PortalY == Blue.Y))
                {
                    In = Blue;
                    Out = Orange;
                }
                else
                {
                    if ((Orange.Side == PortalSide) && (PortalX == Orange.X) && (PortalY == Orange.Y))
                    {
                        In = Orange;
                        Out = Blue;
                    }
                    else
                    {
                        // If neither end matches, Status stays psNone, In and Out keep whatever
                        // they held before, and psNone is returned.
                        Success = false;
                    }
                }
                if (Success)
                {
                    // The entry and exit get mirrored animation sets for the same pass.
                    In.SetAnimationTypeIn();
                    Out.SetAnimationTypeOut();
                    this.ElementType = ElementType;
                    this.MoveDirection = MoveDirection;

                    Status = ePortalStatusDef.psGoIn;
                }
            }
            else
            {
                // Reached when a pass is already running or an end is unplaced. This clears every
                // field describing the pass, so an Init call during a pass cancels it.
                Status = ePortalStatusDef.psNone;
                In = Out = null;
                this.ElementType = eElementTypeDef.etEmptySpace;
                AnimationIDIn = AnimationIDOut = eAnimationID.aNone;
                this.MoveDirection = eMoveDirection.mdNone;
            }

            return Status;
        }
    }
}
