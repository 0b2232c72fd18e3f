/*
 * Works out where on screen and from which part of the sprite sheet each board cell is drawn,
 * records and replays keyboard input for demos, and recolours the sprite sheet into a texture.
 * Each frame, eGraphicsDef.CalcAnimation takes the animation and movement progress. It advances
 * every eAnimationDef and rebuilds the shared eMoveingCalcDef rectangles, so it must run before
 * any CalcDrawRect call in that frame. CalcDrawRect then picks one rectangle pair by the cell's
 * animation type and shifts it by the current frame's sheet offset and the cell's screen position.
 * eDemoDef keeps input as a run-length "code:count;" string stored per cave in XML. eColorsDef
 * rebuilds the texture from the original sheet with schema and cave colour substitutions applied.
 */
using System.Collections.Generic;

using System.Xml;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using System.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BoulderDashPortal.Code
{
    /// <summary>
    /// Holds one source/target rectangle pair per kind of partial cell drawing, all in cell-local
    /// pixels from 0 to CellSize, and overwritten by each Calc call. In the Move pairs the source
    /// and target differ, so the sprite slides across the cell. In the Fill pairs they are equal,
    /// so the sprite stays put and only a growing or shrinking strip of it is drawn.
    /// </summary>
    class eMoveingCalcDef
    {
        public eRectD MoveInFromLeft;
        public eRectD MoveInFromUp;
        public eRectD MoveInFromRight;
        public eRectD MoveInFromDown;

        public eRectD MoveOutToLeft;
        public eRectD MoveOutToUp;
        public eRectD MoveOutToRight;
        public eRectD MoveOutToDown;

        public eRectD FillInFromLeft;
        public eRectD FillInFromUp;
        public eRectD FillInFromRight;
        public eRectD FillInFromDown;

        public eRectD FillOutToLeft;
        public eRectD FillOutToUp;
        public eRectD FillOutToRight;
        public eRectD FillOutToDown;

        public eRectD Static;
    
        /// <summary>
        /// Turns the step Index of Max into a pixel distance and derives every pair from it. For
        /// example, CellSize 48, Index 3 and Max 8 give MoveSize 18; Index 9 of 8 is capped at 48;
        /// Max 0 leaves MoveSize at 0.
        /// </summary>
        public void Calc(int Index, int Max, int CellSize)
        {
            int MoveSize=0;
            
            if(Max!=0)
            {
                MoveSize=(int)(CellSize*(double)Index/Max);
                if(MoveSize>CellSize) MoveSize=CellSize;
            }
            
            Static.Source.X=0;
            Static.Source.Y=0;
            Static.Source.Width=CellSize; Static.Source.Height=CellSize;
            Static.Target=Static.Source;
            
            // With MoveSize 18, the source starts at X 30 and is 18 wide and is drawn at X 0. The
            // right edge of the sprite appears at the left of the cell and widens until the whole
            // sprite shows at MoveSize 48.
            MoveInFromLeft.Source.X=CellSize-MoveSize;
            MoveInFromLeft.Target.X=0; MoveInFromLeft.Source.Width=MoveInFromLeft.Target.Width=MoveSize;
            MoveInFromLeft.Source.Y=0; MoveInFromLeft.Target.Y=0;
            MoveInFromLeft.Source.Height=CellSize; MoveInFromLeft.Target.Height=CellSize;
            
            // The mirror of MoveInFromLeft: with MoveSize 18 the sprite's left 18 columns are
            // drawn at X 30, against the right edge of the cell.
            MoveInFromRight.Source.X=0;
            MoveInFromRight.Target.X=CellSize-MoveSize; MoveInFromRight.Source.Width=MoveInFromRight.Target.Width=MoveSize;
            MoveInFromRight.Source.Y=0; MoveInFromRight.Target.Y=0;
            MoveInFromRight.Source.Height=CellSize; MoveInFromRight.Target.Height=CellSize;
            
            MoveInFromUp.Source.Y=CellSize-MoveSize;
            MoveInFromUp.Target.Y=0; MoveInFromUp.Source.Height=MoveInFromUp.Target.Height=MoveSize;
            MoveInFromUp.Source.X=0; MoveInFromUp.Target.X=0;
            MoveInFromUp.Source.Width=CellSize; MoveInFromUp.Target.Width=CellSize;
            
            MoveInFromDown.Source.Y=0;
            MoveInFromDown.Target.Y=CellSize-MoveSize; MoveInFromDown.Source.Height=MoveInFromDown.Target.Height=MoveSize;
            MoveInFromDown.Source.X=0; MoveInFromDown.Target.X=0;
            MoveInFromDown.Source.Width=CellSize; MoveInFromDown.Target.Width=CellSize;
            

            // The sprite shifts left by MoveSize: with MoveSize 18, source X 18 and width 30 are
            // drawn at X 0, so its left part leaves the cell. At MoveSize 48 the width is 0 and
            // nothing is drawn.
            MoveOutToLeft.Source.X=MoveSize;
            MoveOutToLeft.Target.X=0; MoveOutToLeft.Source.Width=MoveOutToLeft.Target.Width=CellSize-MoveSize;
            MoveOutToLeft.Source.Y=0; MoveOutToLeft.Target.Y=0;
            MoveOutToLeft.Source.Height=CellSize; MoveOutToLeft.Target.Height=CellSize;
            
            // With MoveSize 18, the sprite's left 30 columns are drawn at X 18, so it leaves
            // through the right edge.
            MoveOutToRight.Source.X=0;
            MoveOutToRight.Target.X=MoveSize; MoveOutToRight.Source.Width=MoveOutToRight.Target.Width=CellSize-MoveSize;
            MoveOutToRight.Source.Y=0; MoveOutToRight.Target.Y=0;
            MoveOutToRight.Source.Height=CellSize; MoveOutToRight.Target.Height=CellSize;
            
            MoveOutToUp.Source.Y=MoveSize;
            MoveOutToUp.Target.Y=0; MoveOutToUp.Source.Height=MoveOutToUp.Target.Height=CellSize-MoveSize;
            MoveOutToUp.Source.X=0; MoveOutToUp.Target.X=0;
            MoveOutToUp.Source.Width=CellSize; MoveOutToUp.Target.Width=CellSize;
            
            MoveOutToDown.Source.Y=0;
            MoveOutToDown.Target.Y=MoveSize; MoveOutToDown.Source.Height=MoveOutToDown.Target.Height=CellSize-MoveSize;
            MoveOutToDown.Source.X=0; MoveOutToDown.Target.X=0;
            MoveOutToDown.Source.Width=CellSize; MoveOutToDown.Target.Width=CellSize;                       
            
            
            // In every Fill pair, source and target share position and size. FillInFromRight with
            // MoveSize 18 shows only columns 30 to 47 of the sprite, in place, and that strip
            // widens leftward as MoveSize grows.
            FillInFromRight.Source.X=FillInFromRight.Target.X=CellSize-MoveSize;
            FillInFromRight.Source.Width=FillInFromRight.Target.Width=MoveSize;
            FillInFromRight.Source.Y=FillInFromRight.Target.Y=0;
            FillInFromRight.Source.Height=FillInFromRight.Target.Height=CellSize;
            
            // Shows columns 0 to MoveSize-1, so the visible strip grows from the left edge to the
            // right.
            FillInFromLeft.Source.X=0; FillInFromLeft.Target.X=0;
            FillInFromLeft.Source.Width=FillInFromLeft.Target.Width=MoveSize;
            FillInFromLeft.Source.Y=FillInFromLeft.Target.Y=0;
            FillInFromLeft.Source.Height=FillInFromLeft.Target.Height=CellSize;
            
            FillInFromDown.Source.Y=FillInFromDown.Target.Y=CellSize-MoveSize;
            FillInFromDown.Source.Height=FillInFromDown.Target.Height=MoveSize;
            FillInFromDown.Source.X=FillInFromDown.Target.X=0;
            FillInFromDown.Source.Width=FillInFromDown.Target.Width=CellSize;
            
            FillInFromUp.Source.Y=0;
            FillInFromUp.Target.Y=0;
            FillInFromUp.Source.Height=FillInFromUp.Target.Height=MoveSize;
            FillInFromUp.Source.X=FillInFromUp.Target.X=0;
            FillInFromUp.Source.Width=FillInFromUp.Target.Width=CellSize;
            

            // The Fill Out pairs show the complement of the matching Fill In. With MoveSize 18,
            // FillOutToLeft keeps columns 0 to 29, and the visible part shrinks toward the left
            // edge.
            FillOutToLeft.Source.X=0; FillOutToLeft.Target.X=0;
            FillOutToLeft.Source.Width=FillOutToLeft.Target.Width=CellSize-MoveSize;
            FillOutToLeft.Source.Y=FillOutToLeft.Target.Y=0;
            FillOutToLeft.Source.Height=FillOutToLeft.Target.Height=CellSize;
            
            // With MoveSize 18, columns 18 to 47 remain, so the visible part shrinks toward the
            // right edge.
            FillOutToRight.Source.X=MoveSize; FillOutToRight.Target.X=MoveSize;
            FillOutToRight.Source.Width=FillOutToRight.Target.Width=CellSize-MoveSize;
            FillOutToRight.Source.Y=FillOutToRight.Target.Y=0;
            FillOutToRight.Source.Height=FillOutToRight.Target.Height=CellSize;
            
            FillOutToUp.Source.Y=0;
            FillOutToUp.Target.Y=0;
            FillOutToUp.Source.Height=FillOutToUp.Target.Height=CellSize-MoveSize;
            FillOutToUp.Source.X=FillOutToUp.Target.X=0;
            FillOutToUp.Source.Width=FillOutToUp.Target.Width=CellSize;
            
            FillOutToDown.Source.Y=MoveSize;
            FillOutToDown.Target.Y=MoveSize;
            FillOutToDown.Source.Height=FillOutToDown.Target.Height=CellSize-MoveSize;
            FillOutToDown.Source.X=FillOutToDown.Target.X=0;
            FillOutToDown.Source.Width=FillOutToDown.Target.Width=CellSize;                       
        }
    }

    /// <summary>
    /// Holds the board's grid size, the animation list built from the XML file, and the moving
    /// rectangles shared by every cell drawn in a frame.
    /// </summary>
    class eGraphicsDef
    {
        public int CellCountX;
        public int CellCountY;
        public int CellSize;
        
        eXMLDef XML;
        /// <summary>
        /// Pixel progress of the move and animation clocks. They use the same formula as
        /// eMoveingCalcDef.Calc but are not capped at CellSize.
        /// </summary>
        public int MoveSize;
        public int AnimationSize;
        
        /// <summary>
        /// Indexed by (int)eAnimationID in CalcAnimation and CalcDrawRect, so each entry's position
        /// must equal its enum value.
        /// </summary>
        public List<eAnimationDef> Animation=new List<eAnimationDef>();
        eMoveingCalcDef Moveing=new eMoveingCalcDef();
        
        /// <summary>
        /// The grid is fixed at 16 by 21 cells of 48 pixels. The XML must be loaded before
        /// LoadAnimations, because each eAnimationDef is read from it.
        /// </summary>
        public eGraphicsDef(string FileName)
        {
            CellCountX=16;
            CellCountY=21;
            CellSize=48;

            XML=new eXMLDef();
            XML.Load(FileName);            
            LoadAnimations();
        }

        /// <summary>
        /// Appends in call order, so an entry's list position is the number of AddAnimation calls
        /// made before it.
        /// </summary>
        void AddAnimation(eAnimationID AnimationID)
        {
            eAnimationDef Item=new eAnimationDef();            
            Item.Load(XML, AnimationID, CellSize, CellCountX);
            Animation.Add(Item);
        }

        /// <summary>
        /// The order of these calls is what makes Animation[(int)id] find the right entry.
        /// Inserting, removing or reordering a call shifts every later lookup unless the enum
        /// changes the same way.
        /// </summary>
        void LoadAnimations()
        {
            AddAnimation(eAnimationID.aNone);
            AddAnimation(eAnimationID.aEmptySpace);
            AddAnimation(eAnimationID.aDirt);
            AddAnimation(eAnimationID.aInbox);
            AddAnimation(eAnimationID.aOutbox);
            AddAnimation(eAnimationID.aSteelWall);
            AddAnimation(eAnimationID.aWall);
            AddAnimation(eAnimationID.aMagicWall);
            AddAnimation(eAnimationID.aExpandWall);
            AddAnimation(eAnimationID.aBoulder);
            AddAnimation(eAnimationID.aDiamond);
            AddAnimation(eAnimationID.aFirefly);
            AddAnimation(eAnimationID.aButterfly);
            AddAnimation(eAnimationID.aAmoeba);
            AddAnimation(eAnimationID.aSlime);
            AddAnimation(eAnimationID.aRockford);
            
            AddAnimation(eAnimationID.aWaitingForRockford);
            AddAnimation(eAnimationID.aInboxExplosion);
            
            AddAnimation(eAnimationID.aRockfordMoveLeft);
            AddAnimation(eAnimationID.aRockfordMoveRight);
            
            AddAnimation(eAnimationID.aExplosionA);
            AddAnimation(eAnimationID.aExplosionB);
            
            AddAnimation(eAnimationID.aMagicWallActive);
            AddAnimation(eAnimationID.aOutboxActive);

            AddAnimation(eAnimationID.aPortal);

            AddAnimation(eAnimationID.aPortalOrangeRight);
            AddAnimation(eAnimationID.aPortalOrangeDown);
            AddAnimation(eAnimationID.aPortalOrangeLeft);
            AddAnimation(eAnimationID.aPortalOrangeUp);

            AddAnimation(eAnimationID.aPortalBlueRight);
            AddAnimation(eAnimationID.aPortalBlueDown);
            AddAnimation(eAnimationID.aPortalBlueLeft);
            AddAnimation(eAnimationID.aPortalBlueUp);

            AddAnimation(eAnimationID.aCaveIntroStart);
            AddAnimation(eAnimationID.aCaveIntroEnd);

            AddAnimation(eAnimationID.aEditorInbox);
            AddAnimation(eAnimationID.aEditorOutbox);

            AddAnimation(eAnimationID.aEditorExpandWall);

            AddAnimation(eAnimationID.aEditorMoveDirectionLeft);
            AddAnimation(eAnimationID.aEditorMoveDirectionUp);
            AddAnimation(eAnimationID.aEditorMoveDirectionRight);
            AddAnimation(eAnimationID.aEditorMoveDirectionDown);
        }
        
        /// <summary>
        /// Every animation is first calculated from the general animation clock. The explosion,
        /// inbox explosion and cave intro entries are then calculated again from the move clock, so
        /// the move clock is the last value applied to them.
        /// </summary>
        public void CalcAnimation(int AnimationIndex, int AnimationIndexMax,
                                                            int MoveIndex, int MoveIndexMax)
        {
            for(int I=0;I<Animation.Count;I++)
                Animation[I].Calc(AnimationIndex, AnimationIndexMax);
            
            // Animations with move index
            Animation[(int)eAnimationID.aInboxExplosion].Calc(MoveIndex, MoveIndexMax);
            Animation[(int)eAnimationID.aExplosionA].Calc(MoveIndex, MoveIndexMax);
            Animation[(int)eAnimationID.aExplosionB].Calc(MoveIndex, MoveIndexMax);

            Animation[(int)eAnimationID.aCaveIntroStart].Calc(MoveIndex, MoveIndexMax);
            Animation[(int)eAnimationID.aCaveIntroEnd].Calc(MoveIndex, MoveIndexMax);
            
            // The moving rectangles must be rebuilt here each frame, because CalcDrawRect reads
            // them to draw every cell.
            Moveing.Calc(MoveIndex, MoveIndexMax, CellSize);

            // For example, CellSize 48, AnimationIndex 2 and AnimationIndexMax 4 give 24. A
            // maximum of 0 or less gives 0 instead of dividing by zero.
            if(AnimationIndexMax > 0)
                AnimationSize= (int)(CellSize*(double)AnimationIndex/AnimationIndexMax);
            else
                AnimationSize=0;

            if(MoveIndexMax > 0)
                MoveSize=(int)(CellSize*(double)MoveIndex/MoveIndexMax);
            else
                MoveSize=0;
        }
        
        /// <summary>
        /// Builds the draw rectangles for one cell. The source is the cell-local rectangle for the
        /// cell's animation type plus the sheet offset of the animation's current frame. The target
        /// is the same rectangle plus the cell's screen position. For example, a frame at (96,48),
        /// atMoveInFromLeft and MoveSize 18 give source (126,48,18,48) and target
        /// (TargetX,TargetY,18,48).
        /// </summary>
        public eRectD CalcDrawRect(eCellAnimationDef CellAnimation, int TargetX, int TargetY)
        {
            int SourceCellOffsetX;
            int SourceCellOffsetY;
            eRectD Result;
            
            // aNone takes the full-cell Static pair with no sheet offset, so its source is the
            // sheet's top-left cell.
            if(CellAnimation.AnimationID==eAnimationID.aNone)
                Result=Moveing.Static;
            else
            {
                // Skif basic source offset
                int AnimationID=(int)CellAnimation.AnimationID;
                eAnimationDef Animation=this.Animation[AnimationID];

                // An animation with no frames falls back to sheet offset 0,0. Otherwise, Index
                // selects the frame set by the last Calc.
                if(Animation!=null && Animation.Cell.Count>0)
                {                   
                    SourceCellOffsetX=Animation.Cell[Animation.Index].X;
                    SourceCellOffsetY=Animation.Cell[Animation.Index].Y;
                }
                else
                    SourceCellOffsetX=SourceCellOffsetY=0;
                
                // Any animation type not listed here draws the whole cell unmoved through Static.
                switch(CellAnimation.AnimationType)
                {
                    case eAnimationType.atMoveInFromRight:
                        Result=Moveing.MoveInFromRight;
                        break;
                    case eAnimationType.atMoveInFromLeft:
                        Result=Moveing.MoveInFromLeft;
                        break;
                    case eAnimationType.atMoveInFromUp:
                        Result=Moveing.MoveInFromUp;
                        break;
                    case eAnimationType.atMoveInFromDown:
                        Result=Moveing.MoveInFromDown;
                        break;
                    case eAnimationType.atMoveOutToRight:
                        Result=Moveing.MoveOutToRight;
                        break;
                    case eAnimationType.atMoveOutToLeft:
                        Result=Moveing.MoveOutToLeft;
                        break;
                    case eAnimationType.atMoveOutToUp:
                        Result=Moveing.MoveOutToUp;
                        break;                        
                    case eAnimationType.atMoveOutToDown:
                        Result=Moveing.MoveOutToDown;
                        break;
                    case eAnimationType.atFillInFromRight:
                        Result=Moveing.FillInFromRight;
                        break;
                    case eAnimationType.atFillInFromLeft:
                        Result=Moveing.FillInFromLeft;
                        break;
                    case eAnimationType.atFillInFromUp:
                        Result=Moveing.FillInFromUp;
                        break;
                    case eAnimationType.atFillInFromDown:
                        Result=Moveing.FillInFromDown;
                        break;
                    case eAnimationType.atFillOutToRight:
                        Result=Moveing.FillOutToRight;
                        break;
                    case eAnimationType.atFillOutToLeft:
                        Result=Moveing.FillOutToLeft;
                        break;
                    case eAnimationType.atFillOutToUp:
                        Result=Moveing.FillOutToUp;
                        break;                        
                    case eAnimationType.atFillOutToDown:
                        Result=Moveing.FillOutToDown;
                        break;
                    default:
                        Result=Moveing.Static;
                        break;

                }
                
                Result.Source.X+=SourceCellOffsetX;
                Result.Source.Y+=SourceCellOffsetY;
            }
            
            Result.Target.X+=TargetX;
            Result.Target.Y+=TargetY;
            
            return Result;
        }
    }
    
    /// <summary>
    /// Records one input state per frame as "code:count;" runs and replays them frame by frame. The
    /// string is stored in the Demo node of a cave entry in an XML file.
    /// </summary>
    public class eDemoDef
    {
        public string RecordData;
        /// <summary>
        /// Set when the loaded or saved data string is non-empty. Play returns no input while it is
        /// false.
        /// </summary>
        public bool Exists=false;
        
        // For Record
        int RecordCount;
        /// <summary>
        /// The input state of the run currently being counted. It is compared against each new
        /// frame's input.
        /// </summary>
        bool PLeft;
        bool PRight;
        bool PUp;
        bool PDown;
        bool PControl;
        bool PShift;
        
        // For Playing
        string[] PlayData;
        /// <summary>
        /// PlayMainIndex is the next PlayData entry to read, PlayCode is the current run's bitmask,
        /// and PlayCount is how many frames of that run remain.
        /// </summary>
        int PlayMainIndex;
        int PlayCode;
        int PlayCount;

        public eDemoDef()
        {
            New();
        }

        public void New()
        {
            RecordData="";
            RecordCount=0;
            Exists=false;
            
            PlayMainIndex=0;
            PlayCode=0;
            PlayCount=0;
        }

        /// <summary>
        /// Starts with all keys released as the previous state and no open run, so an idle first
        /// frame simply begins counting a run of code 0.
        /// </summary>
        public void RecordInit()
        {
            RecordData="";
            RecordCount=0;

            PLeft=PRight=PUp=PDown=PControl=PShift=false;
        }

        /// <summary>
        /// Called once per frame. A run is only written when the state changes, and it is written
        /// with the previous state's code and length. A change on the very first frame after
        /// RecordInit has no run behind it and writes nothing. For example, three idle frames
        /// followed by Left held produce "0:3;".
        /// </summary>
        public void Record(bool Left, bool Right, bool Up, bool Down,
                                        bool Control, bool Shift)
        {
            // Any difference in any of the six keys ends the current run.
            bool SwitchCode=(Left!=PLeft || Right!=PRight || PUp!=Up ||
                                PDown!=Down || PControl!=Control ||
                                PShift!=Shift);
                
            if(SwitchCode)
            {
                int Code=0;
                
                // The code is built from the previous state, because the run being closed belongs
                // to it. For example, Left with Shift gives 32+1 = 33.
                Code |= System.Convert.ToInt32(PLeft)<<5;       // 100000 - 32
                Code |= System.Convert.ToInt32(PRight)<<4;      // 010000 - 16
                Code |= System.Convert.ToInt32(PUp)<<3;        // 001000 -  8
                Code |= System.Convert.ToInt32(PDown)<<2;       // 000100 -  4
                Code |= System.Convert.ToInt32(PControl)<<1;    // 000010 -  2
                Code |= System.Convert.ToInt32(PShift);        // 000001 -  1
                
                if(RecordCount>0)
                    RecordData+=Code.ToString()+":"+
                        RecordCount.ToString()+";";
                // The current frame is the first frame of the new run.
                RecordCount=1;
                
                PLeft=Left;
                PRight=Right;
                PUp=Up;
                PDown=Down;
                PControl=Control;
                PShift=Shift;
            }
            else
                RecordCount++;
        }

        /// <summary>
        /// Writes the run still open when recording stops. It must follow the last Record call and
        /// come before Save, or the final run is lost. For example, "0:3;" followed by five frames
        /// of Left becomes "0:3;32:5;".
        /// </summary>
        public void RecordFinish()
        {
            if(RecordCount>0)
            {
            int Code=0;
                
                Code |= System.Convert.ToInt32(PLeft)<<5;       // 100000 - 32
                Code |= System.Convert.ToInt32(PRight)<<4;      // 010000 - 16
                Code |= System.Convert.ToInt32(PUp)<<3;        // 001000 -  8
                Code |= System.Convert.ToInt32(PDown)<<2;       // 000100 -  4
                Code |= System.Convert.ToInt32(PControl)<<1;    // 000010 -  2
                Code |= System.Convert.ToInt32(PShift);        // 000001 -  1
                
                RecordData+=Code.ToString()+":"+RecordCount.ToString()+";";
                RecordCount=0;
            }
        }

        /// <summary>
        /// Replaces the stored demo only when the new score beats the stored score. A missing score
        /// reads as 0.0, so a score must exceed 0 to be saved.
        /// </summary>
        public void Save(string FileName, int CaveIndex, double CaveScore)
        {
        eXMLDef XML=new eXMLDef();
        XmlNode CaveNode;
        double CurrentScore;
        
        if(XML.Load(FileName))
        {
            CaveNode=XML.GetPath(null,"/Main/Caves/Cave","Index="+
                                        CaveIndex.ToString(), true);
            if(CaveNode==null) return;
            
            CaveNode=XML.GetPath(CaveNode,"Demo","",true);
            if(CaveNode==null) return;
            
            CurrentScore=XML.GetValue(CaveNode,"Score",0.0);
            
            if(CaveScore>CurrentScore)
            {
                XML.SetValue(CaveNode,"Score",CaveScore.ToString());
                XML.SetValue(CaveNode,"DateTime",System.DateTime.Now.ToString());
                XML.SetValue(CaveNode,"Data",RecordData);
                XML.Save();
            }
            
            // These two lines run whenever the file loads, even if the score was too low to save.
            // The demo just recorded then becomes the one Play replays.
            Exists=RecordData!="";
            PlayData=RecordData.Split(';');
        }
        }

        public void Load(string FileName, int CaveIndex)
        {
        eXMLDef XML=new eXMLDef();
        XmlNode CaveNode;
        string Data;
        
        // Cleared first, so a missing file, cave or Demo node leaves no playable demo.
        Exists=false;
        
        if(XML.Load(FileName))
        {
            CaveNode=XML.GetPath(null,"/Main/Caves/Cave","Index="+
                                        CaveIndex.ToString(), false);
            if(CaveNode==null) return;
            
            CaveNode=XML.GetPath(CaveNode,"Demo","",false);
            if(CaveNode==null) return;

            Data=XML.GetValue(CaveNode,"Data");
            
            Exists=Data!="";
            PlayData=Data.Split(';');
        }       
        }

        /// <summary>
        /// Also resets recording, so Play can echo each replayed frame into RecordData through
        /// Record.
        /// </summary>
        public void InitPlay()
        {
            PlayMainIndex=0;
            PlayCode=0;
            PlayCount=0;

            RecordInit();
        }

        /// <summary>
        /// Each call uses up one frame. With "0:3;32:5;", frames 1 to 3 give no keys and frames 4
        /// to 8 give Left. After that, the empty entry and the end of the data give all false. An
        /// entry with count 0 also gives one frame with no keys.
        /// </summary>
        public void Play(out bool Left, out bool Right, out bool Up, out bool Down,
                                        out bool Control, out bool Shift)
        {
        string[] SSplit;
        
        Shift=Control=Down=Up=Right=Left=false;
        
        if(!Exists) return;

        // A new entry is read only once the current run is used up. An entry without ':' advances
        // the index but leaves PlayCount at 0.
        if(PlayCount==0 && PlayMainIndex<PlayData.Length)
        {
            SSplit=PlayData[PlayMainIndex].Split(':');

            if(SSplit.Length>1)
            {
                PlayCode=System.Convert.ToInt32(SSplit[0]);
                PlayCount=System.Convert.ToInt32(SSplit[1]);
            }
            
            PlayMainIndex++;
        }
        
        if(PlayCount>0)
        {
            // Decodes the same bits that Record packs, from 32 for Left down to 1 for Shift.
            Left=(PlayCode&32)!=0;
            Right=(PlayCode&16)!=0;
            Up=(PlayCode&8)!=0;
            Down=(PlayCode&4)!=0;
            Control=(PlayCode&2)!=0;
            Shift=(PlayCode&1)!=0;
            
            PlayCount--;
        }
        
        // Re-records the replayed input, so a full replay rebuilds a RecordData string that
        // follows the played data.
        Record(Left, Right, Up, Down, Control, Shift);
        }
        
    } // eDemoDef

    /// <summary>
    /// One colour mapping for the sprite sheet. ToColor.Name links the target colour to a cave
    /// colour alias that can override its default.
    /// </summary>
    public class eColorSubstituteItemDef
    {
        public eColorDef FromColor;
        public eColorDef ToColor;
        
        public eColorSubstituteItemDef()
        {
            FromColor=new eColorDef();
            ToColor=new eColorDef();
        }
    }
    
    /// <summary>
    /// Recolours the element sprite sheet into a Texture2D. Nothing happens until GD is set.
    /// </summary>
    public class eColorsDef
    {
        public GraphicsDevice GD=null;
        
        public List<eColorSubstituteItemDef> Substitute
                    =new List<eColorSubstituteItemDef>();
        
        public string SchemaName;
        /// <summary>
        /// Caches the last sheet file loaded. Asking again for the same name does not reload it.
        /// </summary>
        public string ElementsFileName="";
        
        /// <summary>
        /// Keeps the unmodified sheet. SetColorScheme writes its results into a new bitmap, so each
        /// recolouring starts from the original colours.
        /// </summary>
        Bitmap BitmapElements;
        
        public eColorsDef(string ElementsFileNamePNG)
        {
        }
        
        /// <summary>
        /// A missing file leaves the previously loaded sheet and name in place.
        /// </summary>
        void LoadElementsPNG(string FileName)
        {
            if(FileName==ElementsFileName) return;
            if(System.IO.File.Exists(FileName))
            {
                ElementsFileName=FileName;
                BitmapElements=new Bitmap(FileName);
            }
        }
        
        void LoadSchema(string FileName, string Schema)
        {
        eXMLDef XML=new eXMLDef();
        XmlNode Node;
        XmlNodeList ItemsNodes;
        eColorSubstituteItemDef Item;
        string Value;
        
        if(!System.IO.File.Exists(FileName)) return;
        
        if(Schema=="") return;
        // The schema is only re-read when its name changes or UpdateAliases has written over its
        // defaults.
        if(Schema==SchemaName) return;
        
        if(!XML.Load(FileName)) return;
            
            // Selects the Schema element whose Name matches the requested schema.
            Node=XML.GetPath(null,"/Main/Schema","Name=\""+Schema+"\"",false);
            if(Node==null) return;
            
            ItemsNodes=Node.SelectNodes("Substitute");
            if(ItemsNodes==null) return;
            
            // The old list is cleared only after the schema node and its items are found, so a
            // failed lookup keeps the previous substitutions.
            Substitute.Clear();
            for(int I=0;I<ItemsNodes.Count;I++)
            {
                Item=new eColorSubstituteItemDef();
                Substitute.Add(Item);
                    
                // FromColorValue is parsed as a hexadecimal integer.
                Value=XML.GetValue(ItemsNodes[I], "FromColorValue");
                Item.FromColor.Set(System.Convert.ToInt32(Value,16));
                    
                Item.ToColor.Name=XML.GetValue(ItemsNodes[I], "ToColorAliasName");
                Value=XML.GetValue(ItemsNodes[I], "ToColorDefaultValue");
                    
                // An empty default leaves ToColor as constructed. A value that does not parse as
                // hexadecimal falls back to all four channels at 255.
                if(Value!="")
                {
                    try
                    {
                        Item.ToColor.Set(System.Convert.ToInt32(Value,16));
                    }
                    catch
                    {
                        Item.ToColor.Set(255, 255, 255, 255);
                    }
                }
            }
            
            // Recorded only after a complete read, so an early return makes the next call try
            // again.
            SchemaName=Schema;
        }
        
        /// <summary>
        /// Overwrites each substitute's target colour with the matching cave alias value. If two
        /// aliases share a name, the later one wins. Clearing SchemaName makes the next LoadSchema
        /// re-read the defaults, so one cave's overrides do not carry into the next.
        /// </summary>
        void UpdateAliases(List<eCaveColorAliasDef> CaveColors)
        {
            for(int I=0;I<CaveColors.Count;I++)
                for(int J=0;J<Substitute.Count;J++)
                    if(Substitute[J].ToColor.Name==CaveColors[I].Name)
                    {
                        Substitute[J].ToColor.Set(CaveColors[I].Value);
                        SchemaName="";
                    }
        }
        
        /// <summary>
        /// The order is: load the sheet, reload schema defaults if needed, apply the cave aliases,
        /// recolour the pixels, then replace Tex. Because Tex is passed by ref, the caller's
        /// reference points to the new texture.
        /// </summary>
        public void SetColorScheme(ref Texture2D Tex, string FileName,
                    string Schema, List<eCaveColorAliasDef> CaveColors)
        {
        BitmapData BD;
        byte[] Pixels;
        int Index;
        int J;
        Bitmap NewBitmap;
        System.IO.MemoryStream MS;
       
        if(GD!=null)
        {
            LoadElementsPNG(FileName);
            LoadSchema("Colors.XML",Schema);
            
            UpdateAliases(CaveColors);
            
            // In 32bpp ARGB the bytes of each pixel are stored as B, G, R, A, and each row is
            // exactly 4*Width bytes. That is why the buffer size and the offsets J+0 to J+2 below
            // work.
            BD=BitmapElements.LockBits(new System.Drawing.Rectangle(0, 0, BitmapElements.Width, BitmapElements.Height),
                                        ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);      
            Pixels=new byte[4*BD.Width*BD.Height];
            Marshal.Copy(BD.Scan0, Pixels, 0, Pixels.Length);
            
            BitmapElements.UnlockBits(BD);
            
            // Only RGB is compared and replaced; alpha is left as it is. Substitutes are applied
            // in list order to the already-updated pixel. If A maps to B and a later entry maps B
            // to C, an A pixel ends up as C.
            for(Index=0;Index<BD.Width*BD.Height;Index++)
            {
                J=Index*4;
                
                for(int I=0;I<Substitute.Count;I++)
                if(Pixels[J+2]==Substitute[I].FromColor.R)
                if(Pixels[J+1]==Substitute[I].FromColor.G)
                if(Pixels[J+0]==Substitute[I].FromColor.B)
                {
                    Pixels[J+2]=Substitute[I].ToColor.R;
                    Pixels[J+1]=Substitute[I].ToColor.G;
                    Pixels[J+0]=Substitute[I].ToColor.B;
                }
            }

            // The recoloured pixels go into a new bitmap, so BitmapElements stays original.
            NewBitmap=new Bitmap(BitmapElements.Width, BitmapElements.Height, PixelFormat.Format32bppArgb);
            BD=NewBitmap.LockBits(new System.Drawing.Rectangle(0, 0, NewBitmap.Width, NewBitmap.Height),
                                        ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);                  
            Marshal.Copy(Pixels, 0, BD.Scan0, Pixels.Length);
            NewBitmap.UnlockBits(BD);
            
            // The bitmap is encoded as PNG in memory so that Texture2D.FromStream can build the
            // texture. The old texture is disposed before the reference is replaced.
            MS=new System.IO.MemoryStream();
            NewBitmap.Save(MS,ImageFormat.Png);
            NewBitmap.Dispose();
            MS.Position=0;
            if(Tex!=null) Tex.Dispose();
            Tex=Texture2D.FromStream(GD, MS);
            MS.Close();    
        }
        }
    }
}
