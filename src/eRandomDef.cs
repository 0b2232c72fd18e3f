/*
 * Gives deterministic pseudo-random numbers from a 100-entry permutation of 0 to 99: Randomize
 * builds it from the identity by a fixed 10000-step scramble plus Seed Shake passes. Each Number
 * call shakes once more and reads four entries, so the same seed always gives the same sequence.
 */
namespace BoulderDashPortal.Code
{
    class eRandomDef
    {
        private int[] iNumber = new int[100];

        public eRandomDef()
        {
            Randomize(7);
        }

        public void Randomize(int Seed)
        {
            int i;
            for (i = 0; i < 100; i++)
            {
                iNumber[i] = i;
            }

            int j = 17;
            for (i = 0; i < 10000; i++)
            {
                // The swap partner and the next position come from the array itself; j becomes the
                // sum of the first ten entries modulo 100.
                int k = (i + j + iNumber[j] * iNumber[j]) % 100;
                int l = iNumber[j];
                iNumber[j] = iNumber[k];
                iNumber[k] = l;
                j = 0;
                l = 0;
                for (int i1 = 0; i1 < 10; i1++)
                {
                    j += iNumber[l];
                    l++;
                }
                j %= 100;
            }

            for (i = 0; i < Seed; i++)
            {
                Shake();
            }
        }

        void Shake()
        {
            int j = 0;
            int i;
            for (i = 0; i < 10; i++)
            {
                j += iNumber[i];
            }

            for (i = 0; i < 100; i++)
            {
                int k = j % 100;
                int l = i;
                int i1 = iNumber[k];
                iNumber[k] = iNumber[l];
                iNumber[l] = i1;
                j += k + l + iNumber[k] + iNumber[l] + i;
            }
        }

        public int Number(int Max)
        {
            if (Max <= 0) { Max = 1; }
            Shake();
            // Four entries act as base-100 digits, so the value is at most 99,999,999, well inside
            // int; modulo Max gives 0 to Max-1, and a Max of 0 or less is treated as 1, which
            // always returns 0.
            int i = iNumber[13] * 1000000 + iNumber[17] * 10000 + iNumber[23] * 100 + iNumber[29];
            i = i % Max;
            return i;
        }
    }
}
