/*
 * Runs an in-game cave editor that polls mouse and keyboard state once per frame and writes edits
 * straight into the eCaveDef and eViewDef given to its constructor. eEditorDef builds a palette of
 * sixteen element types, each with its editor animation. Process then handles input: right-drag
 * pans the view, a left click picks a palette item or paints the selected element into the cave's
 * interior, and Control chords save, create or resize a cave. CalcCaveCursorPos and
 * CalcPaletteCursorPos turn the mouse position stored by Process into a cell and a highlight
 * rectangle. Process paints at the CellX and CellY left by the last CalcCaveCursorPos call, so
 * that method has to run for the current mouse position for clicks to land where the marker is
 * shown.
 */
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace BoulderDashPortal.Code {
  /// <summary>
  /// Pairs a Source rectangle with an equally sized Target rectangle; SetPos moves only Target's
  /// corner, so the size is fixed at construction.
  /// </summary>
  public class eMouseCursorDef {
    public Rectangle Target;
    public Rectangle Source;
    public bool Visible;
    public eMouseCursorDef(int X, int Y, int Width, int Height) {
      SetSource(X, Y, Width, Height);
      Visible = true;
      }
    public void SetPos(int X, int Y) {
      Target.X = X;
      Target.Y = Y;
      }
    /// <summary>
    /// Copies width and height into Target so the target area always matches the source size.
    /// </summary>
    void SetSource(int X, int Y, int Width, int Height) {
      Source.X = X;
      Source.Y = Y;
      Source.Width = Width;
      Source.Height = Height;
      Target.Width = Source.Width;
      Target.Height = Source.Height;
      }
    }
  /// <summary>
  /// One palette entry, whose ElementAnimation is kept matching ElementType because both are only
  /// changed together through Set.
  /// </summary>
  public class eEditorPaletteItemDef {
    public eElementTypeDef ElementType;
    public eCellAnimationDef ElementAnimation;
    public eEditorPaletteItemDef() {
      ElementAnimation = new eCellAnimationDef();
      Set(eElementTypeDef.etSteelWall);
      }
    public void Set(eElementTypeDef ElementType) {
      this.ElementType = ElementType;
      ElementAnimation.ForEditor(this.ElementType);
      }
    }
  /// <summary>
  /// Cursor fields are recomputed every frame. The -1 value in CellX and CellY marks that no cave
  /// cell is under the mouse.
  /// </summary>
  public class eEditorDef {
    eViewDef View;
    eCaveDef Cave; 
    public List<eEditorPaletteItemDef> PaletteItems;
    /// <summary>
    /// PaletteXpos and PaletteYpos are pixel positions, while PaletteSizeX and PaletteSizeY count
    /// cells; the palette rectangle is PaletteSizeX*CellSize by PaletteSizeY*CellSize pixels.
    /// </summary>
    public int PaletteXpos; 
    public int PaletteYpos; 
    public int PaletteSizeX;
    public int PaletteSizeY;
    public eElementTypeDef SelectedElement;
    public eMouseCursorDef MouseCursorArrow;
    public eMouseCursorDef MouseCursorElement;
    public int MouseXpos;
    public int MouseYpos;
    /// <summary>
    /// Pan distance in pixels since the previous frame, nonzero only while the right button stays
    /// held.
    /// </summary>
    public int MouseDX;
    public int MouseDY;
    int CellSize;
    /// <summary>
    /// Right-button state from the previous Process call, used to tell a fresh press from a held
    /// button.
    /// </summary>
    bool MouseRightButton;
    /// <summary>
    /// Mouse position at the last pan step, the anchor the next frame's delta is measured from.
    /// </summary>
    int MouseBeginX;
    int MouseBeginY;
    public int CellX;
    public int CellY;
    /// <summary>
    /// Size used by the next Control+N; the arrow keys keep it within 5..100 in each direction.
    /// </summary>
    public int NewCaveSizeX;
    public int NewCaveSizeY;
    public bool CaveChanged;
    /// <summary>
    /// Latches so Control+A and Control+N act once per press instead of every frame the key is
    /// held.
    /// </summary>
    bool bKeyControlA_Down;
    bool bKeyControlN_Down;
    /// <summary>
    /// Per-direction countdowns that throttle auto-repeat while an arrow key is held with Control.
    /// </summary>
    int KeyUp;
    int KeyDown;
    int KeyLeft;
    int KeyRight;
    int KeyDelay;
    /// <summary>
    /// Sixteen items in a two-column palette give PaletteSizeY = 16 / 2 = 8 rows; the division is
    /// integer, so each item needs a full row to be reachable.
    /// </summary>
    public eEditorDef(int CellSize, eViewDef View, eCaveDef Cave) {
      this.View = View;
      this.Cave = Cave;
      PaletteItems = new List<eEditorPaletteItemDef>();
      AddPaletteItem(eElementTypeDef.etInbox);
      AddPaletteItem(eElementTypeDef.etOutbox);
      AddPaletteItem(eElementTypeDef.etEmptySpace);
      AddPaletteItem(eElementTypeDef.etDirt);
      AddPaletteItem(eElementTypeDef.etSteelWall);
      AddPaletteItem(eElementTypeDef.etWall);
      AddPaletteItem(eElementTypeDef.etMagicWall);
      AddPaletteItem(eElementTypeDef.etExpandWall);
      AddPaletteItem(eElementTypeDef.etBoulder);
      AddPaletteItem(eElementTypeDef.etDiamond);
      AddPaletteItem(eElementTypeDef.etFirefly);
      AddPaletteItem(eElementTypeDef.etButterfly);
      AddPaletteItem(eElementTypeDef.etAmoeba);
      AddPaletteItem(eElementTypeDef.etSlime);
      AddPaletteItem(eElementTypeDef.etRockford);
      AddPaletteItem(eElementTypeDef.etPortal);
      SelectedElement = eElementTypeDef.etSteelWall;
      this.CellSize = CellSize;
      PaletteXpos = 20;
      PaletteYpos = 100;
      PaletteSizeX = 2;
      PaletteSizeY = PaletteItems.Count / PaletteSizeX;
      // The element marker is 56 by 56 pixels and the arrow is 17 by 23, with their source
      // rectangles side by side.
      MouseCursorElement = new eMouseCursorDef(0, 0, 56, 56);
      MouseCursorArrow = new eMouseCursorDef(56, 0, 17, 23);
      // The pending new size starts at the current cave size, so Control+N with no arrow presses
      // recreates a cave of the same dimensions.
      NewCaveSizeX = Cave.SizeX;
      NewCaveSizeY = Cave.SizeY;
      KeyDelay = 7; // 0..7 = Wait frames
      }
    /// <summary>
    /// The item's constructor first sets steel wall, and Set then replaces it with the requested
    /// type.
    /// </summary>
    void AddPaletteItem(eElementTypeDef ElementType) {
      eEditorPaletteItemDef PaletteItem = new eEditorPaletteItemDef();
      PaletteItem.Set(ElementType); 
      PaletteItems.Add(PaletteItem);
      }
    /// <summary>
    /// Clears the dirty flag, the key latches and the repeat counters; the selected element and the
    /// pending cave size are kept.
    /// </summary>
    public void Init() {
      CaveChanged = false;
      bKeyControlA_Down = false; 
      bKeyControlN_Down = false;
      KeyUp = KeyDown = KeyLeft = KeyRight = 0;
      }
    /// <summary>
    /// Reads the current input and applies one frame of editing.
    /// </summary>
    public void Process() {
      bool bMouseRightButton = (Mouse.GetState().RightButton == ButtonState.Pressed);
      bool bMouseLeftButton = Mouse.GetState().LeftButton == ButtonState.Pressed;
      bool bKeyControl = Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl);
      MouseXpos = Mouse.GetState().X;
      MouseYpos = Mouse.GetState().Y;
      MouseDX = 0;
      MouseDY = 0;
      MouseCursorArrow.SetPos(MouseXpos, MouseYpos);
      MouseCursorElement.SetPos(MouseXpos - 4, MouseYpos - 4); // It is 56x56, and should be center aligned with the arrow.
      // On the frame the right button goes down, only the anchor is recorded, so MouseDX and
      // MouseDY stay 0 for that frame.
      if (MouseRightButton != bMouseRightButton) { // Changed?
        MouseRightButton = bMouseRightButton;
        if (MouseRightButton) { // Down now?
          MouseBeginX = MouseXpos;
          MouseBeginY = MouseYpos;
          }
        }
      else {
        // Example: the mouse moves from x=200 to x=210 between frames, so MouseDX=10, View.Xpx
        // drops by 10 and the anchor becomes 210.
        if (MouseRightButton) { // Same as last call, and pressed
          MouseDX = MouseXpos - MouseBeginX;
          MouseDY = MouseYpos - MouseBeginY;
          MouseBeginX = MouseXpos;
          MouseBeginY = MouseYpos;
          View.Xpx += -MouseDX;
          View.Ypx += -MouseDY;
          }
        }
      // Runs every frame the button is held, so dragging paints a trail of cells.
      if (bMouseLeftButton) { 
        int PaletteItemIndex = GetPaletteItemIndexByMousePos();
        if (PaletteItemIndex != -1) {
          SelectedElement = PaletteItems[PaletteItemIndex].ElementType;
          }
        // The outermost ring of cells cannot be painted; for a cave 40 wide only CellX 1..38
        // qualifies, and -1 from an off-grid cursor fails the test too.
        if (CellX >= 1 && CellX < Cave.SizeX - 1 && CellY >= 1 && CellY < Cave.SizeY - 1) {
          if (SelectedElement == eElementTypeDef.etInbox || SelectedElement == eElementTypeDef.etOutbox) { // Inbox and outbox is unique
            // Turns the existing inbox or outbox into steel wall before the new one is placed. The
            // break leaves only the inner x loop, so the scan goes on through later rows and
            // replaces at most one match per row.
            for (int y = 0; y < Cave.SizeY; y++) {
              for (int x = 0; x < Cave.SizeX; x++) {
                if (SelectedElement == Cave.Cell[x, y].ElementType) {
                  Cave.Cell[x, y].ElementType = eElementTypeDef.etSteelWall;
                  Cave.Cell[x, y].AnimationEditor.ForEditor(eElementTypeDef.etSteelWall);
                  break;
                  }
                }
              }
            }
          Cave.Cell[CellX, CellY].ElementType = SelectedElement;
          Cave.Cell[CellX, CellY].AnimationEditor.ForEditor(SelectedElement);
          CaveChanged = true;
          }
        }
      // Holding Control switches the keyboard to file and size commands, which is why the letter
      // shortcuts below need Control to be up.
      if (bKeyControl) {
        // Saving clears CaveChanged, so a held Control+S saves only once until the next edit.
        if (Keyboard.GetState().IsKeyDown(Keys.S)) {
          if (CaveChanged) {
            Cave.SaveAs("BoulderDashPortal.XML", Cave.Index);
            CaveChanged = false;
            }
          }
        if (Keyboard.GetState().IsKeyDown(Keys.A) && !bKeyControlA_Down) {
          bKeyControlA_Down = true;
          Cave.SaveAs("BoulderDashPortal.XML", -1);
          }
        // The latch is released only while Control is still held; if Control goes up first, it
        // stays set until Control is held again with A up, or Init runs.
        if (Keyboard.GetState().IsKeyUp(Keys.A)) {
          bKeyControlA_Down = false; 
          }
        if (Keyboard.GetState().IsKeyDown(Keys.N) && !bKeyControlN_Down) {
          bKeyControlN_Down = true;
          // The view is reset for the new cave's size before the cave is saved, so it never keeps
          // offsets that belong to the old grid.
          Cave.New(NewCaveSizeX, NewCaveSizeY);
          View.Set(View.Xpos, View.Ypos, View.Width, View.Height, Cave.SizeX, Cave.SizeY, true);
          Cave.SaveAs("BoulderDashPortal.XML", -1);
          }
        if (Keyboard.GetState().IsKeyUp(Keys.N)) {
          bKeyControlN_Down = false; 
          }
        // Auto-repeat: a step fires when the counter is 0 and resets it to KeyDelay (7), and later
        // frames count it down, so a held key steps once every 8 frames. Right and Up grow the
        // size up to 100, and Left and Down shrink it down to 5.
        if (Keyboard.GetState().IsKeyDown(Keys.Right) && KeyRight == 0) {
          KeyRight = KeyDelay;
          NewCaveSizeX++;
          if (NewCaveSizeX > 100) {
            NewCaveSizeX = 100;
            }
          }
        else {
          if (KeyRight > 0) {
            KeyRight--;
            }
          }
        if (Keyboard.GetState().IsKeyDown(Keys.Left) && KeyLeft == 0) {
          KeyLeft = KeyDelay;
          NewCaveSizeX--;
          if (NewCaveSizeX < 5) {
            NewCaveSizeX = 5;
            }
          }
        else {
          if (KeyLeft > 0) {
            KeyLeft--;
            }
          }
        if (Keyboard.GetState().IsKeyDown(Keys.Up) && KeyUp == 0) {
          KeyUp = KeyDelay;
          NewCaveSizeY++;
          if (NewCaveSizeY > 100) {
            NewCaveSizeY = 100;
            }
          }
        else {
          if (KeyUp > 0) {
            KeyUp--;
            }
          }
        if (Keyboard.GetState().IsKeyDown(Keys.Down) && KeyDown == 0) {
          KeyDown = KeyDelay;
          NewCaveSizeY--;
          if (NewCaveSizeY < 5) {
            NewCaveSizeY = 5;
            }
          }
        else {
          if (KeyDown > 0) {
            KeyDown--;
            }
          }
        }
      else {
        // Without Control, an arrow key sets the start direction of a firefly or butterfly under
        // the cursor; if several arrows are held, Left wins, then Up, Right and Down.
        int MovementIndex = -1; // None
        if (Keyboard.GetState().IsKeyDown(Keys.Left)) MovementIndex = 1;
        else {
          if (Keyboard.GetState().IsKeyDown(Keys.Up)) MovementIndex = 2;
          else {
            if (Keyboard.GetState().IsKeyDown(Keys.Right)) MovementIndex = 3;
            else {
              if (Keyboard.GetState().IsKeyDown(Keys.Down)) MovementIndex = 4;
              }
            }
          }
        // Unlike painting, this applies to any cell in the grid, including the border, and repeats
        // every frame with no delay.
        if (CellX != -1 && CellY != -1 && MovementIndex > 0) {
          switch(Cave.Cell[CellX, CellY].ElementType) { 
            case eElementTypeDef.etFirefly:                     // Enemy
            case eElementTypeDef.etButterfly:
              switch (MovementIndex) { 
                case 1:
                  Cave.Cell[CellX, CellY].MoveDirection = eMoveDirection.mdLeft;
                  break;
                case 2:
                  Cave.Cell[CellX, CellY].MoveDirection = eMoveDirection.mdUp;
                  break;
                case 3:
                  Cave.Cell[CellX, CellY].MoveDirection = eMoveDirection.mdRight;
                  break;
                case 4:
                  Cave.Cell[CellX, CellY].MoveDirection = eMoveDirection.mdDown;
                  break;
                }
              CaveChanged = true;
              break;
            }
          }
        // Only the first held key in this chain counts. S and A select steel wall and amoeba here
        // only because Control is up.
        KeyboardState KeyboardState = Keyboard.GetState();
        if (KeyboardState.IsKeyDown(Keys.Space))      SelectedElement = eElementTypeDef.etEmptySpace;
        else {
          if (KeyboardState.IsKeyDown(Keys.OemPeriod))  SelectedElement = eElementTypeDef.etDirt;
          else {
            if (KeyboardState.IsKeyDown(Keys.I))          SelectedElement = eElementTypeDef.etInbox;
            else {
              if (KeyboardState.IsKeyDown(Keys.O))          SelectedElement = eElementTypeDef.etOutbox;
              else {
                if (KeyboardState.IsKeyDown(Keys.S))          SelectedElement = eElementTypeDef.etSteelWall;
                else {
                  if (KeyboardState.IsKeyDown(Keys.W))          SelectedElement = eElementTypeDef.etWall;
                  else {
                    if (KeyboardState.IsKeyDown(Keys.M))          SelectedElement = eElementTypeDef.etMagicWall;
                    else {
                      if (KeyboardState.IsKeyDown(Keys.E))          SelectedElement = eElementTypeDef.etExpandWall;
                      else {
                        if (KeyboardState.IsKeyDown(Keys.B))          SelectedElement = eElementTypeDef.etBoulder;
                        else {
                          if (KeyboardState.IsKeyDown(Keys.D))          SelectedElement = eElementTypeDef.etDiamond;
                          else {
                            if (KeyboardState.IsKeyDown(Keys.F))          SelectedElement = eElementTypeDef.etFirefly;
                            else {
                              if (KeyboardState.IsKeyDown(Keys.X))          SelectedElement = eElementTypeDef.etButterfly;
                              else {
                                if (KeyboardState.IsKeyDown(Keys.A))          SelectedElement = eElementTypeDef.etAmoeba;
                                else {
                                  if (KeyboardState.IsKeyDown(Keys.L))          SelectedElement = eElementTypeDef.etSlime;
                                  else {
                                    if (KeyboardState.IsKeyDown(Keys.R))          SelectedElement = eElementTypeDef.etRockford;
                                    else {
                                      if (KeyboardState.IsKeyDown(Keys.P))          SelectedElement = eElementTypeDef.etPortal;
                                      }
                                    }
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              } 
            }
          }    
        }
      }
    /// <summary>
    /// Converts the mouse position into a cave cell through the view's scroll state and snaps the
    /// element marker to that cell.
    /// </summary>
    public void CalcCaveCursorPos() {
      int PixelX, PixelY;
      MouseCursorElement.Visible = MouseXpos >= View.Xpos && MouseXpos < View.Xpos + View.Width && MouseYpos >= View.Ypos && MouseYpos < View.Ypos + View.Height;
      if (MouseCursorElement.Visible) {
        // Example with CellSize 32, View.Xpos 100, LeftOffset 8, FirstCellX 3 and mouse x 150:
        // PixelX = 50 + 8 + 96 = 154, so CellX = 4.
        PixelX = MouseXpos - View.Xpos + View.LeftOffset + View.FirstCellX * CellSize;
        PixelY = MouseYpos - View.Ypos +  View.TopOffset + View.FirstCellY * CellSize;
        CellX = PixelX / CellSize;
        CellY = PixelY / CellSize;
        // Integer division truncates toward zero, so -10/32 is 0; these checks keep a negative
        // pixel from being read as cell 0.
        if (PixelX < 0) CellX = -1;
        if (PixelY < 0) CellY = -1;
        if (CellX >= Cave.SizeX) CellX = -1;
        if (CellY >= Cave.SizeY) CellY = -1;
        // Only one coordinate may be -1 here, but the marker is hidden unless both are valid and
        // inside the visible cell range.
        MouseCursorElement.Visible = CellX != -1 && CellY != -1 && CellX >= View.FirstCellX && CellX <= View.EndCellX && CellY >= View.FirstCellY && CellY <= View.EndCellY;
        if (MouseCursorElement.Visible) {
          // Continuing the example: (4-3)*32 - 8 + 100 = 124 is the cell's screen x, and the -4
          // centres the 56-pixel marker on it.
          MouseCursorElement.Target.X = (CellX - View.FirstCellX) * CellSize - View.LeftOffset + View.Xpos - 4;
          MouseCursorElement.Target.Y = (CellY - View.FirstCellY) * CellSize - View.TopOffset +  View.Ypos - 4;
          }
        }
      else {
        // With the mouse outside the view, both coordinates become -1, which turns off painting
        // and direction setting in Process.
        this.CellX = this.CellY = -1;
        }
      }
    /// <summary>
    /// Both cursor methods overwrite MouseCursorElement.Visible, so when both run in one frame the
    /// later call's result is the one kept.
    /// </summary>
    public void CalcPaletteCursorPos() {
      MouseCursorElement.Visible = MouseXpos >= PaletteXpos && MouseXpos < PaletteXpos + PaletteSizeX * CellSize && MouseYpos >= PaletteYpos && MouseYpos < PaletteYpos + PaletteSizeY * CellSize;
      if (MouseCursorElement.Visible) {
        // These locals hide the fields of the same name, so hovering over the palette leaves the
        // cave cell coordinates unchanged.
        int CellX = (MouseXpos - PaletteXpos) / CellSize;
        int CellY = (MouseYpos - PaletteYpos) / CellSize;
        // Example with PaletteXpos 20, CellSize 32 and mouse x 60: column (60-20)/32 = 1, so the
        // marker x is 20 + 32 - 4 = 48.
        MouseCursorElement.Target.X = PaletteXpos + CellX * CellSize - 4;
        MouseCursorElement.Target.Y = PaletteYpos + CellY * CellSize - 4;
        }
      }
    /// <summary>
    /// Returns the row-major palette index under the mouse, or -1 outside the palette rectangle.
    /// Example with CellSize 32 and the mouse 40 and 70 pixels into the palette: column 1, row 2,
    /// index 2*2+1 = 5, which is the wall item.
    /// </summary>
    public int GetPaletteItemIndexByMousePos() {
      int X, Y;
      int Result = -1; 
      X = MouseXpos - PaletteXpos;
      Y = MouseYpos - PaletteYpos;
      if (!(X < 0 || X >= CellSize * PaletteSizeX || Y < 0 || Y >= (CellSize * PaletteSizeY))) {
        X /= CellSize;
        Y /= CellSize;
        Result = Y * PaletteSizeX + X;
        }
      return Result;
      }
    /// <summary>
    /// Reads NumberOfCaves from /Main/Game in the editor's XML file, passing 1 as the fallback. If
    /// the file fails to load or the node is absent, it returns 1.
    /// </summary>
    public int GetCaveCount() {
      int Result = 1;
      eXMLDef XML = new eXMLDef();
      if (XML.Load("BoulderDashPortal.XML")) {
        XmlNode Node = XML.GetPath(null, "/Main/Game", "", false);
        if (Node != null) {
          Result = XML.GetValue(Node, "NumberOfCaves", 1);
          }
        }
      return Result;
      }
    }
  }
