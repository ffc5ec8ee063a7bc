using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Raids.Data
{
    /// <summary>
    /// Static story definition with its ordered steps.
    /// </summary>
    public class RaidLocationStoryType
    {
        [Json("i")]
        public int StoryId;

        [Json("n")]
        public LocalizedText StoryName;

        [Json("l")]
        public int StoryStartLocationLevel;

        [Json("s")]
        public List<RaidLocationStoryTypeStep> Steps;

        [Json("r")]
        public List<RaidLocationType> RaidLocationTypes;

        public RaidLocationStoryTypeStep GetStep(int stepId)
        {
            return Steps.FirstOrDefault(s => s.StepId == stepId);
        }

        /// <summary>
        /// Returns the first step in list order whose id is greater than lastStepId, so Steps must
        /// be sorted by StepId; returns null after the last step.
        /// </summary>
        public RaidLocationStoryTypeStep GetNextStep(int lastStepId)
        {
            return Steps.FirstOrDefault(s => s.StepId > lastStepId);
        }
    }
}
