using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary> Ability type data. </summary>
    public class AbilityType
    {
        /// <summary> The id. </summary>
        [Json("i")]
        public int Id;

        /// <summary> The name. </summary>
        [Json("n")]
        public LocalizedText Name;

        /// <summary> Textual description. </summary>
        [Json("d")]
        public LocalizedText Description;

        /// <summary> List of required abilities and required levels. </summary>
        [Json("r")]
        public List<RequiredAbility> RequiredAbilities;

        /// <summary> Identifier for the effect type. </summary>
        [Json("e")]
        public AbilityEffectTypeId EffectTypeId;

        /// <summary> Which category does this ability belong. </summary>
        [Json("g")]
        public AbilityGroupId GroupId;

        /// <summary> On which tree this ability is located. </summary>
        [Json("t")]
        public AbilityTreeId TreeId;

        /// <summary> List of leve; information. </summary>
        [Json("l")]
        public List<AbilityTypeLevelInfo> LevelInfos;

        /// <summary> Abilities which current ability will hide. </summary>
        [Json("h")]
        public int? HidesByAbilityId;
    }

    /// <summary> Describes the ability improvement stats for specific level. </summary>
    public class AbilityTypeLevelInfo
    {
        /// <summary>
        ///     <para> </para> How many seconds it will take to improve ability on this level.
        /// </summary>
        [Json("s")]
        public double ImprovementSeconds;

        /// <summary> The ability improvement price. </summary>
        [Json("i")]
        public AbilityImprovementPrice ImprovementPrice;

        /// <summary> The ability activation price. </summary>
        [Json("a")]
        public DragonResources ActivationPrice;

        /// <summary> Dragon abilibilty bonus. </summary>
        [Json("b")]
        public AbilityBonus Bonus;
    }

    /// <summary> Ability improvement/construction price. </summary>
    public class AbilityImprovementPrice
    {
        /// <summary> The dragon point amount cost. </summary>
        [Json("p")]
        public double DragonPoints;

        /// <summary> The resources cost. </summary>
        [Json("r")]
        public Assets.Model.Gameplay.Common.Resources Resources;

        /// <summary> The dragon resources cost. </summary>
        [Json("d")]
        public DragonResources DragonResources;

        /// <summary> Clones this object. </summary>
        /// <returns> . </returns>
        public AbilityImprovementPrice Clone()
        {
            // Nested resource objects are cloned too, so changing the copy never changes the
            // static price.
            return new AbilityImprovementPrice
            {
                DragonPoints = DragonPoints,
                Resources = Resources == null ? null : Resources.Clone(),
                DragonResources = DragonResources == null ? null : DragonResources.Clone()
            };
        }
    }

    /// <summary> Ability bonus. </summary>
    public class AbilityBonus
    {
        /// <summary> Gained experience. </summary>
        [Json("e")]
        public long Experience;

        /// <summary> Gained effect value. </summary>
        [Json("v")]
        public double EffectValue;

        /// <summary> Gained free migration sizes per troop. </summary>
        [Json("t")]
        public Assets.Model.Gameplay.Troops.Troops Troops;
    }

    /// <summary>
    /// A prerequisite: the ability with AbilityTypeId must reach at least RequiredLevel.
    /// </summary>
    public class RequiredAbility
    {
        /// <summary> Id of the required ability. </summary>
        [Json("i")]
        public int AbilityTypeId;

        /// <summary> Minimal level of the required ability. </summary>
        [Json("l")]
        public int RequiredLevel;

        /// <summary>
        /// Parameterless constructor used when reading JSON.
        /// </summary>
        public RequiredAbility()
        {
        }

        public RequiredAbility(int abilityTypeId, int requiredLevel)
        {
            AbilityTypeId = abilityTypeId;
            RequiredLevel = requiredLevel;
        }
    }
}
