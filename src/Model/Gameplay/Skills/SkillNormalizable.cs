/*
 * Reports the next skill research that has finished by a given time as a normalization event,
 * using one shared instance created lazily under a lock.
 */
using System;
using Assets.Model.Gameplay.Normalization;

namespace Assets.Model.Gameplay.Skills
{
	public class SkillNormalizable : INormalizable
	{
		private static SkillNormalizable _instance;
		private static readonly object SyncObj = new object();

		public static SkillNormalizable Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (SyncObj)
					{
						if (_instance == null)
							_instance = new SkillNormalizable();
					}
				}
				return _instance;
			}
		}

		public INEvent GetNextEvent(UserEditContext user, DateTime time)
		{
			// There is no event when skills are turned off or the user has no skill data, which
			// also keeps Get() from returning null.
			if (!AppModel.Settings.Features.SkillsEnabled || !user.Skills.HasSkillData)
				return null;

			// time is passed by ref and comes back as the chosen skill's finish time, which the
			// event carries.
			var skill = GetNextFinishedSkill(user, ref time);

			if (skill == null)
                return null;

			return new NEventSkillFinished(skill, time);
		}

		private Skill GetNextFinishedSkill(UserEditContext user, ref DateTime time)
		{
            Skill skill = null;
			foreach (var s in user.Skills.Get())
			{
                var finishTime = s.ConstructionInfo.ConstructionFinishTime;
				if (finishTime == null) continue;
				// Each match lowers time, so later skills qualify only if they finish no later and
				// the earliest finish wins. For example, time 10:00 with finish times 9:50, 9:30
				// and 10:05 gives the 9:30 skill.
				if (finishTime != null && (DateTime)finishTime > time) continue;
                skill = s;
				time = (DateTime)finishTime;
			}
            return skill;
		}
	}
}
