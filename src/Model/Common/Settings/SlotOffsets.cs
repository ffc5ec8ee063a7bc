/*
 * Holds an X and a Y offset as plain mutable integers.
 */
namespace Assets.Model.Common.Settings
{
    public class SlotOffsets
    {
        public int X;
        public int Y;
    }
}
