/*
 * Holds a one-cell grid step (DX, DY) and, in the four-direction variant, turns that step into a
 * move direction and the animation types for the cell being left and the cell being entered.
 * eBox4Def works all of this out once, in its constructor, and only the four unit steps are
 * recognised. Any other pair, such as (0,0), (2,0) or the diagonal (1,1), gives mdNone with every
 * animation static. The fields are public and are not recomputed if DX or DY are changed later.
 */
namespace BoulderDashPortal.Code
{
    /// <summary>
    /// Stores the step only; no direction or animation is derived from it.
    /// </summary>
    internal class eBoxDef
    {
        //Direction
        public int DX;
        public int DY;

        public eBoxDef(int DX, int DY)
        {
            this.DX = DX;
            this.DY = DY;
        }
    }

    internal class eBox4Def
    {
        //Direction
        public int DX;
        public int DY;

        //MoveDirection
        public eMoveDirection MoveDirection;

        //Animations
        public eAnimationType OldPosAnimationAType;
        /// <summary>
        /// Two animation types for each cell: "OldPos" is the cell the step leaves and "NewPos" the
        /// cell it enters.
        /// </summary>
        public eAnimationType OldPosAnimationBType;
        public eAnimationType NewPosAnimationAType;
        public eAnimationType NewPosAnimationBType;

        public eBox4Def(int DX, int DY)
        {
            this.DX = DX;
            this.DY = DY;

            // For (1,0): the old cell gets atFillInFromLeft and atMoveOutToRight, and the new cell
            // gets atMoveInFromLeft and atFillOutToRight. The down, left and up cases below follow
            // the same pattern, with the directions rotated to match.
            if ((DX ==  1) && (DY ==  0))
            {
                MoveDirection = eMoveDirection.mdRight;

                OldPosAnimationAType = eAnimationType.atFillInFromLeft;
                OldPosAnimationBType = eAnimationType.atMoveOutToRight;

                NewPosAnimationAType = eAnimationType.atMoveInFromLeft;
                NewPosAnimationBType = eAnimationType.atFillOutToRight;
            }
            else
            {
                if ((DX ==  0) && (DY ==  1))
                {
                    MoveDirection = eMoveDirection.mdDown;
 
                    OldPosAnimationAType = eAnimationType.atFillInFromUp;
                    OldPosAnimationBType = eAnimationType.atMoveOutToDown;

                    NewPosAnimationAType = eAnimationType.atMoveInFromUp;
                    NewPosAnimationBType = eAnimationType.atFillOutToDown;
                }
                else
                {
                    if ((DX == -1) && (DY ==  0))
                    {
                        MoveDirection = eMoveDirection.mdLeft;

                        OldPosAnimationAType = eAnimationType.atFillInFromRight;
                        OldPosAnimationBType = eAnimationType.atMoveOutToLeft;

                        NewPosAnimationAType = eAnimationType.atMoveInFromRight;
                        NewPosAnimationBType = eAnimationType.atFillOutToLeft;
                    }
                    else
                    {
                        if ((DX ==  0) && (DY == -1))
                        {
                            MoveDirection = eMoveDirection.mdUp;

                            OldPosAnimationAType = eAnimationType.atFillInFromDown;
                            OldPosAnimationBType = eAnimationType.atMoveOutToUp;

                            NewPosAnimationAType = eAnimationType.atMoveInFromDown;
                            NewPosAnimationBType = eAnimationType.atFillOutToUp;
                        }
                        else
                        {
                            // Catch-all for every step that is not one of the four exact unit
                            // steps.
                            this.MoveDirection = eMoveDirection.mdNone;
                            this.OldPosAnimationAType = eAnimationType.atStatic;
                            this.OldPosAnimationBType = eAnimationType.atStatic;
                            this.NewPosAnimationAType = eAnimationType.atStatic;
                            this.NewPosAnimationBType = eAnimationType.atStatic;
                        }
                    }
                }
            }
        }
    }
}
