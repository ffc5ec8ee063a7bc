/*
 * Skill effect types: None is 0, and the ten effects take 1 to 10 in declared order.
 */
namespace Assets.Model.Gameplay.Skills
{
	public enum SkillEffectTypeId
	{
		None,

		TroopsMovementSpeed,

		TroopsTrainingSpeed,

		TroopsResourcesConsumtion,

		TechnologyResearchSpeed,

		CyborgsCount,

		BuildingRepairSpeed,

		OccupiedLocationsLimit,

		MutationCost,

		BattleExperience,

		AdditionalRobberyCount
	}
}
