/*
 * Holds the LoyalityProgramDays list and MaxLoyalityProgramDay, read from short JSON keys, with no
 * logic beyond storage.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticLoyalityProgramData
    {
        #region serialization

        [Json("p")]
        public List<LoyalityProgramDay> LoyalityProgramDays;

        [Json("d")]
        public int MaxLoyalityProgramDay;

        #endregion
    }
}
