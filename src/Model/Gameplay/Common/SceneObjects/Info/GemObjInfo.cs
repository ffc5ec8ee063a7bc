using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    public class GemObjInfo
    {
        /// <summary>
        /// Starts at -1 rather than 0 for an unset slot.
        /// </summary>
        [Json("s")]
        public int SlotId = -1;
    }
}
