/*
 * Describes one 30×30 tile of the map as a fixed pattern of empty cells: six 3×3 background
 * squares and small triangles at the left and right edges. The static constructor precomputes the
 * pattern into a lookup table. It then checks that the non-empty cells with even x+y number
 * exactly UserCount. A mismatch throws, which fails type initialization, so every later use of
 * MapBlock fails too. IsEmptyPos only reads the table and accepts coordinates 0 to 29.
 */
using System;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapBlock
    {
        public const int Size = 30;
        /// <summary>
        /// Worked check: 450 of the 900 cells have even x+y; the six squares remove 5 each (30) and
        /// the edge triangles remove 9, leaving 411.
        /// </summary>
        public const int UserCount = 411;

        private static readonly bool[,] EmptyCells;

        static MapBlock()
        {
            EmptyCells = new bool[Size, Size];
            for (var y = 0; y < Size; ++y)
            {
                for (var x = 0; x < Size; ++x)
                {
                    EmptyCells[x, y] = IsEmptyPosImpl(x, y);
                }
            }

            int userCount = 0;
            for (var y = 0; y < Size; ++y)
            {
                for (var x = 0; x < Size; ++x)
                {
                    // Only even-parity cells are counted here; MapBlockLocationUtils uses the
                    // odd-parity cells for locations.
                    if ((x + y) % 2 != 0)
                    {
                        continue;
                    }

                    if (IsEmptyPos(x, y))
                    {
                        continue;
                    }

                    ++userCount;
                }
            }

            if (userCount != UserCount)
            {
                throw new Exception(string.Format("MapBlock logic is invalid: number of users per block is incorrect, {0} != {1}", userCount, UserCount));
            }
        }

        public static bool IsEmptyPos(int x, int y)
        {
            if ((x < 0) || (x >= Size) || (y < 0) || (y >= Size))
            {
                throw new ArgumentOutOfRangeException(x + ":" + y);
            }

            return EmptyCells[x, y];
        }

        private static bool IsEmptyPosImpl(int x, int y)
        {
            if ((x < 0) || (x >= Size) || (y < 0) || (y >= Size))
            {
                throw new ArgumentOutOfRangeException(x + ":" + y);
            }

            if (IsBgEmptyRegion(x, y, 5, 19))
            {
                return true;
            }

            if (IsBgEmptyRegion(x, y, 8, 4))
            {
                return true;
            }

            if (IsBgEmptyRegion(x, y, 12, 12))
            {
                return true;
            }

            if (IsBgEmptyRegion(x, y, 17, 25))
            {
                return true;
            }

            if (IsBgEmptyRegion(x, y, 21, 15))
            {
                return true;
            }

            if (IsBgEmptyRegion(x, y, 23, 7))
            {
                return true;
            }

            if (IsTowerEmptyRegion(x, y))
            {
                return true;
            }

            return false;
        }

        private static bool IsBgEmptyRegion(int x, int y, int xRegion, int yRegion)
        {
            // The region is the 3×3 square starting at (xRegion, yRegion) with exclusive upper
            // ends, e.g. (5,19) covers x 5–7 and y 19–21.
            return (xRegion <= x) && ((x < xRegion + 3) && ((yRegion <= y) && (y < yRegion + 3)));
        }

        private static bool IsTowerEmptyRegion(int x, int y)
        {
            // For x from 0 to 2 both triangles shrink as x grows: x=0 empties y 0–2 and 28–29, x=1
            // empties y 0–1 and 29, and x=2 empties only y 0.
            if (x < 3)
            {
                return y < 3 - x || 27 + x < y;
            }

            // Size - x is 2 or 1 here: x=28 empties only y 0, and x=29 empties y 0–1 and 29.
            if (27 < x)
            {
                return y < 3 - (Size - x) || (Size - x) + Size - 3 < y;
            }

            return false;
        }
    }
}
