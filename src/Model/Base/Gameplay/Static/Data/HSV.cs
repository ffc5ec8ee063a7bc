/*
 * Holds three optional values read from one-letter JSON keys: H as an integer, S and V as floats,
 * each null when unset.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class HSV
    {
        #region serialization

        [Json("h")]
        public int? H;
        [Json("s")]
        public float? S;
        [Json("v")]
        public float? V;

        #endregion
    }
}
