/*
 * Read-only view of GameData.SkillData, where missing data counts as no skills: Points and
 * PointDiscardsCount return 0, the indexer returns null and Get() returns null. It derives state
 * from the skill list and static data: whether any skill is researched or in progress, whether
 * every skill type is maxed, the current discard price and troop movement speed bonuses. Changes
 * are announced through OnChanged, on which subclasses and commands enqueue skills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
namespace Assets.Model.Gameplay.Skills
{
	public abstract class SkillWrapperReadOnly
	{
		protected readonly UserGameData GameData;
		public readonly Dictionary<int, int> SkillsToDiscard = new Dictionary<int, int>();

		public readonly UserEvent<Skill> OnChanged = new UserEvent<Skill>("Skills.OnChanged");

		protected SkillWrapperReadOnly(User user)
		{
			GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
		}

		public bool HasSkillData { get { return GameData.SkillData != null; } }
		/// <summary>
		/// Counts only skills with at least one completed level, so level-0 entries created for a
		/// first research are ignored.
		/// </summary>
		public bool HasSkills { get { return HasSkillData && GameData.SkillData.Skills.Where(skill => skill.ConstructionInfo.Level > 0).AotCount() > 0; } }

		public bool AllSkillsResearched
		{
			get
			{
				// Every static skill type must have a user skill at exactly LevelsCount. With no
				// skill types defined, the result is true.
				foreach (var skillType in StaticData.Current.SkillData.SkillTypes)
				{
					if (GameData.SkillData == null)
						return false;
					var skill = GameData.SkillData.Skills.Find(s => s.TypeId == skillType.Id && s.ConstructionInfo.Level == skillType.LevelsCount);
					if (skill == null)
						return false;
				}

				return true;
			}
		}

		public IEnumerable<Skill> Get()
		{
			return GameData.SkillData == null ? null : GameData.SkillData.Skills.AsReadOnly();
		}

		public Skill this[int skillTypeId]
		{
			get
			{
				// SingleOrDefault throws if two skills share a TypeId.
				return GameData.SkillData == null ? null : GameData.SkillData.Skills.SingleOrDefault(s => s.TypeId == skillTypeId);
			}
		}

		public int Points
		{
			get { return GameData.SkillData == null ? 0 : GameData.SkillData.SkillPoints; }
		}

		public int PointDiscardsCount
		{
			get { return GameData.SkillData == null ? 0 : GameData.SkillData.PointDiscardsCount; }
		}

		public bool CheckIsSkillResearching()
		{
			return HasSkillData && GameData.SkillData.Skills.Count(
				s => s.ConstructionInfo != null && s.ConstructionInfo.IsInProgress) > 0;
		}

		public Dictionary<int, double> GetTroopsMovementSpeedBonus(IEnumerable<int> typeIds)
		{
			if (GameData.SkillData == null)
				return null;

			// Every requested id starts at 0 so it appears in the result even without a bonus.
			// Duplicate ids make ToDictionary throw.
			var acc = typeIds.ToDictionary(typeId => typeId, typeId => 0.0);

			foreach (var skill in GameData.SkillData.Skills)
			{
				var skillType = skill.SkillType;
				// Only researched skills with the movement speed effect and a non-empty list of
				// affected types count.
				if (skill.ConstructionInfo.Level == 0 || skillType.EffectTypeId != SkillEffectTypeId.TroopsMovementSpeed ||
					skillType.AffectedTypes == null || skillType.AffectedTypes.Count == 0) continue;

				var effectValue = skillType.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;

				// Effects add up per type. For example, skill A with effect 0.1 on types 5 and 6
				// and skill B with 0.05 on type 5, requested for 5 and 7, give 5: 0.15 and 7: 0.
				foreach (var typeId in skillType.AffectedTypes)
				{
					if (acc.ContainsKey(typeId))
						acc[typeId] = acc[typeId] + effectValue;
				}
			}

			return acc;
		}

		public Resources GetDiscardPrice()
		{
			var attempt = GameData.SkillData == null ? 0 : GameData.SkillData.PointDiscardsCount;
			var priceList = StaticData.Current.SkillData.PointsDiscardPriceByAttempt;
			// With three prices, discard counts 0, 1 and 2 pick their own entry, and any higher
			// count keeps the last one. The list must hold at least one price.
			return attempt >= priceList.Length ? priceList.Last() : priceList[attempt];
		}

        /// <summary>
        /// Searches the skill list again on each access.
        /// </summary>
        public Skill ResearchingSkill => GetResearchingSkill();

        public Skill GetResearchingSkill()
        {
            if (GameData.SkillData == null || GameData.SkillData.Skills == null) return null;

            foreach (var skill in GameData.SkillData.Skills)
            {
                // Returns the first in-progress skill in list order.
                var isResearching = skill.ConstructionInfo != null && skill.ConstructionInfo.IsInProgress;

                if (isResearching)
                {
                    return skill;
                }
            }

            return null;
        }

        public double GetTroopsSpeedBonus(int typeId)
        {
            var speedBonuses = GetTroopsSpeedBonus(new[] { typeId });
            double speedBonus;

            // No skill data gives a bonus of 0.
            if (speedBonuses == null) return 0;

            speedBonuses.TryGetValue(typeId, out speedBonus);
            return speedBonus;
        }

        /// <summary>
        /// Uses the same summing as GetTroopsMovementSpeedBonus: null without skill data, otherwise
        /// each requested id mapped to its total effect value.
        /// </summary>
        public Dictionary<int, double> GetTroopsSpeedBonus(IEnumerable<int> typeIds)
        {
            if (GameData.SkillData == null) return null;

            var bonuses = typeIds.ToDictionary(typeId => typeId, typeId => 0d);

            foreach (var skill in GameData.SkillData.Skills)
            {
                var skillType = skill.SkillType;
                if (skill.ConstructionInfo.Level == 0 ||
                    skillType.EffectTypeId != SkillEffectTypeId.TroopsMovementSpeed ||
                    skillType.AffectedTypes == null || skillType.AffectedTypes.Count == 0)
                {
                    continue;
                }

                var effectValue =
                    skillType.GetLevelInfo(skill.ConstructionInfo.Level).EffectValue;
                foreach (var affectedTypeId in skillType.AffectedTypes)
                {
                    if (bonuses.ContainsKey(affectedTypeId))
                    {
                        bonuses[affectedTypeId] = bonuses[affectedTypeId] + effectValue;
                    }
                }
            }

            return bonuses;
        }
	}
}
