using System.Linq;
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class AmoebaTests
    {
        static int Count(eGameDef Game, eElementTypeDef Type)
        {
            return Game.Cave.Cell.Cast<eCellDef>().Count(C => C.ElementType == Type);
        }

        [Fact]
        public void AmoebaWithRoomGrowsUntilItsCountLimitTurnsItIntoBoulders()
        {
            eGameDef Game = Play.Start(Play.Cave("<AmoebaSpeedIndex>1</AmoebaSpeedIndex><AmoebaCountLimit>6</AmoebaCountLimit>",
                "SSSSSSSSSS",
                "S        S",
                "S        S",
                "S   A    S",
                "S        S",
                "S        S",
                "SSSSSSSSSS"));
            Assert.True(Game.LoadCave(1, true));

            Game.CaveEngine.NextCycle();
            Game.CaveEngine.NextCycle();
            Assert.True(Count(Game, eElementTypeDef.etAmoeba) > 2);
            Assert.Equal(0, Count(Game, eElementTypeDef.etDiamond));

            for (int I = 0; I < 10; I++) Game.CaveEngine.NextCycle();
            Assert.Equal(0, Count(Game, eElementTypeDef.etAmoeba));
            Assert.Equal(6, Count(Game, eElementTypeDef.etBoulder));
        }

        [Fact]
        public void WalledInAmoebaTurnsIntoDiamonds()
        {
            eGameDef Game = Play.Start(Play.Cave("",
                "SSSSS",
                "SWWWS",
                "SWAWS",
                "SWWWS",
                "SSSSS"));
            Assert.True(Game.LoadCave(1, true));

            Game.CaveEngine.NextCycle();
            Game.CaveEngine.NextCycle();

            Assert.Equal(eElementTypeDef.etDiamond, Play.At(Game, 2, 2));
        }
    }
}
