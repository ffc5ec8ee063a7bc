/*
 * Mutable view over a user's skill state that adds the write paths to the read-only base. The
 * first write creates UserSkillData if it is missing, seeding SkillPoints from the account level
 * and raid progress. Adds and removes both put the affected skill onto OnChanged. Reads come from
 * the base class, and the Points and PointDiscardsCount setters write straight into
 * GameData.SkillData.
 */
using System;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Skills
{
    public class SkillWrapper : SkillWrapperReadOnly
    {
        public SkillWrapper(User user) : base(user)
        {
        }

        public Skill MakeAndAdd(int skillTypeId)
        {
            // SkillData must exist before Add, because the list append would otherwise run on a
            // missing object.
            InitializeIfNeeded();

            var skill = MakeSkill(skillTypeId);
            Add(skill);

            return skill;
        }

        public void Add(Skill skill)
        {
            InitializeIfNeeded();

            // The indexer uses SingleOrDefault, so this check keeps at most one record per TypeId
            // and stops later lookups from throwing.
            var existingSkill = this[skill.TypeId];
            if (existingSkill != null)
            {
                throw new ArgumentException("skill already added");
            }

            GameData.SkillData.Skills.Add(skill);
            OnChanged.Enqueue(skill);
        }

        public void Remove(int skillTypeId)
        {
            // Remove never creates skill data; with nothing stored it is a no-op.
            if (GameData.SkillData == null) return;

            var existingSkill = this[skillTypeId];
            if (existingSkill == null) return;

            // Matching by TypeId drops every record of that type, not only the instance returned
            // by the indexer.
            GameData.SkillData.Skills.RemoveAll(s => s.TypeId == existingSkill.TypeId);
            OnChanged.Enqueue(existingSkill);
        }

        public new int PointDiscardsCount
        {
            get { return base.PointDiscardsCount; }
            // Setting a value on a user without skill data first creates it with the initial
            // points, then overwrites the field.
            set { InitializeIfNeeded(); GameData.SkillData.PointDiscardsCount = value; }
        }

        public new int Points
        {
            get { return base.Points; }
            set { InitializeIfNeeded(); GameData.SkillData.SkillPoints = value; }
        }

        private Skill MakeSkill(int skillTypeId)
        {
            Skill skill = new Skill();
            skill.TypeId = skillTypeId;
            skill.ConstructionInfo = new ConstructionObjInfo();
            return skill;
        }

        private void InitializeIfNeeded()
        {
            if (GameData.SkillData != null) return;

            GameData.SkillData = new UserSkillData
            {
                Skills = new System.Collections.Generic.List<Skill>(),
                SkillPoints = GetInitialPoints(),
            };
        }

        private int GetInitialPoints()
        {
            var points = 0;
            // Sums the table value for each account level from 5 up to the current level, so level
            // 7 adds the entries for 5, 6 and 7, and any level below 5 adds nothing here.
            for (var level = 5; level <= GameData.Account.Level; level++)
            {
                points += GetPointsByUserLevel(level);
            }

            if (GameData.RaidData != null)
            {
                // Each raid level won adds two points, so a MaxWonLevel of 4 adds 8.
                points += GameData.RaidData.MaxWonLevel * 2;
            }

            return points;
        }

        private int GetPointsByUserLevel(int level)
        {
            if (StaticData.Current.SkillData == null || StaticData.Current.SkillData.SkillPointsPerLevel == null)
            {
                return 0;
            }

            // Returns the value of the first entry, in enumeration order, whose key is at or above
            // the level. With keys 10 and 20, level 12 takes the value for 20.
            foreach (var skillPointsPerLevel in StaticData.Current.SkillData.SkillPointsPerLevel)
            {
                if (skillPointsPerLevel.Key >= level)
                {
                    return skillPointsPerLevel.Value;
                }
            }

            // Reached when the level is above every key in the table.
            throw new ArgumentException();
        }
    }
}
