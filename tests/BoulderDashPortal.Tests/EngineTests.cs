/*
 * Exercises the cave engine's rules one behaviour at a time, on small caves written by Play from
 * letter rows. It covers digging, collecting, pushing, the outbox, falling boulders, firefly and
 * butterfly explosions, the magic wall, the expanding wall, portals, the time limit and slime.
 * Each test advances with arrow keys through Play.Keys and Play.Step or with bare NextCycle calls.
 * It then reads cells with Play.At as (X, Y) and reads the engine's counters and flags.
 */
using System.Linq;
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    /// <summary>
    /// The play jobs of eCaveEngineDef, driven through SetKeyboard and NextCycle as Main drives them.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void RockfordDigsAndCollectsDiamondsAndTheMinimumOpensTheOutboxWithOneFlash()
        {
            eGameDef Game = Play.Hatched("<MinDiamondCount>2</MinDiamondCount><DiamondValueMain>10</DiamondValueMain><DiamondValueSub>25</DiamondValueSub>",
                "SSSSSSS",
                "SI.DDDS",
                "SSSSSSS",
                "SSSSSSS",
                "SSSSSSS");
            eCaveEngineDef Engine = Game.CaveEngine;

            // Rockford starts at (1, 1); the step right digs the dirt at (2, 1) and moves him onto
            // it.
            Play.Keys(Game, "R");
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 2, 1));
            Assert.Equal(eElementTypeDef.etEmptySpace, Play.At(Game, 1, 1));
            Play.Keys(Game, "R");
            Game.CaveEngine.NextCycle();
            Assert.Equal(1, Engine.aDiamondCount);
            // The first diamond is worth DiamondValueMain, 10.
            Assert.Equal(10, Engine.aScore);
            Assert.False(Engine.aOutboxActive);

            Play.Keys(Game, "R");
            Game.CaveEngine.NextCycle();
            // The second diamond meets MinDiamondCount 2, which opens the outbox and raises the
            // flash.
            Assert.True(Engine.aOutboxActive);
            Assert.True(Engine.aFlash);
            // Clearing aFlash by hand and running one more cycle shows that the flash is raised
            // once, not on every cycle while the outbox is open.
            Engine.aFlash = false;
            Game.CaveEngine.NextCycle();
            Assert.False(Engine.aFlash);

            Play.Keys(Game, "R");
            Game.CaveEngine.NextCycle();
            Assert.Equal(3, Engine.aDiamondCount);
            // A diamond beyond the minimum is worth DiamondValueSub, so 2 × 10 + 25 = 45.
            Assert.Equal(2 * 10 + 25, Engine.aScore);
        }

        [Fact]
        public void InactiveOutboxBlocksRockfordAndTheActiveOneTakesHimIn()
        {
            eGameDef Game = Play.Hatched("<MinDiamondCount>1</MinDiamondCount>",
                "SSSSSS",
                "S DIOS",
                "SSSSSS",
                "SSSSSS",
                "SSSSSS");

            // Stepping right into the outbox before any diamond is taken leaves both cells as they
            // were.
            Play.Keys(Game, "R");
            Assert.Equal(eElementTypeDef.etOutbox, Play.At(Game, 4, 1));
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 3, 1));

            // L takes the diamond at (2, 1), which meets MinDiamondCount 1; the two R steps walk
            // back and into the now open outbox at (4, 1).
            Play.Keys(Game, "LRR");
            Assert.True(Game.CaveEngine.aRockfordInOutbox);
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 4, 1));
        }

        [Fact]
        public void FallingBoulderKillsRockford()
        {
            eGameDef Game = Play.Hatched("",
                "SSSSS",
                "S B S",
                "S . S",
                "S I S",
                "SSSSS");

            // Control with Up clears the dirt above without moving Rockford, which opens the way
            // for the boulder.
            Play.Step(Game, Up: true, Control: true);
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 2, 3));
            Assert.Equal(eElementTypeDef.etEmptySpace, Play.At(Game, 2, 2));
            Assert.False(Game.CaveEngine.aRockfordIsDead);

            // Two free cycles bring the boulder down through the cleared cell onto Rockford.
            Play.Cycles(Game, 2);
            Assert.True(Game.CaveEngine.aRockfordIsDead);
        }

        [Fact]
        public void RockfordPushesABoulderIntoEmptySpace()
        {
            eGameDef Game = Play.Hatched("",
                "SSSSSS",
                "SIB  S",
                "SSSSSS",
                "SSSSSS",
                "SSSSSS");

            Play.Keys(Game, "R");

            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 2, 1));
            Assert.Equal(eElementTypeDef.etBoulder, Play.At(Game, 3, 1));
        }

        [Fact]
        public void FireflyBesideRockfordExplodesAndKillsHim()
        {
            eGameDef Game = Play.Hatched("",
                "SSSSSS",
                "SI F S",
                "SSSSSS",
                "SSSSSS",
                "SSSSSS");

            // The step right puts Rockford at (2, 1), beside the firefly at (3, 1). One more cycle
            // lets it explode, and the emptied cell where Rockford stood shows that the blast
            // reached him.
            Play.Keys(Game, "R");
            Game.CaveEngine.NextCycle();

            Assert.True(Game.CaveEngine.aRockfordIsDead);
            Assert.Equal(0, Play.Count(Game, eElementTypeDef.etFirefly));
            Assert.Equal(eElementTypeDef.etEmptySpace, Play.At(Game, 2, 1));
        }

        [Fact]
        public void BoulderFallingOnAButterflyLeavesNineDiamonds()
        {
            eGameDef Game = Play.Loaded("",
                "SSSSSSS",
                "S  B  S",
                "S     S",
                "S  X  S",
                "S     S",
                "SSSSSSS");

            // Two cycles bring the boulder from (3, 1) down onto the butterfly at (3, 3); nine
            // diamonds fit a three-by-three block around it.
            Play.Cycles(Game, 2);

            Assert.Equal(0, Play.Count(Game, eElementTypeDef.etButterfly));
            Assert.Equal(9, Play.Count(Game, eElementTypeDef.etDiamond));
        }

        [Fact]
        public void MagicWallTurnsAFallingBoulderIntoADiamondUntilItsLimitRunsOut()
        {
            eGameDef Game = Play.Loaded("<MagicWallLimit>3</MagicWallLimit>",
                "SSSSS",
                "S B S",
                "S   S",
                "SMMMS",
                "S   S",
                "S   S",
                "SSSSS");

            // In two cycles the boulder reaches (2, 2) and then passes through the wall at (2, 3),
            // coming out at (2, 4) as a diamond.
            Play.Cycles(Game, 2);
            Assert.True(Game.CaveEngine.aMagicWallActive);
            Assert.Equal(eElementTypeDef.etDiamond, Play.At(Game, 2, 4));

            // After three more cycles, with MagicWallLimit 3, the wall is no longer active.
            Play.Cycles(Game, 3);
            Assert.False(Game.CaveEngine.aMagicWallActive);
            // A fresh boulder dropped once the wall has expired is swallowed: no boulder remains,
            // and the one diamond is the earlier one.
            Game.Cave.Cell[2, 1].ElementType = eElementTypeDef.etBoulder;
            Play.Cycles(Game, 3);
            Assert.Equal(0, Play.Count(Game, eElementTypeDef.etBoulder));
            Assert.Equal(1, Play.Count(Game, eElementTypeDef.etDiamond));
        }

        [Fact]
        public void ExpandingWallGrowsSidewaysIntoEmptySpaceOnly()
        {
            eGameDef Game = Play.Loaded("",
                "SSSSSSS",
                "S. E  S",
                "S     S",
                "SSSSSSS",
                "SSSSSSS");

            // Three cycles fill (2, 1), (4, 1) and (5, 1). The dirt at (1, 1) stops growth to the
            // left, and the count of four shows that the empty row below stays empty.
            Play.Cycles(Game, 3);

            Assert.Equal(eElementTypeDef.etDirt, Play.At(Game, 1, 1));
            Assert.True(new[] { 2, 3, 4, 5 }.All(X => Play.At(Game, X, 1) == eElementTypeDef.etExpandWall));
            Assert.Equal(4, Play.Count(Game, eElementTypeDef.etExpandWall));
        }

        [Fact]
        public void CtrlAndShiftSetThePortalsAndRockfordWalksThroughThem()
        {
            eGameDef Game = Play.Hatched("",
                "SSSSSSS",
                "SPI  PS",
                "SSSSSSS",
                "SSSSSSS",
                "SSSSSSS");
            ePortalDef Portal = Game.CaveEngine.Portal;

            // Control with Left puts the orange portal on the cell to Rockford's left, with Side
            // naming the face toward him; Shift with Right does the same for blue at (5, 1).
            Play.Step(Game, Left: true, Control: true);
            Assert.Equal(ePortalSide.psRight, Portal.Orange.Side);
            Assert.Equal(1, Portal.Orange.X);
            Play.Keys(Game, "RR");
            Play.Step(Game, Right: true, Shift: true);
            Assert.Equal(ePortalSide.psLeft, Portal.Blue.Side);
            Assert.Equal(5, Portal.Blue.X);

            // Three steps left take Rockford from (4, 1) past (2, 1) into the orange portal. He
            // comes out of the blue portal's left face at (4, 1), and only one Rockford cell
            // remains.
            Play.Keys(Game, "LLL");
            Play.Cycles(Game, 2);

            Assert.Equal(4, Game.CaveEngine.RockfordX);
            Assert.Equal(eElementTypeDef.etRockford, Play.At(Game, 4, 1));
            Assert.Equal(1, Play.Count(Game, eElementTypeDef.etRockford));
        }

        [Fact]
        public void TimeRunsOutAfterTimeLimitCyclesAndNothingMovesAfter()
        {
            eGameDef Game = Play.Loaded("<TimeLimit>4</TimeLimit>",
                "SSSSS",
                "S B S",
                "S   S",
                "S   S",
                "S   S",
                "S   S",
                "S   S",
                "SSSSS");

            Play.Cycles(Game, 4);
            Assert.Equal(0, Game.CaveEngine.aTime);
            // By the time aTime reaches 0, the boulder has fallen from row 1 to row 4.
            Assert.Equal(eElementTypeDef.etBoulder, Play.At(Game, 2, 4));

            // Three more cycles leave aTime at 0 and the boulder at row 4, even though the space
            // below it is open.
            Play.Cycles(Game, 3);
            Assert.Equal(0, Game.CaveEngine.aTime);
            Assert.Equal(eElementTypeDef.etBoulder, Play.At(Game, 2, 4));
        }

        [Fact]
        public void SlimeLetsABoulderThroughAfterTheSameCyclesEachTime()
        {
            int[] Passed = new int[2];
            // Two fresh loads of the same cave must let the boulder through after the same number
            // of cycles, so the slime's timing repeats from load to load.
            for (int Run = 0; Run < 2; Run++)
            {
                eGameDef Game = Play.Loaded("<SlimePermeability>5</SlimePermeability>",
                    "SSSSS",
                    "S B S",
                    "S L S",
                    "S   S",
                    "S   S",
                    "SSSSS");
                // Counts cycles until the boulder leaves (2, 1), capped at 100 so that a boulder
                // held for good fails the test instead of looping forever.
                while (Passed[Run] < 100 && Play.At(Game, 2, 1) == eElementTypeDef.etBoulder)
                {
                    Game.CaveEngine.NextCycle();
                    Passed[Run]++;
                }
                // Two more cycles carry the boulder past the slime at (2, 2) to (2, 4) while the
                // slime stays in place.
                Play.Cycles(Game, 2);
                Assert.Equal(eElementTypeDef.etSlime, Play.At(Game, 2, 2));
                Assert.Equal(eElementTypeDef.etBoulder, Play.At(Game, 2, 4));
            }
            Assert.Equal(Passed[0], Passed[1]);
            Assert.True(Passed[0] < 100);
        }
    }
}
