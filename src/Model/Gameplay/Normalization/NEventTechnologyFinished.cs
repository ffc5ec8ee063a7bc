/*
 * Finishes a technology's research during normalization. After the base construction handling, it
 * grants experience and stats and reports the result, then tries quest completion for the reached
 * level. It then recalculates acceleration and refreshes buying state.
 */
using Assets.Model.Base.Gameplay.Quests.Completions;
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using Common.SceneObjects;
    using Quests.Completions;

    public class NEventTechnologyFinished : NEventConstruction
    {
        private readonly SceneObject _technology;

        public NEventTechnologyFinished(SceneObject technology, DateTime finishTime) :
            base(technology, finishTime)
        {
            _technology = technology;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            base.PostProcess(user, fromTime);

            user.Experience.AddPointsForObject(_technology);
            user.Stats.ObjectFinished(_technology);
            // An instant finish skips the research message and notification, and the flag is
            // cleared so only this one completion is silent.
            if (_technology.ConstructionInfo.InstantFinish)
            {
                _technology.ConstructionInfo.InstantFinish = false;
            }
            else
            {
                // fromTime is the normalization time before this event was applied, not the
                // event's own finish time.
                user.Messages.TechnologyResearched(_technology.TypeId, _technology.Level, fromTime);
                user.Notifications.TechnologyResearchCompleted(_technology);
            }

            QuestCompletionByTechnology.TryComplete(user, _technology.TypeId, _technology.Level);

            // Acceleration is recalculated from the research finish time, because the new
            // level may change build speeds.
            user.ConstructionData.UpdateAcceleration(user, Time);
            user.Technologies.OnChanged.Enqueue(_technology);
            user.Buying.Update(true, true);
        }
    }
}
