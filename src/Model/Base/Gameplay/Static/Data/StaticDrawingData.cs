/*
 * Holds the ClicksPerDrawingPart integer array read from JSON key c.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticDrawingData
    {
        #region serialization

        [Json("c")]
        public int[] ClicksPerDrawingPart;

        #endregion
    }
}
