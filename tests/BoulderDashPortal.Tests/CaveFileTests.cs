/*
 * Checks how caves persist in the working copy of BoulderDashPortal.XML. SaveAs over an existing
 * index keeps the cave's colour schema. SaveAs with -1 appends a new cave and moves the cave's
 * Index to it. GetPath with auto-create does not add a second element when its predicate holds a
 * quoted attribute value.
 */
using BoulderDashPortal.Code;
using Xunit;

namespace BoulderDashPortal.Tests
{
    public class CaveFileTests
    {
        [Fact]
        public void EditorSaveKeepsTheColourSchemaAndSaveAsNewAppendsACave()
        {
            eGameDef Game = Play.Start();
            Assert.True(Game.LoadCave(2, true));
            Game.Cave.Cell[3, 3].ElementType = eElementTypeDef.etWall;

            Game.Cave.SaveAs("BoulderDashPortal.XML", Game.Cave.Index);
            // A second cave object reads the file back, so the checks see what was written to disk
            // and not the game's own copy.
            eCaveDef Saved = new eCaveDef(0, 5, 5);
            Assert.True(Saved.Load("BoulderDashPortal.XML", 2));
            Assert.Equal(eElementTypeDef.etWall, Saved.Cell[3, 3].ElementType);
            Assert.Equal("Default", Saved.ColorSchemaName);
            Assert.Equal("Dirt", Saved.Colors[0].Name);
            Assert.Equal(0x3050A0, Saved.Colors[0].Value);

            Game.Cave.SaveAs("BoulderDashPortal.XML", -1);
            // The asserted 4 relies on the shipped file holding three caves, so the appended cave
            // becomes the fourth.
            Assert.Equal(4, Game.Cave.Index);
            Assert.Equal(4, Game.Editor.GetCaveCount());
            Assert.True(Saved.Load("BoulderDashPortal.XML", 4));
            Assert.Equal(eElementTypeDef.etWall, Saved.Cell[3, 3].ElementType);
        }

        [Fact]
        public void AutoCreateWithAQuotedPredicateFindsTheElementItCreated()
        {
            eXMLDef Doc = new eXMLDef();
            Doc.GetPath(null, "/Main/Schema", "Name=\"Dark\"", true);
            // The second identical call must find the element the first one created, leaving one
            // Schema for the XPath count.
            Doc.GetPath(null, "/Main/Schema", "Name=\"Dark\"", true);
            Assert.Equal(1, Doc.XML.SelectNodes("/Main/Schema[@Name='Dark']").Count);
        }
    }
}
