/*
 * Classifies map cells as location cells when they have odd x+y and are not empty in the 30-cell
 * MapBlock pattern, which repeats in both directions. Columns whose x is a multiple of 3 hold
 * global locations and all other columns hold raid locations, so a location cell is exactly one of
 * the two.
 */
namespace Assets.Model.Base.Gameplay.Map
{
    public static class MapBlockLocationUtils
    {
        public static bool IsRaidLocationPos(int x, int y)
        {
            bool result = x % 3 != 0;
            result &= IsLocationPos(x, y);
            return result;
        }

        public static bool IsGlobalLocationPos(int x, int y)
        {
            bool result = x % 3 == 0;
            result &= IsLocationPos(x, y);
            return result;
        }

        private static bool IsLocationPos(int x, int y)
        {
            bool result = (x + y) % 2 != 0;
            result &= !IsEmptyPos(x, y);
            return result;
        }

        private static bool IsEmptyPos(int x, int y)
        {
            // The C# % operator keeps the sign of the dividend, so x = -1 gives -1 and is then
            // shifted to 29; this lets negative coordinates reuse the same pattern.
            x %= MapBlock.Size;
            if (x < 0)
            {
                x += MapBlock.Size;
            }

            y %= MapBlock.Size;
            if (y < 0)
            {
                y += MapBlock.Size;
            }

            return MapBlock.IsEmptyPos(x, y);
        }
    }
}
