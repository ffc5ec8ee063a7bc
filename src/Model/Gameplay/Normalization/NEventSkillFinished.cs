/*
 * Completes a skill's research when normalization reaches its finish time. It raises the level by
 * one, clears the construction window and queues the level and completion signals, then notifies
 * the user and queues a skills-changed signal for this skill.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using Skills;

    public class NEventSkillFinished : NEvent
    {
        private readonly Skill _skill;

        public NEventSkillFinished(Skill skill, DateTime time) :
            base(time)
        {
            _skill = skill;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            _skill.ConstructionInfo.Level++;
            _skill.ConstructionInfo.ConstructionStartTime = null;
            _skill.ConstructionInfo.ConstructionFinishTime = null;
            _skill.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
            _skill.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            // Only training-speed and research-speed skills trigger an acceleration recalculation
            // here, taken from this event's time; any other effect type skips it.
            switch (_skill.SkillType.EffectTypeId)
            {
                case SkillEffectTypeId.TroopsTrainingSpeed:
                case SkillEffectTypeId.TechnologyResearchSpeed:
                    user.ConstructionData.UpdateAcceleration(user, Time);
                    break;
            }

            user.Notifications.SkillResearchCompleted(_skill);
            user.Skills.OnChanged.Enqueue(_skill);
        }
    }
}
