/*
 * Keeps a screen viewport over a cave measured in pixels, at CellSize pixels per cell. Set fixes
 * the viewport and the cave size. Each Calc overload works out a scroll position, and the
 * two-argument Calc clamps it and turns it into the visible cell range and sub-cell offsets.
 * CalcRect clips a draw rectangle to the viewport. Set has to be called with the real cave size
 * before Calc, because the clamping uses the cave pixel size it stores.
 */
using Microsoft.Xna.Framework;

namespace BoulderDashPortal.Code
{   
    public class eViewDef
    {
        public int Xpos, Ypos;
        public int Width, Height;
        private int CellSize;
        private int CaveSizeX, CaveSizeY;
        private int CaveWidth, CaveHeight;

        public int FirstCellX, FirstCellY, EndCellX, EndCellY;
        public int LeftOffset, TopOffset;
        public int Xpx, Ypx;

        public eViewDef(int CellSize)
        {
            this.CellSize = CellSize;
            Set(10, 10, 320, 200, 5, 5, false);

            FirstCellX = 0;
            FirstCellY = 0;
        }

        /// <summary>
        /// Only the horizontal position is centred, and only when the cave is narrower than the
        /// viewport: with CellSize 16, a 5-cell cave is 80 pixels wide, so Xpos 10 and Width 320
        /// give Xpos 130.
        /// </summary>
        public void Set(int Xpos, int Ypos, int Width, int Height, int CaveSizeX, int CaveSizeY, bool Center)
        {
            this.Xpos = Xpos;
            this.Ypos = Ypos;
            this.Width = Width;
            this.Height = Height;
            this.CaveSizeX = CaveSizeX;
            this.CaveSizeY = CaveSizeY;

            CaveWidth = CaveSizeX * CellSize;
            CaveHeight = CaveSizeY * CellSize;

            if (CaveWidth < Width && Center)
                this.Xpos = Xpos + Width / 2 - CaveWidth / 2;

        }

        /// <summary>
        /// Centres the view on Rockford's cell, shifted Size pixels in the move direction. With
        /// CellSize 16, Width 320, Rockford at column 30 and a move right of 4: X = 484 and Xpx =
        /// 484 + 8 - 160 = 332.
        /// </summary>
        public void Calc(int RockfordX, int RockfordY, int Size, eMoveDirection MoveDirection)
        {
            int X, Y;
            int DX, DY;

            switch (MoveDirection)
            {
                case eMoveDirection.mdLeft:
                    DX = -Size;
                    DY = 0;
                    break;
                case eMoveDirection.mdRight:
                    DX = Size;
                    DY = 0;
                    break;
                case eMoveDirection.mdUp:
                    DX = 0;
                    DY = -Size;
                    break;
                case eMoveDirection.mdDown:
                    DX = 0;
                    DY = Size;
                    break;
                default:
                    DX = DY = 0;
                    break;
            }

            X = RockfordX * CellSize + DX;
            Xpx = X + CellSize / 2 - Width / 2;

            Y = RockfordY * CellSize + DY;
            Ypx = Y + CellSize / 2 - Height / 2;

            Calc(Xpx, Ypx);
        }

        /// <summary>
        /// Clamps the scroll to the range 0 to cave size minus viewport size. The lower bound is
        /// applied last, so a cave smaller than the viewport scrolls to 0.
        /// </summary>
        public void Calc(int Xpx, int Ypx)
        {
            if (Xpx + Width >= CaveWidth)
                Xpx = CaveWidth - Width;
            if (Xpx < 0)
                Xpx = 0;

            if (Ypx + Height >= CaveHeight)
                Ypx = CaveHeight - Height;
            if (Ypx < 0)
                Ypx = 0;

            this.Xpx = Xpx;
            this.Ypx = Ypx;

            // With Xpx 332 and CellSize 16, FirstCellX is 20, LeftOffset is 12 and EndCellX is 20
            // + 20 + 2 = 42. The extra 2 covers cells cut off at both edges, and the end is capped
            // at the cell count.
            FirstCellX = Xpx / CellSize;
            FirstCellY = Ypx / CellSize;
            EndCellX = FirstCellX + Width / CellSize + 2;
            EndCellY = FirstCellY + Height / CellSize + 2;
            if (EndCellX > CaveSizeX)
                EndCellX = CaveSizeX;
            if (EndCellY > CaveSizeY)
                EndCellY = CaveSizeY;
            LeftOffset = Xpx - FirstCellX * CellSize;
            TopOffset = Ypx - FirstCellY * CellSize;
        }

        /// <summary>
        /// Moves in a straight line from the In cell to the Out cell as Size goes from 0 to
        /// CellSize, and uses the result as the scroll origin without centring. With CellSize 16,
        /// In column 2, Out column 10 and Size 8: (160 - 32) * 8 / 16 + 32 = 96.
        /// </summary>
        public void Calc(int InRockfordX, int InRockfordY, int OutRockfordX, int OutRockfordY, int Size)
        {
            int X = ((OutRockfordX * CellSize - InRockfordX * CellSize) * Size / CellSize) + InRockfordX * CellSize;
            int Y = ((OutRockfordY * CellSize - InRockfordY * CellSize) * Size / CellSize) + InRockfordY * CellSize;
            Calc(X, Y);
        }

        /// <summary>
        /// Shrinks the target rectangle to fit the viewport and moves the source by the same pixel
        /// counts, so the visible part of the image stays aligned. A target starting 5 pixels left
        /// of Xpos is shifted right by 5 and narrowed by 5 in both rectangles. Sizes that go
        /// negative become 0, and a target starting at or past the right or bottom edge gets zero
        /// width or height.
        /// </summary>
        public eRectD CalcRect(eRectD DR)
        {
            int I;

            if (DR.Target.X < Xpos)
            {
                I = Xpos - DR.Target.X;
                DR.Source.X += I;
                DR.Target.X += I;
                DR.Source.Width -= I;
                DR.Target.Width -= I;
            }

            if (DR.Target.Y < Ypos)
            {
                I = Ypos - DR.Target.Y;
                DR.Source.Y += I;
                DR.Target.Y += I;
                DR.Source.Height -= I;
                DR.Target.Height -= I;
            }

            if (DR.Target.X + DR.Target.Width > Xpos + Width)
            {
                I = DR.Target.X + DR.Target.Width - (Xpos + Width);
                DR.Source.Width -= I;
                DR.Target.Width -= I;
            }

            if (DR.Target.Y + DR.Target.Height > Ypos + Height)
            {
                I = DR.Target.Y + DR.Target.Height - (Ypos + Height);
                DR.Source.Height -= I;
                DR.Target.Height -= I;
            }

            if (DR.Source.Width < 0)
                DR.Source.Width = 0;
            if (DR.Source.Height < 0)
                DR.Source.Height = 0;
            if (DR.Target.Width < 0)
                DR.Target.Width = 0;
            if (DR.Target.Height < 0)
                DR.Target.Height = 0;

            if (DR.Target.X >= Xpos + Width)
                DR.Target.Width = 0;
            if (DR.Target.Y >= Ypos + Height)
                DR.Target.Height = 0;

            return DR;
        }
    }
}
