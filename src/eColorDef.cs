using System.Linq;

namespace BoulderDashPortal.Code
{
    /// <summary>
    /// RGB Color def class
    /// </summary>
    public class eColorDef
    {
        /// <summary>
        /// R value
        /// </summary>
        public byte R;

        /// <summary>
        /// G value
        /// </summary>
        public byte G;
        
        /// <summary>
        /// B value
        /// </summary>
        public byte  B;

        /// <summary>
        /// A value
        /// </summary>
        public byte  A;

        /// <summary>
        /// Name of color
        /// </summary>
        public string Name;

        public eColorDef()
        {
            R = G = B = A = 0;
            Name = "";
        }

        
        public eColorDef(byte R, byte G, byte B, byte A)
        {
            Set(R, G, B, A);
            Name = "";
        }

        /// <summary>
        /// Set R G B A, but not the name
        /// </summary>
        public void Set(byte R, byte G, byte B, byte A)
        {
            // Parameters shadow the fields, so without this. the values would never be stored.
            this.R = R;
            this.G = G;
            this.B = B;
            this.A = A;         
        }

        /// <summary>
        /// Set all
        /// </summary>
        public void Set(byte R, byte G, byte B, byte A, string Name)
        {
            Set(R, G, B, A);
            this.Name = Name;
        }

        /// <summary>
        /// Set value from int32
        /// </summary>
        public void Set(int Value)
        {
            // Unpacks as 0xAARRGGBB, e.g. 0x80FF4020 gives A=0x80, R=0xFF, G=0x40, B=0x20. Name is
            // left unchanged.
            B = (byte)(Value & 0xFF);
            G = (byte)((Value >> 8) & 0xFF);
            R = (byte)((Value >> 16) & 0xFF);
            // The mask keeps alpha right for negative Value, since >> on int copies the sign bit.
            A = (byte)((Value >> 24) & 0xFF);
        }
    }
}
