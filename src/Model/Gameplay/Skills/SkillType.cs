/*
 * Static definition of a skill type read from JSON with one-letter keys: its prerequisites, effect
 * kind, affected type ids and per-level data.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills
{
	public class SkillType : ILeveledTypeInfo<SkillLevelInfo>
	{
		[Json("i")]
		public int Id;

		[Json("n")]
		public LocalizedText Name;

		[Json("u")]
		public string IconUrl;

		[Json("x")]
		public int X;

		[Json("y")]
		public int Y;

		[Json("r")]
		public List<RequiredSkill> RequiredSkills;

		[Json("e")]
		public SkillEffectTypeId EffectTypeId;

		[Json("t")]
		public List<int> AffectedTypes;

		[Json("l")]
		public SkillLevelInfo[] LevelInfos { get; set; }

		/// <summary>
		/// This is 0 when LevelInfos is null, and AllSkillsResearched compares user levels against
		/// it.
		/// </summary>
		public int LevelsCount { get { return LevelInfos != null ? LevelInfos.Length : 0; } }
	}
}
