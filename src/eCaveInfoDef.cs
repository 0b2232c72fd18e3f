/*
 * Holds one cave's tunable settings as public fields, each given a fixed starting value by
 * Default.
 */
namespace BoulderDashPortal.Code {
  public class eCaveInfoDef {
    public int WaitingForRockford;
    public int SlimePermeability;
    public int MagicWallLimit;
    public int MinDiamondCount;
    public int AmoebaSpeedIndex;
    public int AmoebaCountLimit;
    public int TimeLimit;
    public double DiamondValueMain;
    public double DiamondValueSub;
    public double TimeValue;
    public string Caption;
    public int BonusLifes;
    /// <summary>
    /// Calling Default here means a new object never starts with zero numbers or a null Caption.
    /// </summary>
    public eCaveInfoDef() {
      Default();
      }
    /// <summary>
    /// Overwrites all twelve fields, so calling it again later resets any values loaded or changed
    /// since construction.
    /// </summary>
    public void Default() {
      WaitingForRockford = 5;
      SlimePermeability = 25;
      MagicWallLimit = 100;
      MinDiamondCount = 1;
      AmoebaSpeedIndex = 20;
      AmoebaCountLimit = 100;
      TimeLimit = 750;
      DiamondValueMain = 10;
      DiamondValueSub = 20;
      TimeValue = 1;
      Caption = "Cave Level";
      BonusLifes = 0;
      }
    }
  }
