/*
 * Drives the side-mission form for one story step, chosen by the StoryId and StepId in State.
 * Refresh reads the user's raid locations, the static story definition and the opened quest whose
 * completions point at that step, then sets the bound properties from them. DisplayInfo in State
 * switches the form between two pages. The info page shows intro or outro text with Next or
 * Complete. The task page shows the radar and description buttons. OnNext and OnDescription flip
 * DisplayInfo and mark the context dirty. Refresh caches the matched quest in fields that
 * OnComplete later uses to start and close it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests;

namespace Assets.ViewModel.Forms.SideMissions
{
    public class SideMissionContext : FormContext<SideMissionContext.State>
    {
        /// <summary>
        /// Cached by Refresh from the matched open quest and read by OnComplete; they keep their
        /// defaults until a Refresh finds such a quest.
        /// </summary>
        private UserRef<QuestState> _questStateRef;
        private bool _isNewQuest;
        private int _questId;

        public readonly RaidLocationContext Attacking = new RaidLocationContext();
        public readonly RaidLocationContext Defensive = new RaidLocationContext();
        public readonly BoolProperty ShowNextButton = new BoolProperty();
        public readonly BoolProperty ShowRadarButton = new BoolProperty();
        public readonly BoolProperty ShowDescriptionButton = new BoolProperty();
        public readonly BoolProperty IsInfo = new BoolProperty();
        public readonly StringProperty MissionText = new StringProperty();
        public readonly StringProperty StepTitle = new StringProperty(); 
        public readonly StringProperty Description = new StringProperty(); 
        public readonly BoolProperty ShowAttacking = new BoolProperty();
        public readonly BoolProperty ShowDefensive = new BoolProperty();
        public readonly BoolProperty ShowCompleteButton = new BoolProperty();
        public readonly BoolProperty ShowCloseButton = new BoolProperty();
        public readonly Collection<TrophyItemContext> QuestReward = new Collection<TrophyItemContext>();
        public readonly BoolProperty ShowRewards = new BoolProperty();
        /// <summary>
        /// Starts at -1 and is overwritten with StepId on Initialize and on each Refresh.
        /// </summary>
        public readonly IntProperty ImageIndex = new IntProperty(-1);

        /// <summary>
        /// Navigation state passed when the form opens; a null DisplayInfo means not chosen yet,
        /// and Refresh fills it from whether the quest is new, while OnNext and OnDescription
        /// overwrite it.
        /// </summary>
        public class State
        {
            public bool? DisplayInfo;
            public int StoryId;
            public int StepId;
        }

        public SideMissionContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            ImageIndex.Set(CurrentState.StepId);
        }

        protected override void Refresh(UserReadContext user)
        {
            ImageIndex.Set(CurrentState.StepId);

            // Only raid locations tagged with this exact story and step can feed the attacking and
            // defensive panels.
            var locations = user.Raids.Locations.Where(l => l.StoryInfo != null && l.StoryInfo.StoryId == CurrentState.StoryId && l.StoryInfo.StepId == CurrentState.StepId).ToList();
            
            var storyType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(t => t.StoryId == CurrentState.StoryId);
            // Without a static story or step definition Refresh stops here, leaving every other
            // property as it was.
            if(storyType == null)
                return;

            var step = storyType.Steps.FirstOrDefault(s => s.StepId == CurrentState.StepId);
            if (step == null)
                return;

            TitleText.Set(storyType.StoryName);
            StepTitle.Set(step.Name);

            var attackingLocation = locations.FirstOrDefault(l => l.KindId == RaidLocationKindId.Attacking);
            var defensiveLocation = locations.FirstOrDefault(l => l.KindId == RaidLocationKindId.Defensive);
            // A panel is shown only for a location whose Strength lies in 1 to 5 inclusive; a
            // location with strength 0 or 6 stays hidden and its panel context is not updated.
            ShowAttacking.Set(attackingLocation != null && attackingLocation.Strength <= 5 && attackingLocation.Strength >= 1);
            ShowDefensive.Set(defensiveLocation != null && defensiveLocation.Strength <= 5 && defensiveLocation.Strength >= 1);

            if (ShowAttacking)
                Attacking.Set(user, attackingLocation);

            if (ShowDefensive)
                Defensive.Set(user, defensiveLocation);

            var completedStep = user.Raids.GetCompletedStep(CurrentState.StoryId);
            // Picks the first opened quest having any completion whose raid location matches this
            // story and step.
            var openState = user.Quests.OpenedStates.FirstOrDefault(state => state.Completions != null && state.Completions.Where(completion => completion.RaidLocation != null && completion.RaidLocation.StoryId == this.CurrentState.StoryId && completion.RaidLocation.StepId == this.CurrentState.StepId).Any());
            // With no such quest the form only offers Close, and the step texts, buttons and
            // rewards below are not set.
            if (openState == null)
            {
                ShowCloseButton.Set(true);
                return;
            }

            ShowCloseButton.Set(false);
            _questStateRef = new UserRef<QuestState>(user, openState);
            _isNewQuest = openState.StateId == QuestStateId.New;
            _questId = openState.QuestId;

            // A quest still in the New state is started as soon as the form shows it.
            if (_isNewQuest)
                new StartQuestCmd(_questId).Execute();

            // showNext is true while the completed step recorded for the story differs from this
            // step; the intro text is then shown, otherwise the outro.
            var showNext = (completedStep != CurrentState.StepId);

            // First display defaults DisplayInfo to whether the quest is new, so a new quest opens
            // on the info page and an already started one on the task page.
            if (CurrentState.DisplayInfo == null)
                CurrentState.DisplayInfo = _isNewQuest;

            // Example: a new quest on an unfinished step gives IsInfo true, the intro and a Next
            // button; after OnNext sets DisplayInfo false, IsInfo is false and the radar and
            // description buttons appear instead. A finished step forces IsInfo true with the
            // outro and the Complete button.
            IsInfo.Set(!showNext || CurrentState.DisplayInfo.Value);
            Description.Set(Localizer.Instance.Localize("forms-sideMission-descriptionText"));
            MissionText.Set(showNext ? step.Intro : step.Outro);
            ShowNextButton.Set(IsInfo.Value && showNext);
            ShowRadarButton.Set(!IsInfo);
            ShowDescriptionButton.Set(!IsInfo);
            ShowCompleteButton.Set(IsInfo.Value && !showNext);

            QuestReward.Set(QuestRewardHelper.CreateTrophyItemContextList(openState.Bonuses, false, false, false, QuestRewardHelper.RewardDisplayMode.Normal));
            // On the task page any reward is listed; on the info page rewards show only once the
            // quest state is Completed.
            if (IsInfo.Value == false)
                ShowRewards.Set(QuestReward.Count != 0);
            else
                ShowRewards.Set(openState.StateId == QuestStateId.Completed && QuestReward.Count != 0);
        }

        public void OnDescription()
        {
            CurrentState.DisplayInfo = true;
            MarkAsDirty();
        }

        public void OnRadar()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
        }

        public void OnNext()
        {
            CurrentState.DisplayInfo = false;
            MarkAsDirty();
        }

        /// <summary>
        /// If the quest was new at the last Refresh it is started first and closed only when that
        /// command succeeds; otherwise it is closed directly.
        /// </summary>
        public void OnComplete()
        {
            if (_isNewQuest)
            {
                new StartQuestCmd(_questId).IfOk(cmd => Close(_questStateRef)).Execute();
            }
            else
            {
                Close(_questStateRef);
            }
        }

        /// <summary>
        /// Returns to the previous form without changing the quest.
        /// </summary>
        public void OnCLose()
        {
            AppViewModel.Forms.OpenPrevious();
        }

        /// <summary>
        /// The form closes only when CloseQuestCmd succeeds; otherwise it stays open.
        /// </summary>
        private void Close(UserRef<QuestState> stateRef)
        {
            new CloseQuestCmd(stateRef, null).IfOk(cmd => AppViewModel.Forms.Close()).Execute();
        }

        /// <summary>
        /// Opens nothing when GetCurrentStory returns false.
        /// </summary>
        public static void Open()
        {
            int storyId;
            int stepId;
            if(GetCurrentStory(out storyId, out stepId))
                AppViewModel.Forms.Open(FormType.SideMissionForm, new State{StoryId = storyId, StepId = stepId});
        }

        /// <summary>
        /// Returns true with the story and step to show, defaulting to story 1 step 0. With no
        /// opened story quest it uses the current raid story, keeping 1 when there is none, and
        /// that story's completed step. Otherwise it reads the first raid-location completion of
        /// the first opened quest and returns false when there is none or its ids are null, with
        /// the out values left at the defaults.
        /// </summary>
        public static bool GetCurrentStory(out int storyId, out int stepId)
        {
            storyId = 1;
            stepId = 0;
            using(var user = AppModel.ReadUserOrUseCurrent())
            {
                var openedQuests = user.Quests.GetOpenedStoryQuests();
                // Reuses the sequence when it already is a list, so Any and First work on one
                // materialized collection.
                var enumerable = openedQuests as IList<QuestState>;
                var quests = enumerable ?? openedQuests.ToList();
                if (!quests.Any())
                {
                    var storyType = user.Raids.GetCurrentStory();
                    if (storyType != null)
                        storyId = storyType.StoryId;

                    stepId = user.Raids.GetCompletedStep(storyId);
                    return true;
                }
            
                var openedState = quests.First();
                var completion = openedState.Completions.FirstOrDefault(x => x.RaidLocation != null);

                if (completion == null)
                    return false;

                var raidLocation = completion.RaidLocation;
                if (raidLocation.StoryId == null || raidLocation.StepId == null)
                    return false;

                storyId = raidLocation.StoryId.Value;
                stepId = raidLocation.StepId.Value;
                return true;
            }
        }
    }
}
