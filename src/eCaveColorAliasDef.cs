/*
 * Pairs a name with an integer value; the constructor sets neither.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BoulderDashPortal.Code {
  public class eCaveColorAliasDef {
    public string Name;
    public int Value;
    public eCaveColorAliasDef() {
      }
    }
  }
