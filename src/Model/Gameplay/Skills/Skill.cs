/*
 * Holds a user's progress in one skill type as construction state, and looks up the static
 * SkillType by TypeId, caching it on first access.
 */
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills
{
	public class Skill : IUpdatable<Skill>
	{
		[Json("t")]
		public int TypeId;

		[Json("c")]
		public ConstructionObjInfo ConstructionInfo;

		private SkillType _type;

		public Skill()
		{
		}

		public SkillType SkillType { get { return _type ?? (_type = StaticData.Current.SkillData.GetSkillType(TypeId)); } }

        public void Update(UserEditContext user, Skill other)
		{
			// Level is compared before the merge, so a changed level fires the research-completed
			// notification and OnChanged.
			var levelChanged = ConstructionInfo.Level != other.ConstructionInfo.Level;
			UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);

			if (levelChanged)
			{
				user.Notifications.SkillResearchCompleted(this);
			    user.Skills.OnChanged.Enqueue(this);
			}
		}

		public int CalcHash()
		{
			// Multiply binds before xor, and a null ConstructionInfo adds 0.
			return TypeId * 397 ^ (ConstructionInfo != null ? ConstructionInfo.CalcHash() : 0);
		}
	}
}
