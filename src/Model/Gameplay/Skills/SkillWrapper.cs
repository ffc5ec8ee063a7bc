/*
 * Adds write access to a user's skill data on top of the read-only wrapper. The UserSkillData is
 * created on the first write and seeded with points earned from account level and raid progress.
 * Adding or removing a skill raises OnChanged.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Skills
{
	public class SkillWrapper : SkillWrapperReadOnly
	{
		public SkillWrapper(User user)
			: base(user)
		{
		}

		public Skill MakeAndAdd(int skillTypeId)
		{
			InitializeIfNeeded();

			var skill = MakeSkill(skillTypeId);
			Add(skill);

			return skill;
		}

		public void Add(Skill skill)
		{
			InitializeIfNeeded();

			var existingSkill = this[skill.TypeId];
            // Keeping TypeIds unique is what the indexer's SingleOrDefault relies on.
            if (existingSkill != null) throw new ArgumentException("skill already added");

			GameData.SkillData.Skills.Add(skill);

			OnChanged.Enqueue(skill);
		}

		public void Remove(int skillTypeId)
		{
			// Removing from absent data, or removing an absent skill, does nothing.
			if (GameData.SkillData == null) return;
			var existingSkill = this[skillTypeId];
			if (existingSkill == null) return;

			GameData.SkillData.Skills.RemoveAll(s => s.TypeId == existingSkill.TypeId);

			OnChanged.Enqueue(existingSkill);
		}

		/// <summary>
		/// This hides the base getter-only property so that writes can create the data first;
		/// Points below does the same.
		/// </summary>
		public new int PointDiscardsCount
		{
			set
			{
				InitializeIfNeeded();
				GameData.SkillData.PointDiscardsCount = value;
			}
			get { return base.PointDiscardsCount; }
		}

		public new int Points
		{
			set
			{
				InitializeIfNeeded();
				GameData.SkillData.SkillPoints = value;
			}
			get { return base.Points; }
		}

		private Skill MakeSkill(int skillTypeId)
		{
			return new Skill
			{
				TypeId = skillTypeId,
				ConstructionInfo = new ConstructionObjInfo()
			};
		}

		private void InitializeIfNeeded()
		{
			if (GameData.SkillData != null)
				return;

			GameData.SkillData = new UserSkillData
			{
				Skills = new List<Skill>(),
				SkillPoints = GetInitialPoints()
			};
		}

		private int GetInitialPoints()
		{
			var points = 0;
			// Levels from 5 up to the account level each add their share. For example, account
			// level 6, one table entry {10: 1} and MaxWonLevel 3 give 1 + 1 + 6 = 8.
			for (var level = 5; level <= GameData.Account.Level; level++)
				points += GetPointsByUserLevel(level);

			if (GameData.RaidData != null)
				points += GameData.RaidData.MaxWonLevel * 2;

			return points;
		}

		private int GetPointsByUserLevel(int level)
		{
			var staticData = Static.StaticData.Current.SkillData;
			if (staticData == null || staticData.SkillPointsPerLevel == null)
				return 0;

			// Returns the value of the first entry, in enumeration order, whose key is at or above
			// the level. A level above every key throws.
			foreach (var kvp in staticData.SkillPointsPerLevel)
			{
				if (kvp.Key >= level)
					return kvp.Value;
			}

			throw new ArgumentException();
		}
	}
}
