/*
 * Holds the state of one cave grid cell: its element, its coordinates, movement flags, and five
 * separate animation slots, one of them used by the editor.
 */
using Microsoft.Xna.Framework;

namespace BoulderDashPortal.Code {
  public class eCellDef {
    public eElementTypeDef ElementType;
    /// <summary>
    /// Each cell owns its own five animation objects, created with it and starting at aNone and
    /// atStatic.
    /// </summary>
    public eCellAnimationDef AnimationA = new eCellAnimationDef();
    public eCellAnimationDef AnimationB = new eCellAnimationDef();
    public eCellAnimationDef AnimationC = new eCellAnimationDef();
    public eCellAnimationDef AnimationD = new eCellAnimationDef();
    public eCellAnimationDef AnimationEditor = new eCellAnimationDef();
    public int X;
    public int Y;
    public bool Processed;
    public bool Moveing;
    public eMoveDirection MoveDirection;
    public bool Used;
    /// <summary>
    /// A new cell is steel wall, but AnimationEditor stays at aNone until ForEditor is called on
    /// it, as the editor does when it paints a cell.
    /// </summary>
    public eCellDef(int X, int Y) {
      ElementType = eElementTypeDef.etSteelWall;
      this.X = X;
      this.Y = Y;
      Moveing = false;
      MoveDirection = eMoveDirection.mdNone;
      Used = false;
      Processed = false;
      }
    }
  }
