/*
 * Stores an integer X and Y pair, set by the constructor and left public for later changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace BoulderDashPortal.Code
{
    class eCaveIntroItemDef
    {
        public int X;
        public int Y;
        public eCaveIntroItemDef(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }
}
