/*
 * Stores an object's position, mirroring, visibility and slot id, and folds them into one int that
 * SceneObject.CalcHash includes.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    public class GraphicsObjInfo
    {
        [Json("x")]
        public int X;

        [Json("y")]
        public int Y;

        [Json("m")]
        public bool IsMirrored;

        [Json("h")]
        public bool IsHidden;

        [Json("s")]
        public int SlotId;

        public int CalcHash()
        {
            // Each field is folded in as hash * 397 ^ field, with the booleans adding 1 for true
            // and 0 for false.
            var hash = X;
            hash = hash * 397 ^ Y;
            hash = hash * 397 ^ IsMirrored.GetHashCode();
            hash = hash * 397 ^ IsHidden.GetHashCode();
            hash = hash * 397 ^ SlotId;
            return hash;
        }
    }
}
