/*
 * Holds the game's shared state and draws each frame for the current GameControl state: the title
 * screen, the running cave with its flash, or the editor. Any fade overlay and status text follow.
 * The constructor builds the cave, view, engine, colours and editor and reads the cave count and
 * frame-rate setting from the XML file. LoadCave loads a cave and, when asked, resets engine,
 * view, flash and colours and starts the reveal. While playing, DrawCave counts draws; every
 * GameIndexMax unpaused draws it advances the engine and the reveal one cycle, with the draws in
 * between giving sub-cell movement.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BoulderDashPortal.Code
{
    class eGameDef
    {
        /* **********************************************************
        *  Decl.
        */
        public eCaveDef Cave;
        public eViewDef View;
        public eCaveEngineDef CaveEngine;
        public eColorsDef Colors;
        public SpriteBatch spriteBatch;
        public SpriteFont FontArial;
        public SpriteFont FontArial_B;
        public SpriteFont FontArialNarrow;
        public int ScreenWidth;
        public int ScreenHeight;
        public Texture2D ImageElements;
        public Texture2D Flash;
        public Texture2D IntroScreen;
        public Texture2D Fade;
        public Texture2D ImageEditor;
        /// <summary>
        /// Created in the field initializer, so Gfx.CellSize is ready when the constructor passes
        /// it to View and Editor.
        /// </summary>
        public eGraphicsDef Gfx = new eGraphicsDef("BoulderDashPortal.XML");
        /// <summary>
        /// DT marks the start of the current frame-rate window, and Frames counts UpdateFrameRate
        /// calls within it.
        /// </summary>
        private DateTime DT = DateTime.Now;
        private TimeSpan TS = new TimeSpan();
        private int Frames;
        public int FrameRate;
        /// <summary>
        /// Draw counter for looping animations, wrapping from AnimationIndexMax-1 back to 0.
        /// </summary>
        public int AnimationIndex;
        public int AnimationIndexMax;
        /// <summary>
        /// Sub-cycle step: every GameIndexMax steps the engine runs one cycle, and the step in
        /// between sets how far movement between cells has progressed.
        /// </summary>
        public int GameIndex;
        public int GameIndexMax;
        /// <summary>
        /// Flash overlay step, running over twice the draws of one game cycle.
        /// </summary>
        public int FlashIndex;
        public int FlashIndexMax;
        public eGameControlDef GameControl;
        public int CaveIndex;
        public int CaveCount;
        public bool aShowFrameRate;
        /// <summary>
        /// Green level of the pulsing demo text, moved by DemoTextColorValueDir each draw and
        /// reversed at 0 and 255.
        /// </summary>
        private int DemoTextColorValue;
        private int DemoTextColorValueDir = 8;
        public eEditorDef Editor;
        /// <summary>
        /// Created once and re-initialised by LoadCave for each cave.
        /// </summary>
        public eCaveIntroDef CaveIntro = new eCaveIntroDef();


        /* **********************************************************
        *  Constructor
        */
        public eGameDef(int ScreenWidth, int ScreenHeight)
        {
            this.ScreenWidth = ScreenWidth;
            this.ScreenHeight = ScreenHeight;

            Frames = 0;
            AnimationIndex = 0;
            AnimationIndexMax = 20;
            GameIndex = 0;
            GameIndexMax = 8;
            FlashIndex = 0;
            // With 8 draws per game cycle, the flash fades over 16 draws.
            FlashIndexMax = GameIndexMax * 2;

            Cave = new eCaveDef(1, 20, 16);
            View = new eViewDef(Gfx.CellSize);
            // The cave must exist before View.Set reads its size. The view area leaves 20 px at
            // the sides and bottom and 100 px at the top for the status line.
            View.Set(20, 100, (ScreenWidth - 40), (ScreenHeight - 100 - 20), Cave.SizeX, Cave.SizeY, true);
            CaveEngine = new eCaveEngineDef();
            GameControl = eGameControlDef.gcScreen;
            CaveIndex = 1;
            LoadFromXML();
            DemoTextColorValue = 0;

            Colors = new eColorsDef("Gfx/Elements.png");
            Editor = new eEditorDef(Gfx.CellSize, View, Cave);
        }

        /* **********************************************************
        *  Procedure
        */
        public void LoadFromXML()
        {
            eXMLDef XML = new eXMLDef();
            // When the file does not load, CaveCount becomes 0 and aShowFrameRate keeps its
            // current value.
            if(XML.Load("BoulderDashPortal.XML"))
            {
                var p = XML.GetPath(null, "/Main/Game", "", false);
                CaveCount = XML.GetValue(p, "NumberOfCaves", 0);
                p = XML.GetPath(null, "/Main/Settings", "", false);
                aShowFrameRate = XML.GetValue(p, "FrameRate", false);
            }
            else
            {
                CaveCount = 0;
            }
        }

        public bool LoadCave(int CaveIndex, bool Init)
        {
            // On a failed load nothing else changes, including CaveIndex.
            bool Result = Cave.Load("BoulderDashPortal.XML", CaveIndex);
            if(Result)
            {
                this.CaveIndex = CaveIndex;
                if(Init)
                {
                    CaveEngine.Init(Cave);
                    // A cave without demo data leaves demo mode off, whatever was requested.
                    if(Cave.Demo.Exists == false) CaveEngine.aDemoMode = false; //! demo nen existuje (ale musite byt overeno pred)
                    GameIndex = 0;
                    // The view is set again because the new cave may differ in size.
                    View.Set(20, 100, (ScreenWidth - 40), (ScreenHeight - 100 - 20), Cave.SizeX, Cave.SizeY, true);
                    CaveEngine.aFlash = false;
                    CaveEngine.aFlashed = false;
                    CaveEngine.aAmoebaSoundActivated = false;
                    FlashIndex = 0;
                    // Rebuilds ImageElements from the element image with the cave's colour scheme.
                    Colors.SetColorScheme(ref ImageElements, "Gfx/Elements.png", Cave.ColorSchemaName, Cave.Colors);
                    // About a second of cave cycles reveals the cave.
                    CaveIntro.Init(Cave, 7);
                }
            }
            return Result;
        }

        public void UpdateFrameRate()
        {
            TS = DateTime.Now.Subtract(DT);
            // Once more than a second has passed, the calls counted in that window become
            // FrameRate. The counter restarts at 0, and this call counts as the first of the new
            // window.
            if(TS.TotalMilliseconds > 1000)
            {
                FrameRate = Frames;
                DT = DateTime.Now;
                Frames = 0;
            }
            Frames++;
        }


        public void DrawFlash()
        {
            if(CaveEngine.aFlash)
            {
                // Alpha falls as FlashIndex rises: index 8 of 16 gives 255 - 2040/16 = 255 - 127 =
                // 128, and index 15 gives 16. At 16 the flash stops, so it is never drawn fully
                // transparent.
                int A = 255 - (255 * FlashIndex / FlashIndexMax);
                spriteBatch.Draw(Flash, new Rectangle(View.Xpos, View.Ypos, View.Width, View.Height), Color.FromNonPremultiplied(255, 255, 255, A));
                FlashIndex++;
                if(FlashIndex == FlashIndexMax) CaveEngine.aFlash = false;
            }
        }

        public void DrawText(SpriteFont Font, int X, int Y, string Caption, string Value, int RightAlign, Color ColorCaption, Color ColorValue)
        {
            if(Font != null)
            {
                spriteBatch.DrawString(Font, Caption, new Vector2(X, Y), ColorCaption);
                X += (int)Font.MeasureString(Caption).X;
                // With RightAlign set, the value's right edge lands RightAlign pixels after the
                // caption: a 90 px caption, RightAlign 220 and a 60 px value start the value at X
                // + 90 + 160. Zero puts the value straight after the caption.
                if(RightAlign > 0) X += RightAlign - (int)Font.MeasureString(Value).X;
                spriteBatch.DrawString(Font, Value, new Vector2(X, Y), ColorValue);
            }
        }

        public void DrawCave()
        {
            // Pixel distance a moving Rockford has covered towards the next cell: if CellSize were
            // 32, GameIndex 4 of 8 gives 16. It is passed with his position and direction to
            // View.Calc.
            int OffsetMax = (int)(Gfx.CellSize * (double)GameIndex / GameIndexMax);
            View.Calc(CaveEngine.RockfordX, CaveEngine.RockfordY, OffsetMax, CaveEngine.RockfordMoveDirection);

            AnimationIndex++;
            if(AnimationIndex == AnimationIndexMax) AnimationIndex = 0;

            // A paused game stops engine cycles and the cave reveal, while the animation counter
            // keeps running.
            if(!CaveEngine.aPause)
            {
                GameIndex++;
                if(GameIndex == GameIndexMax)
                {
                    GameIndex = 0;
                    // Every GameIndexMax-th unpaused draw advances the engine one cycle and the
                    // reveal one step.
                    CaveEngine.NextCycle();
                    CaveIntro.Do();
                }
            }
            // Both indexes are already wrapped, so the modulo leaves them unchanged.
            Gfx.CalcAnimation(AnimationIndex % AnimationIndexMax, AnimationIndexMax, GameIndex % GameIndexMax, GameIndexMax);

            eRectD RD;
            int X, Y, DrawX, DrawY;
            for(Y = View.FirstCellY; Y < View.EndCellY; Y++)
            {
                // Screen position of a cell: the view's origin, less the pixel offset into its
                // first visible cell, plus whole cells past that cell.
                DrawY = View.Ypos - View.TopOffset + ((Y - View.FirstCellY) * Gfx.CellSize);
                for(X = View.FirstCellX; X < View.EndCellX; X++)
                {
                    DrawX = View.Xpos - View.LeftOffset + ((X - View.FirstCellX) * Gfx.CellSize);
                    // Layers A, B, C and D are drawn in that order, so a later layer paints over an
                    // earlier one in the same cell.
                    if(Cave.Cell[X, Y].AnimationA.AnimationID != eAnimationID.aNone)
                    {
                        RD = Gfx.CalcDrawRect(Cave.Cell[X, Y].AnimationA, DrawX, DrawY);
                        // Each rectangle passes through View.CalcRect and is drawn only when its
                        // target still has positive width and height.
                        RD = View.CalcRect(RD);
                        if(RD.Target.Width > 0 && RD.Target.Height > 0)
                        {
                            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                        }
                    }
                    if(Cave.Cell[X, Y].AnimationB.AnimationID != eAnimationID.aNone)
                    {
                        RD = Gfx.CalcDrawRect(Cave.Cell[X, Y].AnimationB, DrawX, DrawY);
                        RD = View.CalcRect(RD);
                        if(RD.Target.Width > 0 && RD.Target.Height > 0)
                        {
                            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                        }
                    }
                    if(Cave.Cell[X, Y].AnimationC.AnimationID != eAnimationID.aNone)
                    {
                        RD = Gfx.CalcDrawRect(Cave.Cell[X, Y].AnimationC, DrawX, DrawY);
                        RD = View.CalcRect(RD);
                        if(RD.Target.Width > 0 && RD.Target.Height > 0)
                        {
                            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                        }
                    }
                    // Layer D holds the steel cover and reveal animation set by CaveIntro, so it
                    // hides the cave beneath until the reveal clears it.
                    if(Cave.Cell[X, Y].AnimationD.AnimationID != eAnimationID.aNone)
                    {
                        RD = Gfx.CalcDrawRect(Cave.Cell[X, Y].AnimationD, DrawX, DrawY);
                        RD = View.CalcRect(RD);
                        if(RD.Target.Width > 0 && RD.Target.Height > 0)
                        {
                            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                        }
                    }
                }
            }

            eCellAnimationDef Diamond = new eCellAnimationDef();
            Color CaptionColor = Color.FromNonPremultiplied(150, 150, 255, 255);
            Color ValueColor = Color.FromNonPremultiplied(180, 180, 40, 255);
            Diamond.ByElementType(eElementTypeDef.etDiamond);
            // The HUD diamond is drawn at half size at fixed screen coordinates, without
            // View.CalcRect.
            RD = Gfx.CalcDrawRect(Diamond, 20, 20);
            RD.Target.Width /= 2;
            RD.Target.Height /= 2;
            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
            DrawText(FontArial, 50, 17, "Diamonds: ", CaveEngine.aDiamondCount.ToString() + " (Need: " + Cave.Info.MinDiamondCount.ToString() + ")", 220, CaptionColor, ValueColor);
            DrawText(FontArial, 540, 17, "Time: ", CaveEngine.aTime.ToString(), 0, CaptionColor, ValueColor);
            // The score shown is the sum of aScoreTotal and aScore.
            DrawText(FontArial, 760, 17, "Score: ", (CaveEngine.aScoreTotal + CaveEngine.aScore).ToString(), 0, CaptionColor, ValueColor);
            DrawText(FontArial, 1000, 17, "Lifes: ", CaveEngine.aLifes.ToString(), 0, CaptionColor, ValueColor);
        }

        public void DrawEditor()
        {
            // The view is recalculated from its own current position rather than from Rockford's.
            View.Calc(View.Xpx, View.Ypx);

            AnimationIndex++;
            if(AnimationIndex == AnimationIndexMax) AnimationIndex = 0;
            // GameIndex is held at 0, so cells show no movement offset, and no engine cycle runs
            // here.
            GameIndex = 0;
            Gfx.CalcAnimation(AnimationIndex % AnimationIndexMax, AnimationIndexMax, GameIndex % GameIndexMax, GameIndexMax);

            eRectD RD;
            int X, Y, DrawX, DrawY;
            eCellAnimationDef MoveDirectionAnim = new eCellAnimationDef();
            for(Y = View.FirstCellY; Y < View.EndCellY; Y++)
            {
                DrawY = View.Ypos - View.TopOffset + ((Y - View.FirstCellY) * Gfx.CellSize);
                for(X = View.FirstCellX; X < View.EndCellX; X++)
                {
                    DrawX = View.Xpos - View.LeftOffset + ((X - View.FirstCellX) * Gfx.CellSize);
                    // Only the editor layer is drawn. Fireflies and butterflies with a set
                    // direction also get an arrow over the cell, placed without View.CalcRect.
                    if(Cave.Cell[X, Y].AnimationEditor.AnimationID != eAnimationID.aNone)
                    {
                        RD = Gfx.CalcDrawRect(Cave.Cell[X, Y].AnimationEditor, DrawX, DrawY);
                        RD = View.CalcRect(RD);
                        if(RD.Target.Width > 0 && RD.Target.Height > 0)
                        {
                            spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                        }

                        switch(Cave.Cell[X, Y].ElementType)
                        {
                            case eElementTypeDef.etFirefly:
                            case eElementTypeDef.etButterfly:
                                if(Cave.Cell[X, Y].MoveDirection != eMoveDirection.mdNone)
                                {
                                    switch(Cave.Cell[X, Y].MoveDirection)
                                    {
                                        case eMoveDirection.mdRight: MoveDirectionAnim.Set(eAnimationID.aEditorMoveDirectionRight, eAnimationType.atStatic); break;
                                        case eMoveDirection.mdLeft: MoveDirectionAnim.Set(eAnimationID.aEditorMoveDirectionLeft, eAnimationType.atStatic); break;
                                        case eMoveDirection.mdUp: MoveDirectionAnim.Set(eAnimationID.aEditorMoveDirectionUp, eAnimationType.atStatic); break;
                                        case eMoveDirection.mdDown: MoveDirectionAnim.Set(eAnimationID.aEditorMoveDirectionDown, eAnimationType.atStatic); break;
                                    }
                                    RD = Gfx.CalcDrawRect(MoveDirectionAnim, DrawX, DrawY);
                                    spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
                                }
                                break;
                        }
                    }
                }
            }

            int i;
            for(i = 0; i < Editor.PaletteItems.Count; i++)
            {
                // Palette items fill a grid PaletteSizeX wide, row by row: with 4 columns, item 6
                // sits in column 2 of row 1.
                X = Editor.PaletteXpos + ((i % Editor.PaletteSizeX) * Gfx.CellSize);
                Y = Editor.PaletteYpos + ((i / Editor.PaletteSizeX) * Gfx.CellSize);
                RD = Gfx.CalcDrawRect(Editor.PaletteItems[i].ElementAnimation, X, Y);
                spriteBatch.Draw(ImageElements, RD.Target, RD.Source, Color.White);
            }
            for(i = 0; i < Editor.PaletteItems.Count; i++)
            {
                if(Editor.PaletteItems[i].ElementType == Editor.SelectedElement)
                {
                    // The selected item is framed by the element cursor, shifted 4 px up and left
                    // and tinted blue.
                    Editor.MouseCursorElement.Target.X = Editor.PaletteXpos + ((i % Editor.PaletteSizeX) * Gfx.CellSize) - 4;
                    Editor.MouseCursorElement.Target.Y = Editor.PaletteYpos + ((i / Editor.PaletteSizeX) * Gfx.CellSize) - 4;
                    spriteBatch.Draw(ImageEditor, Editor.MouseCursorElement.Target, Editor.MouseCursorElement.Source, Color.Blue);
                }
            }

            // CalcCaveCursorPos and CalcPaletteCursorPos each reposition the shared
            // MouseCursorElement. The selection frame must therefore be drawn before them, and
            // each cursor right after its own call.
            Editor.CalcCaveCursorPos();
            if(Editor.MouseCursorElement.Visible)
            {
                spriteBatch.Draw(ImageEditor, Editor.MouseCursorElement.Target, Editor.MouseCursorElement.Source, Color.White);
            }

            Editor.CalcPaletteCursorPos();
            if(Editor.MouseCursorElement.Visible)
            {
                spriteBatch.Draw(ImageEditor, Editor.MouseCursorElement.Target, Editor.MouseCursorElement.Source, Color.White);
            }

            // The arrow cursor is drawn last, over everything else.
            if(Editor.MouseCursorArrow.Visible)
            {
                spriteBatch.Draw(ImageEditor, Editor.MouseCursorArrow.Target, Editor.MouseCursorArrow.Source, Color.White);
            }

            Color CaptionColor = Color.FromNonPremultiplied(100, 100, 255, 255);
            Color ValueColor = Color.FromNonPremultiplied(255, 255, 100, 255);
            DrawText(FontArial, 700, 10, "Cave Size: ", Cave.SizeX.ToString() + " x " + Cave.SizeY.ToString(), 0, CaptionColor, ValueColor);
            DrawText(FontArial, 700, 40, "New Cave Size: ", Editor.NewCaveSizeX.ToString() + " x " + Editor.NewCaveSizeY.ToString(), 0, CaptionColor, ValueColor);
            DrawText(FontArial, 20, 10, "Cave Index: ", Cave.Index.ToString(), 0, CaptionColor, ValueColor);
            DrawText(FontArial, 20, 40, "Caption: ", Cave.Info.Caption, 0, CaptionColor, ValueColor);
        }

        public void DrawScreen()
        {
            Rectangle rect;
            rect = new Rectangle();
            // Centres the intro image; the text lines below start at its bottom-left corner, 30 px
            // apart.
            rect.X = (ScreenWidth / 2) - (IntroScreen.Width / 2);
            rect.Y = (ScreenHeight / 2) - (IntroScreen.Height / 2);
            rect.Width  = IntroScreen.Width;
            rect.Height = IntroScreen.Height;

            spriteBatch.Draw(IntroScreen, rect, Color.White);


            int X, Y, d;
            string Description;
            Color CaptionColor = Color.FromNonPremultiplied(100, 100, 255, 255);
            Color ValueColor = Color.FromNonPremultiplied(255, 255, 100, 255);
            Color ValueWhiteColor = Color.FromNonPremultiplied(255, 255, 255, 255);

            X = rect.X;
            Y = rect.Y + rect.Height;
            d = 30;

            DrawText(FontArial, X, Y, "Cave: ", CaveIndex.ToString() + " of " + CaveCount.ToString(), 0, CaptionColor, ValueColor);
            DrawText(FontArial, X, Y + d, "Caption: ", Cave.Info.Caption, 0, CaptionColor, ValueColor);

            Color ColorValue;
            // A cave with bonus lifes is labelled an intermission, and its value is drawn white.
            if(Cave.Info.BonusLifes > 0)
            {
                Description = "Intermission (Lifes: " + Cave.Info.BonusLifes.ToString() + ")";
                ColorValue = ValueWhiteColor;
            }
            else
            {
                Description = "Normal";
                ColorValue = ValueColor;
            }
            DrawText(FontArial, X, Y + (d * 2), "Type: ", Description, 0, CaptionColor, ColorValue);
            DrawText(FontArial, X, Y + (d * 3), "Size: ", Cave.SizeX.ToString() + " x " + Cave.SizeY.ToString(), 0, CaptionColor, ValueColor);

            if(Cave.Demo.Exists)
            {
                DrawText(FontArial, X + 540, Y, "(DEMO)", "", 0, Color.FromNonPremultiplied(0, 255, 0, 255), ValueColor);
            }

            // The title and the line under it sit at fixed offsets from the image's bottom-left
            // corner, over the image.
            DrawText(FontArial, X + 450, Y - 170, "PORTAL", "", 0, Color.FromNonPremultiplied(40, 100, 255, 255), ValueColor);
            DrawText(FontArialNarrow, X + 342, Y - 80, "March 2012, v1.30 - Freeware", "", 0, Color.FromNonPremultiplied(40, 100, 255, 255), ValueColor);
        }

        public void DrawScene()
        {
            // States not listed draw no scene here, but the fade and status text below still run.
            switch(GameControl)
            {
                case eGameControlDef.gcScreen:
                case eGameControlDef.gcScreenFadeOut:
                case eGameControlDef.gcScreenFadeIn:
                    DrawScreen();
                    break;
                case eGameControlDef.gcPlaying:
                case eGameControlDef.gcPlayingExitFadeOut:
                case eGameControlDef.gcPauseFadeOut:
                case eGameControlDef.gcPause:
                case eGameControlDef.gcPauseFadeIn:
                case eGameControlDef.gcRockfordIsDeadFadeOut:
                case eGameControlDef.gcRockfordIsDead:
                case eGameControlDef.gcRockfordTimeOutFadeOut:
                case eGameControlDef.gcRockfordTimeOut:
                case eGameControlDef.gcRockfordInOutboxFadeOut:
                case eGameControlDef.gcNextCave:
                case eGameControlDef.gcGameOverFadeOut:
                    DrawCave();
                    DrawFlash();
                    break;
                case eGameControlDef.gcEditor:
                    DrawEditor();
                    break;
            }


            Rectangle Rect;
            // The fade is drawn over the scene. DrawForever keeps showing it after it finishes,
            // and Fade.Do advances it only while it is in progress.
            if(CaveEngine.Fade.Status == eFadeStatusDef.fsInProgress || CaveEngine.Fade.DrawForever)
            {
                Rect = new Rectangle(CaveEngine.Fade.X, CaveEngine.Fade.Y, CaveEngine.Fade.Width, CaveEngine.Fade.Height);
                spriteBatch.Draw(Fade, Rect, Color.FromNonPremultiplied(255, 255, 255, CaveEngine.Fade.Value));
                if(CaveEngine.Fade.Status == eFadeStatusDef.fsInProgress)
                {
                    CaveEngine.Fade.Do();
                }
            }

            string Text = "";
            Color ColorValue = Color.FromNonPremultiplied(0, 0, 0, 0);
            switch(GameControl)
            {
                case eGameControlDef.gcPauseFadeOut:
                case eGameControlDef.gcPause:
                case eGameControlDef.gcPauseFadeIn:
                    Text = "* GAME PAUSED *";
                    ColorValue = Color.FromNonPremultiplied(255, 180, 40, 255);
                    break;
                case eGameControlDef.gcRockfordIsDeadFadeOut:
                case eGameControlDef.gcRockfordIsDead:
                    // With aLifes at 1, a death is shown as game over.
                    if(CaveEngine.aLifes - 1 == 0)
                    {
                        Text = "* GAME OVER *";
                    }
                    else
                    {
                        Text = "* ROCKFORD IS DEAD *";
                    }
                    ColorValue = Color.FromNonPremultiplied(255, 40, 40, 255);
                    break;
                case eGameControlDef.gcRockfordTimeOutFadeOut:
                case eGameControlDef.gcRockfordTimeOut:
                    Text = "* TIMEOUT *";
                    ColorValue = Color.FromNonPremultiplied(255, 255, 40, 255);
                    break;
            }

            // The demo text replaces any status text only while playing. Its green level steps by
            // 8 each draw and reverses at 255 and 0, so one sweep takes about 32 draws.
            if(GameControl == eGameControlDef.gcPlaying && CaveEngine.aDemoMode)
            {
                Text = "* DEMO *";
                ColorValue = Color.FromNonPremultiplied(0, DemoTextColorValue, 0, 255);
                DemoTextColorValue += DemoTextColorValueDir;
                if(DemoTextColorValue > 255)
                {
                    DemoTextColorValue = 255;
                    DemoTextColorValueDir = -DemoTextColorValueDir;
                }
                if(DemoTextColorValue < 0)
                {
                    DemoTextColorValue = 0;
                    DemoTextColorValueDir = -DemoTextColorValueDir;
                }
            }

            if(Text != "")
            {
                // The text is centred across the screen at the fixed height 47.
                int X = (ScreenWidth / 2) - (int)(FontArial.MeasureString(Text).X / 2);
                DrawText(FontArial_B, X, 47, Text, "", 0, ColorValue, ColorValue);
            }
        }
    }
}
