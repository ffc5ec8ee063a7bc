/*
 * Holds three cyborg limits read from short JSON keys, with no logic.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticCyborgData
    {
        #region serialization

        [Json("c")]
        public int CyborgsCreatedDailyLimit;

        [Json("f")]
        public int CyborgsCreatedForOtherUsersDailyLimit;

        [Json("l")]
        public int CyborgsLimit;

        #endregion
    }
}
