/*
 * Ids of the kinds of timed effect and of the states an effect can be in; EffectWrapperReadonly
 * counts an effect only while it is in the Active state with its end time ahead.
 */
namespace Assets.Model.Base.Gameplay.Effects
{
    /// <summary>
    /// Kinds of timed effect a user or location can carry (from items and dragon abilities).
    /// </summary>
    public enum EffectTypeId
    {
        /// <summary>
        /// Members after None take the next integers in order (UserAttackPowerBonus is 1,
        /// UserDefensePowerBonus 2), and these ints key GetPowerEffectsByTypes and feed
        /// EffectData.CalcHash, so inserting or reordering members changes them.
        /// </summary>
        None = 0,
        UserAttackPowerBonus,
        UserDefensePowerBonus,
        SectorDefensePowerBonus,
        UserFullProtection,
        UserProtectionIntelligence,
        UserAutoMoveTroopsBunker,
        LocationFullProtection,
        MoneyMiningBoost,
        UraniumMiningBoost,
        TitaniteMiningBoost,
        MoneyConsumptionReduce,
        MoneyInstantly,
        UraniumInstantly,
        TitaniteInstantly,
        TroopsInstantly,
        CyborgsCount,
        TroopsMovementSpeed,
        TroopsTrainingSpeed,
        TroopsResourcesConsumtion,
        TechnologyResearchSpeed,
        BuildingRepairSpeed,
        BattleExperience,
        AdditionalRobberyCount,
        OccupiedLocationsLimit,
        MutationCost,
        AttackPrimarybonusForAttack,
        AttackPrimarybonusForDefence,
        DragonPoints,
        DragonHitRefreshTime,
        DragonConstructionAcceleration,
        DragonResearchAcceleration,
        DragonAbilitiesResearchAcceleration,
        DragonBiochipConversionSpeed,
    }

    public enum StateEffectOrderId
    {
        /// <summary>
        /// None and Finished both make IsActive false, so RemoveFinishedStates drops such effects
        /// whatever their end time.
        /// </summary>
        None = 0,
        Active = 1,
        Finished = 2,
    }
}
