using System;
using System.IO;
using System.Linq;
using System.Text;
using BoulderDashPortal.Code;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The game reads and writes its files relative to the working directory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoulderDashPortal.Tests
{
    /// <summary>
    /// Starts the game's own classes the way Main joins them, in a fresh folder per test.
    /// </summary>
    static class Play
    {
        public static string Shipped = Path.Combine(AppContext.BaseDirectory, "BoulderDashPortal.XML");

        /// <summary>
        /// A new eGameDef in a fresh working folder that holds the given BoulderDashPortal.XML, or a
        /// copy of the shipped one.
        /// </summary>
        public static eGameDef Start(string Xml = null)
        {
            string Dir = Path.Combine(Path.GetTempPath(), "bdp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "BoulderDashPortal.XML"), Xml ?? File.ReadAllText(Shipped));
            Directory.SetCurrentDirectory(Dir);
            return new eGameDef(1280, 1024);
        }

        /// <summary>
        /// A file with one cave, index 1, from rows of one element letter a cell; creatures start
        /// with no direction and the inbox opens at once unless Info says otherwise.
        /// </summary>
        public static string Cave(string Info, params string[] Rows)
        {
            StringBuilder Xml = new StringBuilder("<Main><Game><NumberOfCaves>1</NumberOfCaves></Game><Caves><Cave Index=\"1\"><Info>");
            Xml.Append(Info + "<SizeX>" + Rows[0].Length + "</SizeX><SizeY>" + Rows.Length + "</SizeY><WaitingForRockford>0</WaitingForRockford></Info><Data>");
            for (int Y = 0; Y < Rows.Length; Y++)
                Xml.Append("<Line_" + Y.ToString("D3") + ">" + string.Concat(Rows[Y].Select(C => C + ",")) + "</Line_" + Y.ToString("D3") + ">");
            return Xml.Append("</Data></Cave></Caves></Main>").ToString();
        }

        /// <summary>
        /// Starts the game on a cave written by Cave and loads it for play as Main does.
        /// </summary>
        public static eGameDef Loaded(string Info, params string[] Rows)
        {
            eGameDef Game = Start(Cave(Info, Rows));
            Assert.True(Game.LoadCave(1, true));
            return Game;
        }

        /// <summary>
        /// Loaded, then run until Rockford stands in the inbox's cell.
        /// </summary>
        public static eGameDef Hatched(string Info, params string[] Rows)
        {
            eGameDef Game = Loaded(Info, Rows);
            Hatch(Game);
            return Game;
        }

        public static void Hatch(eGameDef Game)
        {
            for (int I = 0; I < 50 && Game.Cave.Cell[Game.CaveEngine.RockfordX, Game.CaveEngine.RockfordY].ElementType != eElementTypeDef.etRockford; I++)
                Game.CaveEngine.NextCycle();
            Assert.Equal(eElementTypeDef.etRockford, Game.Cave.Cell[Game.CaveEngine.RockfordX, Game.CaveEngine.RockfordY].ElementType);
        }

        /// <summary>
        /// One cave cycle with the given keys held, as Main hands them to the engine.
        /// </summary>
        public static void Step(eGameDef Game, bool Left = false, bool Right = false, bool Up = false, bool Down = false, bool Control = false, bool Shift = false)
        {
            Game.CaveEngine.SetKeyboard(Left, Right, Up, Down, Control, Shift);
            Game.CaveEngine.NextCycle();
        }

        /// <summary>
        /// Cave 1 of the shipped file from the inbox to the outbox, one letter a cycle: five
        /// diamonds on the way.
        /// </summary>
        public const string CaveOneRoute = "RRRRRRRURDDDDDLLLDDDRURRRRDDRRRRR";

        /// <summary>
        /// One cycle a letter (L, R, U, D) with that arrow held.
        /// </summary>
        public static void Keys(eGameDef Game, string Moves)
        {
            foreach (char M in Moves)
                Step(Game, Left: M == 'L', Right: M == 'R', Up: M == 'U', Down: M == 'D');
        }

        static SpriteBatch Batch;

        /// <summary>
        /// Draws Frames frames of play as Main.Draw does, on a graphics device of a window that is
        /// never shown (the tests run under Xvfb); fonts stay unset, so no text is drawn.
        /// </summary>
        public static void Draw(eGameDef Game, int Frames)
        {
            if (Batch == null)
            {
                GraphicsDeviceManager Graphics = new GraphicsDeviceManager(new Microsoft.Xna.Framework.Game());
                ((IGraphicsDeviceManager)Graphics).CreateDevice();
                Batch = new SpriteBatch(Graphics.GraphicsDevice);
            }
            Game.spriteBatch = Batch;
            Game.ImageElements = new Texture2D(Batch.GraphicsDevice, 1, 1);
            for (int I = 0; I < Frames; I++)
            {
                Batch.Begin();
                Game.DrawCave();
                Batch.End();
            }
        }

        public static void Cycles(eGameDef Game, int Count)
        {
            for (int I = 0; I < Count; I++) Game.CaveEngine.NextCycle();
        }

        public static int Count(eGameDef Game, eElementTypeDef Type)
        {
            return Game.Cave.Cell.Cast<eCellDef>().Count(C => C.ElementType == Type);
        }

        public static eElementTypeDef At(eGameDef Game, int X, int Y)
        {
            return Game.Cave.Cell[X, Y].ElementType;
        }
    }
}
