/*
 * Runs the XNA Framework game loop for the game. The constructor reads a full-screen flag from an
 * XML settings file, sizes the back buffer from the current display mode and builds the shared
 * eGameDef with cave 1 loaded. LoadContent then gives that object the sprite batch, fonts,
 * textures and sound content it draws and plays with. Each Update reads the keyboard and moves a
 * state machine kept in eGame.GameControl. Most changes start a fade, and a following FadeOut or
 * FadeIn state waits for Fade.Status to reach fsReady before going on; Draw hands all scene
 * drawing to eGame.DrawScene inside one sprite batch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using BoulderDashPortal.Code;
using System.Xml;

namespace BoulderDashPortal
{
    public class Main : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Holds all game state read and changed by Update and drawn by Draw; it is created in the
        /// constructor, before LoadContent gives it its graphics resources.
        /// </summary>
        eGameDef eGame;
        /// <summary>
        /// Countdown for the Left key on the title screen: set to KeyDelay when a press is taken,
        /// then lowered by one each frame until it is 0 and a press can be taken again.
        /// </summary>
        int KeyLeftDown;
        int KeyRightDown;
        int KeyDelay;

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Windowed mode is the default whenever the settings file cannot be loaded or has no
            // FullScreen value.
            bool FullScreen = false;

            eXMLDef XML = new eXMLDef();
            if (XML.Load("BoulderDashPortal.XML"))
            {
                XmlNode xNode = XML.GetPath(null, "/Main/Settings", "", false);
                FullScreen = XML.GetValue(xNode, "FullScreen", false);
            }

            // Full screen uses the desktop resolution as is; windowed mode takes 100 pixels off
            // each side length, so a 1920x1080 desktop gives a 1820x980 window.
            int Width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            int Height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            if (!FullScreen)
            {
                Width = Width - 100;
                Height = Height - 100;
            }
            graphics.PreferredBackBufferWidth = Width;
            graphics.PreferredBackBufferHeight = Height;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.IsFullScreen = FullScreen;
            Window.Title = "Boulder Dash Portal v1.30";

            // The game gets the same size as the back buffer, and its ScreenWidth and ScreenHeight
            // later size the full-screen fades.
            eGame = new eGameDef(Width, Height);
            // Cave 1 is loaded with false as the second argument, as in title-screen browsing;
            // starting play and the editor pass true.
            eGame.LoadCave(1, false);
            // With a delay of 10, holding an arrow key steps one cave every 11 frames: the press
            // frame sets 10, and the next ten frames count it down to 0.
            KeyDelay = 10;
            KeyLeftDown = KeyRightDown = 0;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // The same batch is shared with eGame, so DrawScene draws into the batch that Draw
            // begins and ends around it.
            this.spriteBatch = new SpriteBatch(GraphicsDevice);
            eGame.spriteBatch = this.spriteBatch;
            eGame.Colors.GD = GraphicsDevice;
            eGame.FontArial = Content.Load<SpriteFont>("fonts/SpriteFont_Arial");
            eGame.FontArial_B = Content.Load<SpriteFont>("fonts/SpriteFont_Arial_B");
            eGame.FontArialNarrow = Content.Load<SpriteFont>("fonts/SpriteFont_ArialNarrow");

            // These images are read straight from files under Gfx relative to the working
            // directory, not through the content pipeline; FileMode.Open throws if a file is not
            // there, and each stream is closed once its texture is made.
            FileStream fStream = new FileStream(@"Gfx/Elements.png", FileMode.Open, FileAccess.Read);
            eGame.ImageElements = Texture2D.FromStream(graphics.GraphicsDevice, fStream);
            fStream.Close();

            fStream = new FileStream(@"Gfx/IntroScreen.png", FileMode.Open, FileAccess.Read);
            eGame.IntroScreen = Texture2D.FromStream(graphics.GraphicsDevice, fStream);
            fStream.Close();

            fStream = new FileStream(@"Gfx/Editor.png", FileMode.Open, FileAccess.Read);
            eGame.ImageEditor = Texture2D.FromStream(graphics.GraphicsDevice, fStream);
            fStream.Close();

            // One-pixel opaque white (Flash) and opaque black (Fade) textures.
            eGame.Flash = new Texture2D(GraphicsDevice, 1, 1);
            eGame.Flash.SetData(new[] { Color.FromNonPremultiplied(255, 255, 255, 255) });
            eGame.Fade = new Texture2D(GraphicsDevice, 1, 1);
            eGame.Fade.SetData(new[] { Color.FromNonPremultiplied(0, 0, 0, 255) });

            // Sound needs the ContentManager, and it must be ready before the first Update, which
            // reads Sound.Music in the title-screen state.
            eGame.CaveEngine.Sound.Init(Content);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Either Control key counts; Control starts a game, retries after death or time-out,
            // and blocks the editor toggle.
            bool Control = Keyboard.GetState().IsKeyDown(Keys.LeftControl) | Keyboard.GetState().IsKeyDown(Keys.RightControl);
            bool Shift = Keyboard.GetState().IsKeyDown(Keys.LeftShift) | Keyboard.GetState().IsKeyDown(Keys.RightShift);
            switch (eGame.GameControl)
            {
                // Title screen: the music is restarted every frame it is found stopped.
                case eGameControlDef.gcScreen:
                    if (eGame.CaveEngine.Sound.Music.State == SoundState.Stopped) { eGame.CaveEngine.Sound.Music.Play(); }

                    // Escape quits the program only from this state; in the other states it leads
                    // back here.
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape)) { Exit(); }

                    //Level Up
                    if (Keyboard.GetState().IsKeyDown(Keys.Right) && KeyRightDown == 0)
                    {
                        // The delay is armed even when already on the last cave, so a held key at
                        // the end does nothing but count.
                        KeyRightDown = KeyDelay;
                        // Cave indices run from 1 to CaveCount; both ends are checked before
                        // stepping.
                        if (eGame.CaveIndex < eGame.CaveCount)
                        {
                            eGame.CaveIndex++;
                            eGame.LoadCave(eGame.CaveIndex, false);
                        }

                    }
                    else
                    {
                        if (KeyRightDown > 0) { KeyRightDown--; }
                    }

                    //Level Down
                    if (Keyboard.GetState().IsKeyDown(Keys.Left) && KeyLeftDown == 0)
                    {
                        KeyLeftDown = KeyDelay;
                        if (eGame.CaveIndex > 1)
                        {
                            eGame.CaveIndex--;
                            eGame.LoadCave(eGame.CaveIndex, false);
                        }

                    }
                    else
                    {
                        if (KeyLeftDown > 0) { KeyLeftDown--; }
                    }

                    //Space OR Control OR d
                    if (Keyboard.GetState().IsKeyDown(Keys.Space) || Control || Keyboard.GetState().IsKeyDown(Keys.D))
                    {
                        // Space, either Control or D starts a game; aDemoMode is true only when D
                        // is held. With it false the cave's Demo gets InitPlay, with it true
                        // RecordInit.
                        eGame.CaveEngine.aDemoMode = Keyboard.GetState().IsKeyDown(Keys.D);
                        if (eGame.CaveEngine.Sound.Music.State == SoundState.Playing) { eGame.CaveEngine.Sound.Music.Stop(); }
                        // A new game always begins with 3 lives and a total score of 0, set before
                        // the cave is loaded.
                        eGame.CaveEngine.aLifes = 3;
                        eGame.CaveEngine.aScoreTotal = 0;
                        // If the cave fails to load, the state stays on the title screen and no
                        // fade starts.
                        if (eGame.LoadCave(eGame.CaveIndex, true))
                        {
                            if (!eGame.CaveEngine.aDemoMode)
                            {
                                eGame.Cave.Demo.InitPlay();
                            }
                            else
                            {
                                eGame.Cave.Demo.RecordInit();
                            }
                            // A full-screen fade from 0 to 255 (left 0, top 0, ScreenWidth by
                            // ScreenHeight); gcScreenFadeOut waits for it to finish.
                            eGame.CaveEngine.Fade.Init(0, 255, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                            eGame.GameControl = eGameControlDef.gcScreenFadeOut;
                        }
                    }

                    //Editor
                    if (!Shift && !Control && Keyboard.GetState().IsKeyDown(Keys.E))
                    {
                        if (eGame.LoadCave(eGame.CaveIndex, true))
                        {
                            if (eGame.CaveEngine.Sound.Music.State == SoundState.Playing) { eGame.CaveEngine.Sound.Music.Stop(); }
                            // The editor view starts at x 136 (32+96+8), y 100 and leaves 156
                            // pixels of width and 120 of height around it; a 1820x980 screen gives
                            // a 1664x860 view over a cave of Cave.SizeX by Cave.SizeY.
                            eGame.View.Set(32 + 96 + 8, 100, eGame.ScreenWidth - (40 + 96 + 20), eGame.ScreenHeight - (100 + 20), eGame.Cave.SizeX, eGame.Cave.SizeY, true);
                            eGame.Editor.Init();
                            eGame.GameControl = eGameControlDef.gcEditor;
                        }
                    }
                    break;

                // When the full fade-out ends, a reverse fade from 255 to 0 starts at once, so the
                // cave shows while play has already begun.
                case eGameControlDef.gcScreenFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.CaveEngine.Fade.Init(255, 0, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcPlaying;
                    }
                    break;

                // Checks run in this order: Escape, Space (pause), death, outbox, time-out; only
                // when none applies are the direction and fire keys passed on, so a frame that
                // starts a change sends no input.
                case eGameControlDef.gcPlaying:
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                    {
                        eGame.CaveEngine.Sound.StopAll();
                        eGame.CaveEngine.Fade.Init(0, 255, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcPlayingExitFadeOut;
                    }
                    else
                    {
                        if (Keyboard.GetState().IsKeyDown(Keys.Space))
                        {
                            // aPause is set before the pause fade begins; the fade covers only the
                            // view area and uses 10 as its third argument instead of 30.
                            eGame.CaveEngine.aPause = true;
                            eGame.CaveEngine.Fade.Init(0, 150, 10, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, true);
                            eGame.GameControl = eGameControlDef.gcPauseFadeOut;
                        }
                        else
                        {
                            // Death and time-out fade the view only to 150, while the outbox fades
                            // it to 255.
                            if (eGame.CaveEngine.aRockfordIsDead)
                            {
                                eGame.CaveEngine.Fade.Init(0, 150, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, true);
                                eGame.GameControl = eGameControlDef.gcRockfordIsDeadFadeOut;
                            }
                            else
                            {
                                if (eGame.CaveEngine.aRockfordInOutbox)
                                {
                                    eGame.CaveEngine.Fade.Init(0, 255, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, true);
                                    eGame.GameControl = eGameControlDef.gcRockfordInOutboxFadeOut;
                                }
                                else
                                {
                                    // Time-out is checked after the outbox, so reaching the outbox
                                    // on the frame time hits 0 still counts as finishing the cave.
                                    if (eGame.CaveEngine.aTime == 0)
                                    {
                                        eGame.CaveEngine.Fade.Init(0, 150, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, true);
                                        eGame.GameControl = eGameControlDef.gcRockfordTimeOutFadeOut;
                                    }
                                    else
                                    {
                                        //Get Keyboard
                                        KeyboardState keyboardState = Keyboard.GetState();
                                        bool Left = keyboardState.IsKeyDown(Keys.Left);
                                        bool Right = keyboardState.IsKeyDown(Keys.Right);
                                        bool Up = keyboardState.IsKeyDown(Keys.Up);
                                        bool Down = keyboardState.IsKeyDown(Keys.Down);
                                        // Control is passed as FireLeft and Shift as FireRight.
                                        bool FireLeft = keyboardState.IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl);
                                        bool FireRight = keyboardState.IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift);
                                        eGame.CaveEngine.SetKeyboard(Left, Right, Up, Down, FireLeft, FireRight);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case eGameControlDef.gcPauseFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcPause;
                    }
                    break;

                case eGameControlDef.gcPause:
                    // Escape while paused ends the game: a full-screen fade from 150 to 255, then
                    // the game-over path.
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                    {
                        eGame.CaveEngine.Fade.Init(150, 255, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcGameOverFadeOut;
                    }
                    else
                    {
                        if (Keyboard.GetState().IsKeyDown(Keys.Space))
                        {
                            // Space resumes with the view fading from 150 back to 0.
                            eGame.CaveEngine.Fade.Init(150, 0, 10, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, false);
                            eGame.GameControl = eGameControlDef.gcPauseFadeIn;
                        }
                    }
                    break;

                case eGameControlDef.gcPauseFadeIn:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcPlaying;
                        // aPause is cleared only after the resume fade ends, so the engine stays
                        // paused during it.
                        eGame.CaveEngine.aPause = false;
                    }
                    break;

                case eGameControlDef.gcRockfordIsDeadFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcRockfordIsDead;
                    }
                    break;

                case eGameControlDef.gcRockfordIsDead:
                    // ExitG is declared here and, since the whole switch block is one scope, only
                    // assigned again in gcRockfordTimeOut.
                    bool ExitG = false;
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                    {
                        ExitG = true;
                    }
                    else
                    {
                        if (Control)
                        {
                            // Lives are lowered with a floor of 0 and then checked: starting at 3,
                            // Control gives 2 and 1 and replays the cave, and the third loss gives
                            // 0 and ends the game, so a game allows three tries.
                            if (eGame.CaveEngine.aLifes > 0) { eGame.CaveEngine.aLifes = eGame.CaveEngine.aLifes - 1; }
                            if (eGame.CaveEngine.aLifes > 0)
                            {
                                // Unlike at game start, the result of LoadCave is not checked
                                // here.
                                eGame.LoadCave(eGame.CaveIndex, true);
                                if (!eGame.CaveEngine.aDemoMode)
                                {
                                    eGame.Cave.Demo.InitPlay();
                                }
                                else
                                {
                                    eGame.Cave.Demo.RecordInit();
                                }
                                // The retry fades the view from 150 back to 0, picking up from the
                                // level the death fade left it at.
                                eGame.CaveEngine.Fade.Init(150, 0, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, false);
                                eGame.GameControl = eGameControlDef.gcPlaying;
                            }
                            else
                            {
                                ExitG = true;
                            }
                        }
                    }
                    // Escape and running out of lives share one exit: all sound stops and the
                    // screen fades from 150 to 255.
                    if (ExitG)
                    {
                        eGame.CaveEngine.Sound.StopAll();
                        eGame.CaveEngine.Fade.Init(150, 255, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcGameOverFadeOut;
                    }
                    break;

                case eGameControlDef.gcRockfordTimeOutFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcRockfordTimeOut;
                    }
                    break;

                // Time-out works the same way as death: Escape ends the game, and Control costs a
                // life and replays the cave if any are left.
                case eGameControlDef.gcRockfordTimeOut:
                    ExitG = false;
                    if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                    {
                        ExitG = true;
                    }
                    else
                    {
                        if (Control)
                        {
                            if (eGame.CaveEngine.aLifes > 0) { eGame.CaveEngine.aLifes = eGame.CaveEngine.aLifes - 1; }
                            if (eGame.CaveEngine.aLifes > 0)
                            {
                                eGame.LoadCave(eGame.CaveIndex, true);
                                if (!eGame.CaveEngine.aDemoMode)
                                {
                                    eGame.Cave.Demo.InitPlay();
                                }
                                else
                                {
                                    eGame.Cave.Demo.RecordInit();
                                }
                                eGame.CaveEngine.Fade.Init(150, 0, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, false);
                                eGame.GameControl = eGameControlDef.gcPlaying;
                            }
                            else
                            {
                                ExitG = true;
                            }
                        }
                    }
                    if (ExitG)
                    {
                        eGame.CaveEngine.Sound.StopAll();
                        eGame.CaveEngine.Fade.Init(150, 255, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcGameOverFadeOut;
                    }
                    break;

                // After a full fade to 255, the screen fades back from 255 to 0 into
                // gcScreenFadeIn, which returns to the title screen.
                case eGameControlDef.gcGameOverFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.CaveEngine.Fade.Init(255, 0, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcScreenFadeIn;
                    }
                    break;

                case eGameControlDef.gcScreenFadeIn:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcScreen;
                    }
                    break;

                case eGameControlDef.gcRockfordInOutboxFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.GameControl = eGameControlDef.gcNextCave;
                    }
                    break;

                // This state lasts a single frame and always moves on, to play or to the
                // title-screen fade-in.
                case eGameControlDef.gcNextCave:
                    bool ok = false;
                    // aDemoMode is saved here and set back after LoadCave, so the next cave keeps
                    // the mode the game began with.
                    bool DemoM = eGame.CaveEngine.aDemoMode;
                    eGame.CaveEngine.Sound.StopAll();
                    // Remaining time is scored by the cave's TimeValue: 20 time units at a
                    // TimeValue of 3 add 60 to the cave score, which then goes into the total.
                    eGame.CaveEngine.aScore += (eGame.CaveEngine.aTime * eGame.Cave.Info.TimeValue);
                    eGame.CaveEngine.aScoreTotal += eGame.CaveEngine.aScore;
                    if (!eGame.CaveEngine.aDemoMode)
                    {
                        eGame.Cave.Demo.RecordFinish();
                        // The demo is saved before the next cave is loaded, while eGame.Cave and
                        // Cave.Index still refer to the finished cave.
                        eGame.Cave.Demo.Save("BoulderDashPortal.XML", eGame.Cave.Index, eGame.CaveEngine.aScore);
                    }
                    // After the last cave, or when the next one fails to load, ok stays false and
                    // the game goes back to the title screen.
                    if (eGame.CaveIndex + 1 <= eGame.CaveCount)
                    {
                        eGame.CaveIndex++;
                        // BonusLifes is read from the finished cave's Info before LoadCave
                        // replaces eGame.Cave.
                        eGame.CaveEngine.aLifes += eGame.Cave.Info.BonusLifes;
                        if (eGame.LoadCave(eGame.CaveIndex, true))
                        {
                            eGame.CaveEngine.aDemoMode = DemoM;
                            if (!eGame.CaveEngine.aDemoMode)
                            {
                                eGame.Cave.Demo.InitPlay();
                            }
                            else
                            {
                                eGame.Cave.Demo.RecordInit();
                            }
                            eGame.CaveEngine.Fade.Init(255, 0, 30, eGame.View.Xpos, eGame.View.Ypos, eGame.View.Width, eGame.View.Height, false);
                            eGame.GameControl = eGameControlDef.gcPlaying;
                            ok = true;
                        }
                    }
                    if (!ok)
                    {
                        eGame.CaveEngine.Fade.Init(255, 0, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcScreenFadeIn;
                    }
                    break;

                case eGameControlDef.gcPlayingExitFadeOut:
                    if (eGame.CaveEngine.Fade.Status == eFadeStatusDef.fsReady)
                    {
                        eGame.CaveEngine.Fade.Init(255, 0, 30, 0, 0, eGame.ScreenWidth, eGame.ScreenHeight, false);
                        eGame.GameControl = eGameControlDef.gcScreenFadeIn;
                    }
                    break;

                // The editor owns input while open; Editor.Process runs every frame before the
                // exit check.
                case eGameControlDef.gcEditor:
                    eGame.Editor.Process();

                    //Exit Editor
                    if (Shift && !Control && Keyboard.GetState().IsKeyDown(Keys.E))
                    {
                        // The cave count is read back from the editor on exit, so title-screen
                        // browsing uses the count as it stands after editing.
                        eGame.CaveCount = eGame.Editor.GetCaveCount();
                        eGame.GameControl = eGameControlDef.gcScreen;
                    }
                    break;
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            eGame.DrawScene();
            if (eGame.aShowFrameRate)
            {
                // The frame rate is drawn as translucent white (alpha 96) at the view's left edge,
                // 72 pixels down, over the scene.
                spriteBatch.DrawString(eGame.FontArialNarrow, "Frame rate: " + eGame.FrameRate + " fps", new Vector2(eGame.View.Xpos, 72), Color.FromNonPremultiplied(255, 255, 255, 96));
            }
            spriteBatch.End();
            // UpdateFrameRate is called once per drawn frame, after the batch ends.
            eGame.UpdateFrameRate();
            base.Draw(gameTime);
        }
    }
}
