/*
 * Fills the counters for the radar's story map summary. These cover the level-up track's progress
 * and, for the current story, how many steps have no open attacking or defensive location. Refresh
 * reads the current story and step from SideMissionContext, finds that story's steps in static
 * data, then checks the user's raid locations for every step up to the current one.
 */
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.SideMissions;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.Radar
{
    public class StoryMapInfoContext : RefreshableContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Level-up progress is the user's highest won raid level out of the highest level-up
        /// location level in static data.
        /// </summary>
        public readonly IntProperty LevelUpCount = new IntProperty();
        public readonly IntProperty LevelUpTotalCount = new IntProperty();

        /// <summary>
        /// Both totals below are set to the current story's step count, so the attacking and
        /// defensive counts share the same denominator.
        /// </summary>
        public readonly IntProperty StoryAttackingCount = new IntProperty();
        public readonly IntProperty StoryAttackingTotalCount = new IntProperty();
        public readonly IntProperty StoryDefCount = new IntProperty();
        public readonly IntProperty StoryDefTotalCount = new IntProperty();

        protected override void Refresh(UserReadContext user)
        {
            LevelUpTotalCount.Set(StaticData.Current.RaidLevelupLocationMaxLevel);
            LevelUpCount.Set(user.Raids.MaxWonLevel);

            int storyAttackingUnlocked = 0;
            int storyDefUnlocked = 0;

            int currentStoryId;
            int currentStepId;

            // The boolean result is not checked; an unknown story id is caught by the lookup below
            // instead.
            SideMissionContext.GetCurrentStory(out currentStoryId, out currentStepId);

            var current = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(type => type.StoryId == currentStoryId);
            
            // At this point the level-up counters are already updated, but the four story counters
            // keep whatever values they held before.
            if (current == null)
            {
                Log.Error("StoryType is null");
                return;
            }

            StoryAttackingTotalCount.Set(current.Steps.Count);
            StoryDefTotalCount.Set(current.Steps.Count);

            // Without a locations list both counts stay zero while the totals are already set.
            if (user.Raids.Locations != null)
            {
                var locations = user.Raids.Locations.Where(location => location.StoryInfo != null).ToList();
                foreach (var step in current.Steps.Where(step => step.StepId <= currentStepId))
                {
                    var levels = locations.Where(location => location.StoryInfo.StoryId == step.StoryId && location.StoryInfo.StepId == step.StepId).ToList();

                    // A step counts when no attacking location is still open for it, which
                    // includes a step with no attacking location at all. Example: current step 3,
                    // steps 1 and 2 fully closed, step 3 with an open attacking location and a
                    // closed defensive one gives 2 attacking and 3 defensive.
                    if (levels.FirstOrDefault(location => location.KindId == RaidLocationKindId.Attacking && !location.Closed) == null)
                    {
                        storyAttackingUnlocked++;
                    }

                    if (levels.FirstOrDefault(location => location.KindId == RaidLocationKindId.Defensive && !location.Closed) == null)
                    {
                        storyDefUnlocked++;
                    }
                }
            }

            StoryAttackingCount.Set(storyAttackingUnlocked);
            StoryDefCount.Set(storyDefUnlocked);
        }
    }
}
