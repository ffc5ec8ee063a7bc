/*
 * Dragon ability configuration: ability types, discard prices by attempt, points per level,
 * affected troop types by effect and tree elements. Cache builds an id index over AbilityTypes
 * that GetAbilityType reads, so Cache must run first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Serialization;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static.Data;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticDragonAbilitiesData
    {
        #region serialization

        [Json("s")]
        public List<AbilityType> AbilityTypes;

        [Json("d")]
        public Resources[] PointsDiscardPriceByAttempt;

        [Json("p")]
        public Dictionary<int, int> AbilityPointsPerLevel;

        [Json("t")]
        public Dictionary<int, int[]> AffectedTroopsTypesByEffect;

        [Json("a")]
        public List<TreeElement> TreeData;

        #endregion

        #region runtime

        [JsonSkip]
        private Dictionary<int, AbilityType> _abilityTypeById;

        public void Cache()
        {
            // ToDictionary throws ArgumentException on a duplicate Id, and throws if AbilityTypes
            // is null.
            _abilityTypeById = AbilityTypes.ToDictionary(type => type.Id, type => type);
        }

        #endregion

        /// <summary>
        /// Returns null for an id not in the index.
        /// </summary>
        public AbilityType GetAbilityType(int typeId)
        {
            AbilityType type;
            _abilityTypeById.TryGetValue(typeId, out type);
            return type;
        }
    }
}
