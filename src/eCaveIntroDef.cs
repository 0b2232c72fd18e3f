/*
 * Runs the cave reveal. Init covers every cell's D animation layer with steel wall and shuffles a
 * list of cell coordinates. Each later call to Do uncovers the next batch in that random order. A
 * cell in a batch shows the intro-start animation for one call and is cleared on the following
 * call, so the reveal takes Cycles+1 calls. Status is cisInProgress from an Init with a cave until
 * the last call ends it.
 */
using System;

namespace BoulderDashPortal.Code
{
    public class eCaveIntroDef
    {
        private eCaveDef Cave;
        private eCaveIntroItemDef[] Matrix;
        private int MatrixIndex;
        private int MatrixCount;
        private int CycleIndex;
        private int Cycles;
        private int Count;
        public eCaveIntroStatusDef Status;

        
        public eCaveIntroDef()
        {
            Cave = null;
            Matrix = null;
            MatrixIndex = MatrixCount = 0;
            CycleIndex = 0;
            Cycles = 1;
            Count = 0;
            Status = eCaveIntroStatusDef.cisNone;
        }

        public void Init(eCaveDef Cave, int Cycles)
        {
            this.Cave = Cave;
            MatrixIndex = MatrixCount = 0;
            CycleIndex = 0;
            // A zero or negative cycle count is treated as one, which also keeps the division
            // below from dividing by zero.
            if(Cycles <= 0) Cycles = 1;
            this.Cycles = Cycles;
            Count = 0;
            Status = eCaveIntroStatusDef.cisNone;
            if(Cave != null)
            {
                MatrixCount = Cave.SizeX * Cave.SizeY;
                Matrix = new eCaveIntroItemDef[MatrixCount];
                // Batch size is rounded up by one so Cycles batches always cover the cave: 880
                // cells and 7 cycles give 126 per batch, 882 in all.
                Count = (MatrixCount / Cycles) + 1;

                int i = 0;
                for(int y = 0; y < Cave.SizeY; y++)
                {
                    for(int x = 0; x < Cave.SizeX; x++)
                    {
                        Matrix[i] = new eCaveIntroItemDef(x, y);
                        Cave.Cell[x, y].AnimationD.Set(eAnimationID.aSteelWall, eAnimationType.atStatic);
                        i++;
                    }
                }

                System.Random r = new System.Random();
                eCaveIntroItemDef t;
                int x1, x2;
                // Three random swaps per cell shuffle the reveal order; the two indexes can be
                // equal, and such a swap changes nothing.
                for(i = 0; i < MatrixCount * 3; i++)
                {
                    x1 = r.Next(MatrixCount);
                    x2 = r.Next(MatrixCount);
                    t = Matrix[x1];
                    Matrix[x1] = Matrix[x2];
                    Matrix[x2] = t;
                }
                Status = eCaveIntroStatusDef.cisInProgress;
            }
        }

        public void Do()
        {
            if(Status == eCaveIntroStatusDef.cisInProgress)
            {
                // Clears every cell marked so far, not only the last batch, and does nothing on
                // the first call while MatrixIndex is 0.
                for(int i = 0; i < MatrixIndex; i++)
                {
                    Cave.Cell[Matrix[i].X, Matrix[i].Y].AnimationD.None();
                }

                for(int i = 0; i < Count; i++)
                {
                    // Stops once every cell has been marked, so the last batch may be short or
                    // empty.
                    if(MatrixIndex >= MatrixCount) break;
                    Cave.Cell[Matrix[MatrixIndex].X, Matrix[MatrixIndex].Y].AnimationD.Set(eAnimationID.aCaveIntroStart, eAnimationType.atStatic);
                    MatrixIndex++;
                }

                // The call after the last batch is marked clears that batch too and ends the intro.
                if(CycleIndex < Cycles)
                {
                    CycleIndex++;
                }
                else
                {
                    Status = eCaveIntroStatusDef.cisNone;
                }
            }
        }
    }
}
