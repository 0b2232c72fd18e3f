/*
 * Holds one fade, a Value that Do moves in a straight line from Begin to End over a set number of
 * calls, together with a rectangle and a DrawForever flag kept for whatever draws it. Init clamps
 * both ends to 0..255, marks the fade in progress and restarts the count. Each later Do call
 * recomputes Value and then advances, until Status turns back to ready.
 */
namespace BoulderDashPortal.Code
{
    public class eFadeDef
    {
        public eFadeStatusDef Status;
        public int Value;
        public int X, Y;
        public int Width, Height;
        public bool DrawForever;

        private int Begin, End;
        private int CyclesIndex, CyclesCount;

        public eFadeDef()
        {
            // A new fade starts ready at 255, so Value is set even before any Init.
            Begin = End = 255;
            CyclesIndex = 0;
            CyclesCount = 1;
            Status = eFadeStatusDef.fsReady;
            Value = Begin;
            X = Y = 0;
            Width = Height = 1;
            DrawForever = false;
        }

        public void Init(int Begin, int End, int Cycles, int X, int Y, int Width, int Height, bool DrawForever)
        {
            if (Begin < 0) Begin = 0;
            if (Begin > 255) Begin = 255;
            if (End < 0) End = 0;
            if (End > 255) End = 255;
            // A cycle count of at least 1 keeps the division in Do from ever being by zero.
            if (Cycles <= 0) Cycles = 1;

            CyclesIndex = 0;
            CyclesCount = Cycles;
            this.Begin = Begin;
            this.End = End;
            this.Value = this.Begin;
            this.X = X;
            this.Y = Y;
            if (Width < 0) Width = 0;
            if (Height < 0) Height = 0;
            this.Width = Width;
            this.Height = Height;
            this.DrawForever = DrawForever;
            Status = eFadeStatusDef.fsInProgress;
        }

        public void Do()
        {
            // For Begin 0, End 255 and 3 cycles, successive calls give 0, 85, 170 and 255; the
            // fourth call, with CyclesIndex equal to CyclesCount, yields exactly End and sets
            // ready, so a fade takes Cycles + 1 calls.
            Value = Begin + (int)((double)(End - Begin) * CyclesIndex / CyclesCount);
            if (CyclesIndex < CyclesCount)
                CyclesIndex++;
            else
                Status = eFadeStatusDef.fsReady;
        }
    }
}
