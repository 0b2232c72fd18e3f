/*
 * Holds sprite positions in a grid-laid image and picks one of them by scaling a progress counter
 * onto the list length. Load fills the list from the XML Animation node whose ID matches, turning
 * each comma-separated image number into pixel X and Y. Calc then sets Index for the current step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BoulderDashPortal.Code
{
    class eAnimationItemDef
    {
        public int X;
        public int Y;
        public eAnimationItemDef(int X, int Y)
        {
            // The parameters hide the fields, so "this." is required.
            this.X = X;
            this.Y = Y;
        }
    }
    class eAnimationDef
    {
        public int Index;
        public List<eAnimationItemDef> Cell = new List<eAnimationItemDef>();

        public eAnimationDef()
        {
            Index = 0;
        }

        public int Add(int X, int Y)
        {
            Cell.Add(new eAnimationItemDef(X, Y));
            // Returns the new count, so the first added cell yields 1, not its index 0.
            return Cell.Count;
        }

        public void Calc(int Index, int Max)
        {
            if(Index >= Max) Index = Max - 1;
            if(Index < 0) Index = 0;

            if(Max > 0)
            {
                // Scales Index from 0..Max-1 onto 0..Count-1: with Max 20 and 4 cells, Index 13
                // gives 13*4/20 = 2.6, truncated to 2.
                this.Index = (int)(Index * (double)Cell.Count / Max);
                if(this.Index >= Cell.Count) this.Index = Cell.Count - 1;
            }
            else
            {
                this.Index = 0;
            }
        }

        public bool Load(eXMLDef XML, eAnimationID AnimationID, int CellSize, int CellCountX)
        {
            bool Result = false;
            XmlNode p;

            if(XML != null)
            {
                p = XML.GetPath(null, "/Main/Animations/Animation", "ID=" + (int)AnimationID, false);
                if(p == null) return false; //! chyba

                string Images = XML.GetValue(p, "Images");
                // An empty Images value becomes a single frame at image 0.
                if(Images == "") Images = "0";
                string[] Sa = Images.Split(',');

                Cell.Clear();
                for(int i = 0; i < Sa.Count(); i++)
                {
                    // Image numbers run row by row with CellCountX per row: with CellCountX 8 and
                    // CellSize 32, number 10 is row 1, column 2, giving x 64 and y 32.
                    // Convert.ToInt32 throws on a non-numeric entry.
                    int x = Convert.ToInt32(Sa[i]);
                    int y = (x / CellCountX) * CellSize;
                    x = (x % CellCountX) * CellSize;
                    Cell.Add(new eAnimationItemDef(x, y));
                }

                Result = true;
            }
            return Result;
        }
    }
}
