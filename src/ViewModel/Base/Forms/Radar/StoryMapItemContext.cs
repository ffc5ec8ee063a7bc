/*
 * Backs one node on the radar's story map. A node is either a level-up node known only by its
 * level, or a story node tied to a story id and step id. Callers pick the kind with one of the two
 * Set overloads. Refresh then derives the node's MapItemState from the user's raid data, and for
 * story nodes a separate state for attacking and for defensive locations. Subscribe limits
 * refreshes to changes touching this node's story step, and OnClick opens the side-missions form
 * or the level-up popup depending on the kind.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.SideMissions;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Radar
{
    public class StoryMapItemContext : RefreshableContext
    {
        /// <summary>
        /// Holds a MapItemState as its int value and starts as Unavailable until the first refresh.
        /// </summary>
        public readonly IntProperty State = new IntProperty((int) MapItemState.Unavailable);
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsStory = new BoolProperty();
        public readonly BoolProperty AllLocationsClosed = new BoolProperty();
        public readonly BoolProperty IsLast = new BoolProperty();
        public readonly IntProperty Index = new IntProperty();
        public readonly IntProperty AttackingStateId = new IntProperty();
        public readonly IntProperty DefensiveStateId = new IntProperty();

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty StoryMissionName = new StringProperty();
        public readonly IntProperty StoryLevel = new IntProperty();

        /// <summary>
        /// Story id.
        /// </summary>
        public int StoryId { get; private set; }

        /// <summary>
        /// Step id.
        /// </summary>
        public int StepId { get; private set; }

        /// <summary>
        /// Level-up node: Index mirrors the level and IsStory stays false, so Refresh takes the
        /// level branch.
        /// </summary>
        public StoryMapItemContext Set(int level)
        {
            Level.Set(level);
            Index.Set(level);
            return this;
        }

        /// <summary>
        /// Story node: the name fills both Title and StoryMissionName, and setting IsStory sends
        /// Refresh down the story branch.
        /// </summary>
        public StoryMapItemContext Set(int level, int storyId, int stepId, int index, string name)
        {
            Level.Set(level);
            StoryId = storyId;
            StepId = stepId;
            IsStory.Set(true);
            Index.Set(index);
            Title.Set(name);
            StoryMissionName.Set(name);
            return this;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refreshes only on a location change for this node's story and step, or on a quest
            // state change with a completion that points at a raid location of the same story and
            // step.
            Subscriber.Enable(user.Raids.LocationChanged, location => location.StoryInfo != null && location.StoryInfo.StoryId == StoryId && location.StoryInfo.StepId == StepId );
            Subscriber.Enable(user.Quests.QuestStateChanged, state => state.Completions.FirstOrDefault(completion => completion.RaidLocation != null && completion.RaidLocation.StoryId == StoryId && completion.RaidLocation.StepId == StepId) != null );
        }

        protected override void Refresh(UserReadContext user)
        {
            var maxLevel = user.Raids.MaxWonLevel;
            var locations = user.Raids.Locations;

            if (IsStory)
            {
                // The step state compares only StepId with the user's current step; StoryId plays
                // no part in it.
                var stepState = GetMapItemState(user, StepId);

                State.Set((int) stepState);
                StoryLevel.Set(StepId);

                // Null when the user has no locations list, which makes both kind states
                // Unavailable.
                var storyRaids = locations == null ? null :
                    locations.Where(location => location.StoryInfo != null && location.StoryInfo.StoryId == StoryId && location.StoryInfo.StepId == StepId).ToList();

                var attackingState = GetStoryLocationsState(stepState, storyRaids, RaidLocationKindId.Attacking);
                var defensiveState = GetStoryLocationsState(stepState, storyRaids, RaidLocationKindId.Defensive);

                AttackingStateId.Set((int) attackingState);
                DefensiveStateId.Set((int) defensiveState);
                // True only when both kinds are Closed, so an Unavailable step never counts as all
                // closed.
                AllLocationsClosed.Set(attackingState == MapItemState.Closed && defensiveState == MapItemState.Closed);

            }
            else
            {
                // Example with MaxWonLevel 4: level 3 is Closed. Level 5 is Opened only if some
                // location has level 5. Level 6 is Unavailable.
                if (Level <= maxLevel)
                {
                    State.Set((int)MapItemState.Closed);
                }
                else if (locations != null && locations.FirstOrDefault(location => location.Level == Level) != null && Level == maxLevel + 1)
                {
                    State.Set((int)MapItemState.Opened);
                }
                else
                {
                    State.Set((int)MapItemState.Unavailable);
                }

                IsLast.Set(Level == StaticData.Current.RaidLevelupLocationMaxLevel);
            }
        }

        public void OnClick()
        {
            // Read before branching but used only by the level-up popup.
            var state = (MapItemState)State.Value;
            if (IsStory)
            {
                AppViewModel.Forms.Open(FormType.SideMissions, new SideMissionContext.State
                {
                    StoryId = StoryId,
                    StepId = StepId,
                    DisplayFirstPage = true,
                });
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.LevelUpMission, new LevelUpMissionContext.State
                {
                    Level = Level,
                    ItemState = state
                });
            }
        }

        /// <summary>
        /// Example with the user on step 3: step 2 is Closed and step 4 is Unavailable. Step 3 is
        /// Closed once the story's CompletedStep equals 3, otherwise Opened. isCompleted stays
        /// false when the current story is not found or the user has no story data.
        /// </summary>
        private static MapItemState GetMapItemState(UserReadContext user, int stepId)
        {
            int userStoryId;
            int userStepId;
            var isCompleted = false;
            UserStoryInfo storyInfo;

            if (SideMissionContext.GetCurrentStory(out userStoryId, out userStepId) &&
                user.Raids.StoryData != null && user.Raids.StoryData.StoryInfoById.TryGetValue(userStoryId, out storyInfo))
            {
                isCompleted = storyInfo.CompletedStep == userStepId;
            }

            if (stepId < userStepId)
            {
                return MapItemState.Closed;
            }

            if (stepId == userStepId)
            {
                return isCompleted ? MapItemState.Closed : MapItemState.Opened;
            }
            return MapItemState.Unavailable;
        }

        /// <summary>
        /// A step that is not Unavailable and has an empty location list yields Closed, because no
        /// open location of the kind is found.
        /// </summary>
        public static MapItemState GetStoryLocationsState(MapItemState stepState, IEnumerable<RaidLocation> storyRaids, RaidLocationKindId kindId)
        {
            if (stepState == MapItemState.Unavailable || storyRaids == null)
            {
                return MapItemState.Unavailable;
            }

            foreach (var raid in storyRaids)
            {
                if (raid.KindId == kindId && !raid.Closed)
                {
                    return MapItemState.Opened;
                }
            }

            return MapItemState.Closed;
        }

        /// <summary>
        /// The numeric values are what State, AttackingStateId and DefensiveStateId hold and what
        /// OnClick casts back, so renumbering the members changes those values.
        /// </summary>
        public enum MapItemState
        {
            Closed = 0,
            Opened = 1,
            Unavailable = 2
        }
    }
}
