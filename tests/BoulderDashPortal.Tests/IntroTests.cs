/*
 * Checks the cave intro on the shipped cave 1. After loading, every cell shows steel. Part way
 * through drawing, some cells show the intro start animation. After enough further frames the
 * intro has ended and no cell carries an animation.
 */
using System.Linq;
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class IntroTests
    {
        [Fact]
        public void CaveIntroCoversTheCaveWithSteelAndUncoversEveryCell()
        {
            eGameDef Game = Play.Start();
            Assert.True(Game.LoadCave(1, true));
            Assert.All(Game.Cave.Cell.Cast<eCellDef>(), C => Assert.Equal(eAnimationID.aSteelWall, C.AnimationD.AnimationID));

            // Frame counts are multiples of GameIndexMax and are drawn through Play.Draw on a
            // hidden device.
            Play.Draw(Game, Game.GameIndexMax * 3);
            Assert.Equal(eCaveIntroStatusDef.cisInProgress, Game.CaveIntro.Status);
            Assert.Contains(Game.Cave.Cell.Cast<eCellDef>(), C => C.AnimationD.AnimationID == eAnimationID.aCaveIntroStart);

            Play.Draw(Game, Game.GameIndexMax * 6);
            Assert.Equal(eCaveIntroStatusDef.cisNone, Game.CaveIntro.Status);
            Assert.All(Game.Cave.Cell.Cast<eCellDef>(), C => Assert.Equal(eAnimationID.aNone, C.AnimationD.AnimationID));
        }
    }
}
