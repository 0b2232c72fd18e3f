/*
 * Holds which animation a cell shows and how it is played, and maps element types and portal sides
 * onto animation IDs. ByElementType gives the in-game mapping with a caller-chosen animation type,
 * while ForEditor gives the editor's mapping and always makes it static. PortalOrange and
 * PortalBlue pick one of four directional portal animations per colour. Every method writes
 * AnimationType on each call, so the object keeps only the most recent choice.
 */
namespace BoulderDashPortal.Code {
  public class eCellAnimationDef {
    public eAnimationID AnimationID;
    public eAnimationType AnimationType;
    /// <summary>
    /// Starts every new object at aNone with atStatic by way of None.
    /// </summary>
    public eCellAnimationDef() {
      None();
      }
    /// <summary>
    /// Writes both fields together; None goes through here, while the mapping methods below assign
    /// the fields directly.
    /// </summary>
    public void Set(eAnimationID ID, eAnimationType Type) {
      AnimationID = ID;
      AnimationType = Type;
      }
    public void None() {
      Set(eAnimationID.aNone, eAnimationType.atStatic);
      }
    /// <summary>
    /// Maps each of the sixteen listed element types to the animation ID with the matching name and
    /// then stores the given animation type.
    /// </summary>
    public void ByElementType(eElementTypeDef ElementType, eAnimationType AnimationType) {
      switch (ElementType) {
        case eElementTypeDef.etEmptySpace:
          AnimationID = eAnimationID.aEmptySpace; 
          break;
        case eElementTypeDef.etDirt:
          AnimationID = eAnimationID.aDirt;
          break;
        case eElementTypeDef.etInbox:
          AnimationID = eAnimationID.aInbox;
          break;
        case eElementTypeDef.etOutbox:
          AnimationID = eAnimationID.aOutbox;
          break;
        case eElementTypeDef.etSteelWall:
          AnimationID = eAnimationID.aSteelWall;
          break;
        case eElementTypeDef.etWall:
          AnimationID = eAnimationID.aWall;
          break;
        case eElementTypeDef.etMagicWall:
          AnimationID = eAnimationID.aMagicWall;
          break;
        case eElementTypeDef.etExpandWall:
          AnimationID = eAnimationID.aExpandWall;
          break;
        case eElementTypeDef.etBoulder: 
          AnimationID = eAnimationID.aBoulder;
          break;
        case eElementTypeDef.etDiamond:
          AnimationID = eAnimationID.aDiamond;
          break;
        case eElementTypeDef.etFirefly: 
          AnimationID = eAnimationID.aFirefly;
          break;
        case eElementTypeDef.etButterfly:
          AnimationID = eAnimationID.aButterfly;
          break;
        case eElementTypeDef.etAmoeba:
          AnimationID = eAnimationID.aAmoeba;
          break;
        case eElementTypeDef.etSlime:
          AnimationID = eAnimationID.aSlime;
          break;
        case eElementTypeDef.etRockford:
          AnimationID = eAnimationID.aRockford;
          break;
        case eElementTypeDef.etPortal:
          AnimationID = eAnimationID.aPortal;
          break;
        // Any other element type value falls back to aNone, so an ID from an earlier call is never
        // left in place.
        default:
          AnimationID = eAnimationID.aNone;
          break;
        }
      // The parameter shares the field's name, so without this. the line would assign the
      // parameter to itself and leave the field unchanged.
      this.AnimationType = AnimationType;
      }
    /// <summary>
    /// Shortcut for the static case: ByElementType(etDiamond) leaves aDiamond with atStatic.
    /// </summary>
    public void ByElementType(eElementTypeDef ElementType) {
      ByElementType(ElementType, eAnimationType.atStatic); 
      }
    /// <summary>
    /// Uses the same table as ByElementType except for four entries: inbox, outbox and expanding
    /// wall use their aEditor variants, and magic wall uses aMagicWallActive. The animation type is
    /// forced to atStatic whatever it was before.
    /// </summary>
    public void ForEditor(eElementTypeDef ElementType) {
      switch (ElementType) {
        case eElementTypeDef.etEmptySpace:
          AnimationID = eAnimationID.aEmptySpace;
          break;
        case eElementTypeDef.etDirt:
          AnimationID = eAnimationID.aDirt;
          break;
        case eElementTypeDef.etInbox:
          AnimationID = eAnimationID.aEditorInbox;
          break;
        case eElementTypeDef.etOutbox:
          AnimationID = eAnimationID.aEditorOutbox;
          break;
        case eElementTypeDef.etSteelWall:
          AnimationID = eAnimationID.aSteelWall;
          break;
        case eElementTypeDef.etWall:
          AnimationID = eAnimationID.aWall;
          break;
        case eElementTypeDef.etMagicWall:
          AnimationID = eAnimationID.aMagicWallActive;
          break;
        case eElementTypeDef.etExpandWall:
          AnimationID = eAnimationID.aEditorExpandWall;
          break;
        case eElementTypeDef.etBoulder:
          AnimationID = eAnimationID.aBoulder;
          break;
        case eElementTypeDef.etDiamond:
          AnimationID = eAnimationID.aDiamond;
          break;
        case eElementTypeDef.etFirefly:
          AnimationID = eAnimationID.aFirefly;
          break;
        case eElementTypeDef.etButterfly:
          AnimationID = eAnimationID.aButterfly;
          break;
        case eElementTypeDef.etAmoeba:
          AnimationID = eAnimationID.aAmoeba;
          break;
        case eElementTypeDef.etSlime:
          AnimationID = eAnimationID.aSlime;
          break;
        case eElementTypeDef.etRockford:
          AnimationID = eAnimationID.aRockford;
          break;
        case eElementTypeDef.etPortal:
          AnimationID = eAnimationID.aPortal;
          break;
        // Unlisted element types clear the ID to aNone, as in ByElementType.
        default:
          AnimationID = eAnimationID.aNone;
          break;
        }
      AnimationType = eAnimationType.atStatic;
      }
    /// <summary>
    /// Picks the orange portal animation facing the given side, and psNone clears the ID to aNone.
    /// The switch has no default, so any other side value keeps the previous AnimationID while
    /// AnimationType still becomes atStatic.
    /// </summary>
    public void PortalOrange(ePortalSide PortalSide) {
      switch (PortalSide) {
        case ePortalSide.psNone:
          AnimationID = eAnimationID.aNone;
          break;
        case ePortalSide.psRight:
          AnimationID = eAnimationID.aPortalOrangeRight;
          break;
        case ePortalSide.psDown:
          AnimationID = eAnimationID.aPortalOrangeDown;
          break;
        case ePortalSide.psLeft:
          AnimationID = eAnimationID.aPortalOrangeLeft;
          break;
        case ePortalSide.psUp:
          AnimationID = eAnimationID.aPortalOrangeUp;
          break;
        }
      AnimationType = eAnimationType.atStatic;
      }
    /// <summary>
    /// Mirrors PortalOrange with the blue animation IDs; the same rule holds for a side value with
    /// no case.
    /// </summary>
    public void PortalBlue(ePortalSide PortalSide) {
      switch (PortalSide) {
        case ePortalSide.psNone:
          AnimationID = eAnimationID.aNone;
          break;
        case ePortalSide.psRight:
          AnimationID = eAnimationID.aPortalBlueRight;
          break;
        case ePortalSide.psDown:
          AnimationID = eAnimationID.aPortalBlueDown;
          break;
        case ePortalSide.psLeft:
          AnimationID = eAnimationID.aPortalBlueLeft;
          break;
        case ePortalSide.psUp:
          AnimationID = eAnimationID.aPortalBlueUp;
          break;
        }
      AnimationType = eAnimationType.atStatic;
      }
    }
  }
