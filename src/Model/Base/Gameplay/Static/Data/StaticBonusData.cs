/*
 * Wraps the list of bonus types read from the JSON key t.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticBonusData
    {
        #region serialization

        [Json("t")]
        public List<BonusType> BonusTypes;

        #endregion
    }
}
