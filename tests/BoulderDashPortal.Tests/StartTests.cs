/*
 * Checks on the shipped cave 1 that Rockford hatches and that a held right arrow moves him one
 * cell, leaving empty space in the cell he left.
 */
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class StartTests
    {
        [Fact]
        public void RockfordHatchesInCaveOneAndWalksRight()
        {
            eGameDef Game = Play.Start();
            Assert.True(Game.LoadCave(1, true));
            Play.Hatch(Game);
            int X = Game.CaveEngine.RockfordX, Y = Game.CaveEngine.RockfordY;

            Play.Step(Game, Right: true);
            // A cycle without keys follows the step before the position and both cells are
            // checked.
            Game.CaveEngine.NextCycle();

            Assert.Equal(X + 1, Game.CaveEngine.RockfordX);
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, X + 1, Y));
            Assert.Equal(eElementTypeDef.etEmptySpace, Play.At(Game, X, Y));
        }
    }
}
