using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// Has no Update or CalcHash. SceneObject replaces it wholesale and hashes it by reference.
    /// </summary>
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
    }
}
