/*
 * Checks demo recording and replay against the cave-1 Demo node of BoulderDashPortal.XML, which
 * StoredDemo rereads from disk after each save. A played route is stored only when its score beats
 * the stored one. A key held on the first recorded frame returns on the first replayed frame. The
 * shipped demo of cave 1, run in demo mode, brings Rockford to the outbox.
 */
using System.Xml;
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class DemoTests
    {
        static XmlNode StoredDemo()
        {
            XmlDocument Doc = new XmlDocument();
            Doc.Load("BoulderDashPortal.XML");
            return Doc.SelectSingleNode("/Main/Caves/Cave[@Index=1]/Demo");
        }

        [Fact]
        public void PlayedCaveIsRecordedAndSavedOnlyOverALowerScore()
        {
            eGameDef Game = Play.Start();
            Assert.True(Game.LoadCave(1, true));
            Game.Cave.Demo.InitPlay();
            Play.Hatch(Game);
            Play.Keys(Game, Play.CaveOneRoute);
            Assert.True(Game.CaveEngine.aRockfordInOutbox);
            Game.Cave.Demo.RecordFinish();

            XmlNode Stored = StoredDemo();
            double Score = double.Parse(Stored["Score"].InnerText);
            // A score one below the stored one must leave the node unchanged; one above must
            // replace both Score and Data.
            Game.Cave.Demo.Save("BoulderDashPortal.XML", 1, Score - 1);
            Assert.Equal(Stored.OuterXml, StoredDemo().OuterXml);

            Game.Cave.Demo.Save("BoulderDashPortal.XML", 1, Score + 1);
            Assert.Equal((Score + 1).ToString(), StoredDemo()["Score"].InnerText);
            Assert.Equal(Game.Cave.Demo.RecordData, StoredDemo()["Data"].InnerText);
        }

        [Fact]
        public void AKeyHeldOnTheFirstRecordedFrameReplaysOnThatFrame()
        {
            eDemoDef Demo = Play.Start().Cave.Demo;
            Demo.RecordInit();
            Demo.Record(false, true, false, false, false, false);
            Demo.RecordFinish();
            // double.MaxValue beats any stored score, so the one-frame recording is written before
            // InitPlay reads it back.
            Demo.Save("BoulderDashPortal.XML", 1, double.MaxValue);

            Demo.InitPlay();
            Demo.Play(out _, out bool Right, out _, out _, out _, out _);
            Assert.True(Right);
        }

        [Fact]
        public void ShippedDemoOfCaveOneReplaysToTheOutbox()
        {
            eGameDef Game = Play.Start();
            Game.CaveEngine.aDemoMode = true;
            Assert.True(Game.LoadCave(1, true));
            // The demo flag set before loading must survive LoadCave, so the engine replays the
            // stored keys.
            Assert.True(Game.CaveEngine.aDemoMode);
            Game.Cave.Demo.RecordInit();

            // At most 200 cycles, stopping as soon as Rockford reaches the outbox, so a replay
            // that goes wrong fails instead of running on.
            for (int I = 0; I < 200 && !Game.CaveEngine.aRockfordInOutbox; I++)
                Game.CaveEngine.NextCycle();

            Assert.True(Game.CaveEngine.aRockfordInOutbox);
        }
    }
}
