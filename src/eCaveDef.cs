/*
 * Holds one cave as a grid of cell objects with its settings, colour aliases and demo, and moves
 * it to and from an XML file that keeps several caves under /Main/Caves/Cave, each picked by an
 * Index attribute. New builds the grid and resets it through MakeEmpty. The constructor, Assign
 * and Load all go through New first, so every copy or load starts from a fresh bordered cave.
 * SaveAs and Load share one text layout: two characters per cell, an element letter then a
 * direction letter, with one Line_NNN value per row. MakeRandom only rewrites cells inside the
 * border of the grid that already exists.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BoulderDashPortal.Code
{
    public class eCaveDef
    {
        public int SizeX;
        public int SizeY;
        /// <summary>
        /// Indexed as Cell[X, Y], column first, over 0..SizeX-1 and 0..SizeY-1; New replaces the
        /// whole array each time it runs.
        /// </summary>
        public eCellDef[,] Cell;

        public eCaveInfoDef Info = new eCaveInfoDef();
        /// <summary>
        /// Cave number within the file; SaveAs sets it, possibly to a newly appended number, and a
        /// Load sets it once the cave has been read.
        /// </summary>
        public int Index;

        public eDemoDef Demo = new eDemoDef();
        public List<eCaveColorAliasDef> Colors;
        public string ColorSchemaName;

        /// <summary>
        /// Colors is created before New runs, and New leaves it alone.
        /// </summary>
        public eCaveDef(int Index, int SizeX, int SizeY)
        {
            this.Index = Index;
            Colors = new List<eCaveColorAliasDef>();
            New(SizeX, SizeY);
        }

        /// <summary>
        /// Sizes under 5 are raised to 5 so the steel border and the fixed outbox and inbox cells
        /// at (1,1) and (2,1) still fit; New(3, 10) gives a 5 by 10 cave. All earlier cell objects
        /// are dropped and Demo is reset.
        /// </summary>
        public void New(int SizeX, int SizeY)
        {
            int X, Y;

            if (SizeX < 5) SizeX = 5;
            if (SizeY < 5) SizeY = 5;

            this.SizeX = SizeX;
            this.SizeY = SizeY;

            Cell = new eCellDef[SizeX, SizeY];
            for (Y = 0; Y < SizeY; Y++)
                for (X = 0; X < SizeX; X++)
                    Cell[X, Y] = new eCellDef(X, Y);

            MakeEmpty();
            Demo.New();
        }

        /// <summary>
        /// Sets every cell to dirt, then turns the outer rows and columns into steel wall, then
        /// places the outbox and inbox. Animations are set last so they match the final element
        /// types. Cell must already hold SizeX by SizeY cells.
        /// </summary>
        public void MakeEmpty()
        {
            int X, Y;

            for (Y = 0; Y < SizeY; Y++)
                for (X = 0; X < SizeX; X++)
                    Cell[X, Y].ElementType = eElementTypeDef.etDirt;

            for (X = 0; X < SizeX; X++)
            {
                Cell[X, 0].ElementType = eElementTypeDef.etSteelWall;
                Cell[X, SizeY - 1].ElementType = eElementTypeDef.etSteelWall;
            }

            for (Y = 0; Y < SizeY; Y++)
            {
                Cell[0, Y].ElementType = eElementTypeDef.etSteelWall;
                Cell[SizeX - 1, Y].ElementType = eElementTypeDef.etSteelWall;
            }

            // At the minimum size of 5 both cells lie inside the border.
            Cell[1, 1].ElementType = eElementTypeDef.etOutbox;
            Cell[2, 1].ElementType = eElementTypeDef.etInbox;

            for (Y = 0; Y < SizeY; Y++)
                for (X = 0; X < SizeX; X++)
                {
                    // Both animations are derived from the element type, so code that changes
                    // ElementType afterwards has to refresh them the same way, as Load does.
                    Cell[X, Y].AnimationA.ByElementType(Cell[X, Y].ElementType);
                    Cell[X, Y].AnimationEditor.ForEditor(Cell[X, Y].ElementType);
                }
        }

        /// <summary>
        /// Copies only the element type of each cell; the source's info, colours, move directions
        /// and demo are not copied, and New resets this cave's demo. The source grid must be at
        /// least as large as its SizeX and SizeY say.
        /// </summary>
        public void Assign(eCaveDef Cave)
        {
            New(Cave.SizeX, Cave.SizeY);

            int X, Y;

            for (Y = 0; Y < SizeY; Y++)
                for (X = 0; X < SizeX; X++)
                    Cell[X, Y].ElementType = Cave.Cell[X, Y].ElementType;
        }

        /// <summary>
        /// A CaveIndex below 1 appends the cave as a new one: with NumberOfCaves at 3 the cave is
        /// saved as index 4 and the counter becomes 4. Any other index overwrites that cave's node.
        /// An existing file is loaded first, so the other caves in it are kept.
        /// </summary>
        public void SaveAs(string FileName, int CaveIndex)
        {
            eXMLDef Doc = new eXMLDef();
            XmlNode Node;
            XmlNode N;
            int X, Y;
            string S;

            string ColorSchemaXml = "";

            if (System.IO.File.Exists(FileName))
                Doc.Load(FileName);

            if (CaveIndex < 1)
            {
                N = Doc.GetPath(null, "/Main/Game", "", true);
                CaveIndex = Doc.GetValue(N, "NumberOfCaves", 0) + 1;
                Doc.SetValue(N, "NumberOfCaves", CaveIndex.ToString());
            }
            this.Index = CaveIndex;

            Node = Doc.GetPath(null, "/Main/Caves/Cave", "Index=" + CaveIndex.ToString(), true);

            // The stored colour schema is read before InnerText is cleared, because clearing the
            // node removes all its child elements. Its XML is kept whole, name and aliases.
            if (Node != null)
            {
                N = Doc.GetPath(Node, "ColorSchema", "", false);
                if (N != null)
                    ColorSchemaXml = N.InnerXml;

                // Setting InnerText to empty removes every earlier child, so Info and Data are
                // rebuilt from scratch and no Line_ entries from a larger earlier cave can remain.
                Node.InnerText = "";
            }

            N = Doc.GetPath(Node, "Info", "", true);

            Doc.SetValue(N, "SizeX", SizeX.ToString());
            Doc.SetValue(N, "SizeY", SizeY.ToString());
            Doc.SetValue(N, "Caption", Info.Caption);
            Doc.SetValue(N, "WaitingForRockford", Info.WaitingForRockford.ToString());
            Doc.SetValue(N, "SlimePermeability", Info.SlimePermeability.ToString());
            Doc.SetValue(N, "MagicWallLimit", Info.MagicWallLimit.ToString());
            Doc.SetValue(N, "MinDiamondCount", Info.MinDiamondCount.ToString());
            Doc.SetValue(N, "AmoebaSpeedIndex", Info.AmoebaSpeedIndex.ToString());
            Doc.SetValue(N, "AmoebaCountLimit", Info.AmoebaCountLimit.ToString());
            Doc.SetValue(N, "TimeLimit", Info.TimeLimit.ToString());
            Doc.SetValue(N, "DiamondValueMain", Info.DiamondValueMain.ToString());
            Doc.SetValue(N, "DiamondValueSub", Info.DiamondValueSub.ToString());
            Doc.SetValue(N, "TimeValue", Info.TimeValue.ToString());
            Doc.SetValue(N, "BonusLifes", Info.BonusLifes.ToString());

            // The stored schema is written back as it was. Loaded Colors and ColorSchemaName are
            // not saved from here.
            if (ColorSchemaXml != "")
            {
                N = Doc.GetPath(Node, "ColorSchema", "", true);
                if (N != null)
                    N.InnerXml = ColorSchemaXml;
            }

            // Each row becomes one value named Line_ plus the row number padded to three digits,
            // e.g. Line_007, holding 2 * SizeX characters: a boulder at rest writes "B," and a
            // firefly moving left writes "Fl".
            N = Doc.GetPath(Node, "Data", "", true);

            for (Y = 0; Y < SizeY; Y++)
            {
                S = "";
                for (X = 0; X < SizeX; X++)
                {
                    switch (Cell[X, Y].ElementType)
                    {
                        case eElementTypeDef.etEmptySpace: S = S + " "; break;
                        case eElementTypeDef.etDirt: S = S + "."; break;
                        case eElementTypeDef.etInbox: S = S + "I"; break;
                        case eElementTypeDef.etOutbox: S = S + "O"; break;
                        case eElementTypeDef.etSteelWall: S = S + "S"; break;
                        case eElementTypeDef.etWall: S = S + "W"; break;
                        case eElementTypeDef.etMagicWall: S = S + "M"; break;
                        case eElementTypeDef.etExpandWall: S = S + "E"; break;
                        case eElementTypeDef.etBoulder: S = S + "B"; break;
                        case eElementTypeDef.etDiamond: S = S + "D"; break;
                        case eElementTypeDef.etFirefly: S = S + "F"; break;
                        case eElementTypeDef.etButterfly: S = S + "X"; break;
                        case eElementTypeDef.etAmoeba: S = S + "A"; break;
                        case eElementTypeDef.etSlime: S = S + "L"; break;
                        case eElementTypeDef.etRockford: S = S + "R"; break;
                        case eElementTypeDef.etPortal: S = S + "P"; break;
                        // An element type outside this list is written as "!", which Load does not
                        // read back.
                        default: S = S + "!"; break;
                    }

                    switch (Cell[X, Y].MoveDirection)
                    {
                        case eMoveDirection.mdNone: S = S + ","; break;
                        case eMoveDirection.mdLeft: S = S + "l"; break;
                        case eMoveDirection.mdUp: S = S + "u"; break;
                        case eMoveDirection.mdRight: S = S + "r"; break;
                        case eMoveDirection.mdDown: S = S + "d"; break;
                        default: S = S + " "; break;
                    }
                }
                Doc.SetValue(N, "Line_" + Y.ToString("D3"), S);
            }

            Doc.Save(FileName);
        }

        /// <summary>
        /// Returns true only when the cave node, its Info and Data parts and a valid size are all
        /// found. New runs before the size check, so a false return after that point leaves the
        /// grid already reset; when Data is missing, Info and Colors also hold the newly read
        /// values.
        /// </summary>
        public bool Load(string FileName, int CaveIndex)
        {
            bool Result = false;
            eXMLDef Doc = new eXMLDef();
            XmlNode Node;
            XmlNode N;
            int SX, SY;
            int X, Y;
            string S;
            string A, B;
            XmlNodeList NL;
            int I;
            eCaveColorAliasDef Color;

            if (FileName == "")
                return Result;

            if (!System.IO.File.Exists(FileName))
                return Result;

            Doc.Load(FileName);

            Node = Doc.GetPath(null, "/Main/Caves/Cave", "Index=" + CaveIndex.ToString(), false);
            if (Node == null)
                return false;

            N = Doc.GetPath(Node, "Info", "", false);
            if (N == null)
                return false;

            // A missing size reads as -1, which New raises to 5, so the check below rejects it; a
            // stored size below 5 is rejected the same way.
            SX = Doc.GetValue(N, "SizeX", -1);
            SY = Doc.GetValue(N, "SizeY", -1);
            New(SX, SY);
            if (SizeX != SX || SizeY != SY)
                return false;

            Info.Caption = Doc.GetValue(N, "Caption");
            // An empty caption is replaced with a generated one, e.g. "Cave Level 3" for index 3.
            if (Info.Caption == "")
                Info.Caption = "Cave Level " + CaveIndex.ToString();
            Info.WaitingForRockford = Doc.GetValue(N, "WaitingForRockford", 5);
            // Slime Permeability
            Info.SlimePermeability = Doc.GetValue(N, "SlimePermeability", 25);
            Info.MagicWallLimit = Doc.GetValue(N, "MagicWallLimit", 100);
            Info.MinDiamondCount = Doc.GetValue(N, "MinDiamondCount", 1);
            Info.AmoebaSpeedIndex = Doc.GetValue(N, "AmoebaSpeedIndex", 20);
            Info.AmoebaCountLimit = Doc.GetValue(N, "AmoebaCountLimit", 100);
            Info.TimeLimit = Doc.GetValue(N, "TimeLimit", 750);
            Info.DiamondValueMain = Doc.GetValue(N, "DiamondValueMain", 10.0);
            Info.DiamondValueSub = Doc.GetValue(N, "DiamondValueSub", 20.0);
            Info.TimeValue = Doc.GetValue(N, "TimeValue", 1.0);
            Info.BonusLifes = Doc.GetValue(N, "BonusLifes", 0);
            // A negative number of bonus lives is clamped to zero.
            if (Info.BonusLifes < 0)
                Info.BonusLifes = 0;

            Colors.Clear();

            // ColorSchemaName becomes the empty string when the schema or its Name element is
            // absent.
            N = Doc.GetPath(Node, "ColorSchema/Name", "", false);
            if (N != null)
                ColorSchemaName = N.InnerText;
            else
                ColorSchemaName = "";

            N = Doc.GetPath(Node, "ColorSchema", "", false);
            if (N != null)
            {
                NL = N.SelectNodes("Aliases/Color");
                if (NL != null)
                {
                    for (I = 0; I < NL.Count; I++)
                    {
                        // The entry is added before parsing, so a bad node still yields an entry:
                        // a missing Name attribute or text that is not hexadecimal gives an empty
                        // name and value 0. The list length therefore equals the node count.
                        Color = new eCaveColorAliasDef();
                        Colors.Add(Color);
                        try
                        {
                            Color.Name = NL[I].Attributes["Name"].Value;
                            // The text is read as base 16, so "FF8000" gives 16744448.
                            Color.Value = Convert.ToInt32(NL[I].InnerText, 16);
                        }
                        catch
                        {
                            Color.Name = "";
                            Color.Value = 0;
                        }
                    }
                }
            }

            N = Doc.GetPath(Node, "Data", "", false);
            if (N == null)
                return false;

            for (Y = 0; Y < SizeY; Y++)
            {
                // Cell X reads characters 2X and 2X+1 of the row, which is the layout SaveAs
                // writes.
                S = Doc.GetValue(N, "Line_" + Y.ToString("D3"));
                for (X = 0; X < SizeX; X++)
                {
                    A = S.Substring(X * 2, 1);
                    B = S.Substring(X * 2 + 1, 1);

                    // A letter not in this chain leaves the element New put there: dirt inside,
                    // steel wall on the border.
                    if (A == " ") Cell[X, Y].ElementType = eElementTypeDef.etEmptySpace;
                    else if (A == ".") Cell[X, Y].ElementType = eElementTypeDef.etDirt;
                    else if (A == "I") Cell[X, Y].ElementType = eElementTypeDef.etInbox;
                    else if (A == "O") Cell[X, Y].ElementType = eElementTypeDef.etOutbox;
                    else if (A == "S") Cell[X, Y].ElementType = eElementTypeDef.etSteelWall;
                    else if (A == "W") Cell[X, Y].ElementType = eElementTypeDef.etWall;
                    else if (A == "M") Cell[X, Y].ElementType = eElementTypeDef.etMagicWall;
                    else if (A == "E") Cell[X, Y].ElementType = eElementTypeDef.etExpandWall;
                    else if (A == "B") Cell[X, Y].ElementType = eElementTypeDef.etBoulder;
                    else if (A == "D") Cell[X, Y].ElementType = eElementTypeDef.etDiamond;
                    else if (A == "F") Cell[X, Y].ElementType = eElementTypeDef.etFirefly;
                    else if (A == "X") Cell[X, Y].ElementType = eElementTypeDef.etButterfly;
                    else if (A == "A") Cell[X, Y].ElementType = eElementTypeDef.etAmoeba;
                    else if (A == "L") Cell[X, Y].ElementType = eElementTypeDef.etSlime;
                    else if (A == "R") Cell[X, Y].ElementType = eElementTypeDef.etRockford;
                    else if (A == "P") Cell[X, Y].ElementType = eElementTypeDef.etPortal;

                    // An unknown direction character leaves MoveDirection as it was.
                    if (B == ",") Cell[X, Y].MoveDirection = eMoveDirection.mdNone;
                    else if (B == "l") Cell[X, Y].MoveDirection = eMoveDirection.mdLeft;
                    else if (B == "u") Cell[X, Y].MoveDirection = eMoveDirection.mdUp;
                    else if (B == "r") Cell[X, Y].MoveDirection = eMoveDirection.mdRight;
                    else if (B == "d") Cell[X, Y].MoveDirection = eMoveDirection.mdDown;

                    Cell[X, Y].AnimationA.ByElementType(Cell[X, Y].ElementType);
                    Cell[X, Y].AnimationEditor.ForEditor(Cell[X, Y].ElementType);
                    Cell[X, Y].Used = false;
                }
            }

            Index = CaveIndex;
            // The demo is read from the same file and cave index only after the cave itself has
            // loaded.
            Demo.Load(FileName, CaveIndex);

            Result = true;
            return Result;
        }

        /// <summary>
        /// Runs only when both sides exceed 5, and touches only cells inside the border, so the
        /// steel frame stays. Each inner cell is drawn on its own from a new Random; a draw that
        /// matches no listed choice gives dirt.
        /// </summary>
        public void MakeRandom()
        {
            int X, Y;
            Random R = new Random();
            eElementTypeDef AType;
            int Dir;

            if (SizeX > 5 && SizeY > 5)
            {
                for (Y = 1; Y < SizeY - 1; Y++)
                    for (X = 1; X < SizeX - 1; X++)
                    {
                        switch (R.Next(5))
                        {
                            case 1: AType = eElementTypeDef.etEmptySpace; break;
                            case 2: AType = eElementTypeDef.etFirefly; break;
                            case 3: AType = eElementTypeDef.etButterfly; break;
                            case 4: AType = eElementTypeDef.etBoulder; break;
                            case 5: AType = eElementTypeDef.etDiamond; break;
                            case 6: AType = eElementTypeDef.etWall; break;
                            case 7: AType = eElementTypeDef.etSteelWall; break;
                            default: AType = eElementTypeDef.etDirt; break;
                        }
                        Cell[X, Y].ElementType = AType;
                        Cell[X, Y].Used = false;
                        Cell[X, Y].Processed = false;
                        if (AType == eElementTypeDef.etFirefly || AType == eElementTypeDef.etButterfly)
                        {
                            // Fireflies and butterflies get a random direction: R.Next(4) yields 0
                            // to 3, which becomes enum values 1 to 4.
                            Dir = R.Next(4);
                            Cell[X, Y].MoveDirection = (eMoveDirection)(Dir + 1);
                        }
                    }

                // The start corner is fixed afterwards: outbox and inbox as in MakeEmpty, and dirt
                // on three cells next to the inbox so they never hold random elements.
                Cell[1, 1].ElementType = eElementTypeDef.etOutbox;
                Cell[2, 1].ElementType = eElementTypeDef.etInbox;
                Cell[3, 1].ElementType = eElementTypeDef.etDirt;
                Cell[2, 2].ElementType = eElementTypeDef.etDirt;
                Cell[3, 2].ElementType = eElementTypeDef.etDirt;
            }
        }
                
    }
}
