/*
 * Serialized slot holding a list of QuestBonuses plus the IsDynamic and SkipStrategyUnitsCalc
 * flags.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class SelectableBonusSlot
    {
        [Json("d")]
        public bool IsDynamic;

        [Json("l")]
        public List<QuestBonuses> Bonuses;

        [Json("s")]
        public bool SkipStrategyUnitsCalc;
    }
}
