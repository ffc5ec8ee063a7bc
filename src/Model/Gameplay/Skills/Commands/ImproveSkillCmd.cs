/*
 * Starts research of the next level of one skill as a user edit command. Validate rejects the
 * request, and PreEdit applies it locally by setting research times and spending one point. Edit
 * merges the skill returned in Output and schedules a finish notification, and Undo reverts what
 * PreEdit changed.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills.Commands
{
	public class ImproveSkillCmd : UserEditCmd<ImproveSkillCmd.Input, ImproveSkillCmd.Output>
	{
		public class Input
		{
			[Json("i")]
			public int SkillTypeId;
		}

		public class Output
		{
			[Json("s")]
			public Skill Skill;
		}

		public ImproveSkillCmd(int skillTypeId)
		{
			EventCategory = EventCategory.Skills;
			Init("ImproveSkill", new Input { SkillTypeId = skillTypeId });
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			// This also stops users with no skill data, because Points is 0 then, so Get() below
			// cannot return null.
			if (user.Skills.Points == 0)
				throw new ClientLogicException(ErrorCode.Skill_NotEnoughSkillPoints, "Not enough skill points to improve skill");

			// Only one skill can be under research at a time, so any skill with a start time
			// blocks a new one.
			if (user.Skills.Get().Any(s => s.ConstructionInfo.ConstructionStartTime != null))
				throw new ClientLogicException(ErrorCode.Skill_NotEnoughSkillPoints, "Skill improvement already in progress");

			var skill = user.Skills[input.SkillTypeId];
			if (skill == null)
			{
				var skillType = StaticData.Current.SkillData.GetSkillType(input.SkillTypeId);
				if (skillType == null)
					throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid skill type");

				// A prerequisite fails when the user lacks that skill or holds it below
				// RequiredLevel, so a requirement of level 2 fails at level 1. A skill the user
				// has never started skips the level cap check below.
				if (skillType.RequiredSkills != null && skillType.RequiredSkills.Any(rq =>
					{
						var s = user.Skills[rq.SkillTypeId];
						return s == null || s.ConstructionInfo.Level < rq.RequiredLevel;
					}))
					throw new ClientLogicException(ErrorCode.Skill_RequiredSkillMissing, "Required skill missing");

				return;
			}

			// With three level infos, a skill at level 3 would need level 4, and 4 > 3 throws.
			if (skill.ConstructionInfo.Level + 1 > skill.SkillType.LevelInfos.Length)
				throw new ClientLogicException(ErrorCode.Skill_MaximumLevelReached, "Skill maximum level reached");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			// A first research creates a level-0 skill, and Undo removes it again because its
			// level is still 0.
			var skill = user.Skills[input.SkillTypeId] ?? user.Skills.MakeAndAdd(input.SkillTypeId);
			var nextLevel = skill.ConstructionInfo.Level + 1;

			var time = user.Normalization.Time;
			var finishTime = Normalization.Normalizer.NormalizeTime(time.AddSeconds(skill.SkillType.GetLevelInfo(nextLevel).ImprovementSeconds));
			skill.ConstructionInfo.ConstructionStartTime = time;
			skill.ConstructionInfo.ConstructionFinishTime = finishTime;

			user.Skills.Points--;

			user.Skills.OnChanged.Enqueue(skill);
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			var skill = user.Skills[input.SkillTypeId];
			if (skill == null)
				user.Skills.Add(skill = output.Skill);
			else
				skill.Update(user, output.Skill);

			user.Skills.OnChanged.Enqueue(skill);

			var finishTime = output.Skill.ConstructionInfo.ConstructionFinishTime;
			if (finishTime != null)
			{
				// The notification names the level being researched, one above the level in the
				// returned skill.
				AppModel.LocalNotifications.ScheduleSkill(input.SkillTypeId, output.Skill.ConstructionInfo.Level + 1, (DateTime)finishTime);
			}
		}

		protected override void Undo(UserEditContext user, Input input)
		{
			var skill = user.Skills[input.SkillTypeId];
			// Level 0 means no level was ever completed, so the entry is removed, and the local
			// reference is still reset below.
			if (skill.ConstructionInfo.Level == 0)
				user.Skills.Remove(input.SkillTypeId);

			skill.ConstructionInfo.ConstructionStartTime = null;
			skill.ConstructionInfo.ConstructionFinishTime = null;

			user.Skills.Points++;

			user.Skills.OnChanged.Enqueue(skill);
		}
	}
}
