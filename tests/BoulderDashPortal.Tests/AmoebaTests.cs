/*
 * Checks amoeba behaviour on caves built by Play.Loaded. An amoeba with room spreads and, at the
 * count limit given in the Info, turns wholly into boulders, while one closed in by walls turns
 * into a diamond.
 */
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class AmoebaTests
    {
        [Fact]
        public void AmoebaWithRoomGrowsUntilItsCountLimitTurnsItIntoBoulders()
        {
            eGameDef Game = Play.Loaded("<AmoebaSpeedIndex>1</AmoebaSpeedIndex><AmoebaCountLimit>6</AmoebaCountLimit>",
                "SSSSSSSSSS",
                "S        S",
                "S        S",
                "S   A    S",
                "S        S",
                "S        S",
                "SSSSSSSSSS");

            // Two cycles are enough for growth to show, and no diamond may appear while the amoeba
            // still has room.
            Play.Cycles(Game, 2);
            Assert.True(Play.Count(Game, eElementTypeDef.etAmoeba) > 2);
            Assert.Equal(0, Play.Count(Game, eElementTypeDef.etDiamond));

            Play.Cycles(Game, 10);
            Assert.Equal(0, Play.Count(Game, eElementTypeDef.etAmoeba));
            // Six boulders match AmoebaCountLimit 6, so the amoeba turns at that size rather than
            // growing on.
            Assert.Equal(6, Play.Count(Game, eElementTypeDef.etBoulder));
        }

        [Fact]
        public void WalledInAmoebaTurnsIntoDiamonds()
        {
            eGameDef Game = Play.Loaded("",
                "SSSSS",
                "SWWWS",
                "SWAWS",
                "SWWWS",
                "SSSSS");

            Play.Cycles(Game, 2);

            // Cell (2, 2) is the amoeba's own cell, with walls on all eight sides.
            Assert.Equal(eElementTypeDef.etDiamond, Play.At(Game, 2, 2));
        }
    }
}
