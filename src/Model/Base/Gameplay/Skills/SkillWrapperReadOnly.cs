/*
 * Read-only queries over the user's GameData.SkillData, combined with the skill tables in
 * StaticData.Current. Most queries treat missing skill data as empty and return null, zero or
 * false. AllSkillsResearched behaves the same way unless the static type list is empty. The
 * OnChanged and OnDiscard events live here so that the writable subclass and UserSkillData.Update
 * can enqueue to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Skills
{
    public abstract class SkillWrapperReadOnly
    {
        protected readonly UserGameData GameData;
        public readonly Dictionary<int, int> SkillsToDiscard = new Dictionary<int, int>();
        public readonly UserEvent OnDiscard = new UserEvent("Skills.OnDiscard");
        public readonly UserEvent<Skill> OnChanged = new UserEvent<Skill>("Skills.OnChanged");

        protected SkillWrapperReadOnly(User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        public bool HasSkillData => GameData.SkillData != null;

        /// <summary>
        /// Only skills above level 0 count, so a record just created by MakeAndAdd at level 0
        /// leaves this false.
        /// </summary>
        public bool HasSkills =>
            HasSkillData && GameData.SkillData.Skills.Any(skill => skill.ConstructionInfo.Level > 0);

        public Skill ResearchingSkill => GetResearchingSkill();

        /// <summary>
        /// True only when every static skill type has a record at its top level.
        /// </summary>
        public bool AllSkillsResearched
        {
            get
            {
                // The null check sits inside the loop, so an empty static type list makes this
                // true even when the user has no skill data.
                foreach (var skillType in StaticData.Current.SkillData.SkillTypes)
                {
                    if (GameData.SkillData == null)
                    {
                        return false;
                    }

                    var researchedSkill =
                        GameData.SkillData.Skills.Find(s => s.TypeId == skillType.Id && s.ConstructionInfo.Level == skillType.LevelsCount);
                    
                    if (researchedSkill == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public IEnumerable<Skill> Get()
        {
            // Callers get null rather than an empty sequence when skill data is absent.
            return GameData.SkillData == null ? null : GameData.SkillData.Skills.AsReadOnly();
        }

        public Skill GetResearchingSkill()
        {
            if (GameData.SkillData == null || GameData.SkillData.Skills == null) return null;

            // Returns the first in-progress skill in list order. Records without ConstructionInfo
            // are skipped.
            foreach (var skill in GameData.SkillData.Skills)
            {
                var isResearching = skill.ConstructionInfo != null && skill.ConstructionInfo.IsInProgress;

                if (isResearching)
                {
                    return skill;
                }
            }

            return null;
        }

        /// <summary>
        /// SingleOrDefault throws if two records share a type id. Add prevents that.
        /// </summary>
        public Skill this[int skillTypeId] =>
            GameData.SkillData == null ? null : GameData.SkillData.Skills.SingleOrDefault(s => s.TypeId == skillTypeId);

        public int Points => GameData.SkillData != null ? GameData.SkillData.SkillPoints : 0;

        public int PointDiscardsCount =>
            GameData.SkillData != null ? GameData.SkillData.PointDiscardsCount : 0;

        public bool IsSkillResearching()
        {
            return HasSkillData && GameData.SkillData.Skills.Count(s => s.ConstructionInfo != null && s.ConstructionInfo.IsInProgress) > 0;
        }

        public double GetTroopsSpeedBonus(int typeId)
        {
            // Uses the batch overload for one id, and yields 0 when there is no skill data or no
            // matching bonus.
            var speedBonuses = GetTroopsSpeedBonus(new[] { typeId });
            double speedBonus;

            if (speedBonuses == null) return 0;

            speedBonuses.TryGetValue(typeId, out speedBonus);
            return speedBonus;
        }

        public Dictionary<int, double> GetTroopsSpeedBonus(IEnumerable<int> typeIds)
        {
            if (GameData.SkillData == null) return null;

            // Every requested id starts at 0, so the result has a key for each id. Duplicate ids
            // in the input make ToDictionary throw.
            var bonuses = typeIds.ToDictionary(typeId => typeId, typeId => 0d);

            foreach (var skill in GameData.SkillData.Skills)
            {
                var skillType = skill.SkillType;
                // Skips unresearched skills, skills with other effects, and skills that list no
                // affected types.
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
                    // Only requested ids accumulate, and values add across skills. Two researched
                    // skills worth 0.1 and 0.05 that both affect type 3 give 0.15.
                    if (bonuses.ContainsKey(affectedTypeId))
                    {
                        bonuses[affectedTypeId] = bonuses[affectedTypeId] + effectValue;
                    }
                }
            }

            return bonuses;
        }

        public Resources GetDiscardPrice()
        {
            var discardCount = GameData.SkillData != null ? GameData.SkillData.PointDiscardsCount : 0;
            var prices = StaticData.Current.SkillData.PointsDiscardPriceByAttempt;
            // The price is indexed by past discards and clamped to the last entry. With three
            // prices and five discards this returns prices[2]. An empty price array makes Last
            // throw.
            return discardCount < prices.Length ? prices[discardCount] : prices.Last();
        }
    }
}
