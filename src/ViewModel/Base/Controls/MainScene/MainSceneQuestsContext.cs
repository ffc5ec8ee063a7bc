/*
 * Drives the main scene's quest and shortcut buttons. Subscribe listens for black market, quest,
 * alliance, alliance mission, effect and bluelight changes. Each Refresh recomputes the visibility
 * flags for the join-alliance, Braredex ID, Facebook and web-version quests and the global event
 * button, then hands the user to the six child button contexts. The click handlers read the user,
 * wrap one quest state in a UserRef and open the quest info form with it. The parameterless global
 * event overload is passed to GlobalEventsHelper as a callback, so the helper can trigger a
 * refresh of just that button.
 */
namespace Assets.ViewModel.Base.Controls.MainScene
{
	using Assets.Model.Base;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Alliances.Data;
	using Assets.Model.Base.Gameplay.Bluelight.Data;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Controls.MainScene.Buttons;
	using Assets.ViewModel.Base.Forms;
	using Assets.ViewModel.Base.Forms.Questinfo;
	using Assets.ViewModel.Base.Forms.Tournaments;
	using System.Linq;

	/// <summary>
	/// The main scene quests context.
	/// </summary>
	public class MainSceneQuestsContext : RefreshableContext
    {
        /// <summary>
        /// The join alliance.
        /// </summary>
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();

        /// <summary>
        /// The braredex ID.
        /// </summary>
        public readonly BoolProperty ShowBraredexIDQuest = new BoolProperty();

        /// <summary>
        /// The FB quest.
        /// </summary>
        public readonly BoolProperty ShowFBQuest = new BoolProperty();

        /// <summary>
        /// The enter web version quest.
        /// </summary>
        public readonly BoolProperty ShowEnterWebVersionQuest = new BoolProperty();

        /// <summary>
        /// The global event button visibility.
        /// </summary>
        public readonly BoolProperty ShowGlobalEventButton = new BoolProperty();

        /// <summary>
        /// The quest button.
        /// </summary>
        public readonly QuestButtonContext QuestButton = new QuestButtonContext();

        /// <summary>
        /// The daily quest button.
        /// </summary>
        public readonly DailyQuestButtonContext DailyQuestButton = new DailyQuestButtonContext();

        /// <summary>
        /// The my items button.
        /// </summary>
        public readonly MyItemsButtonContext MyItemsButton = new MyItemsButtonContext();

        /// <summary>
        /// The radar button.
        /// </summary>
        public readonly RadarButtonContext RadarButton = new RadarButtonContext();

        /// <summary>
        /// The aggressive pack button.
        /// </summary>
        public readonly AggressivePackButtonContext AggressivePackButton = new AggressivePackButtonContext();

        /// <summary>
        /// The treasure boxes.
        /// </summary>
        public readonly TreasureBoxButtonContext TreasureBoxButton = new TreasureBoxButtonContext();

        /// <summary>
        /// The global event button.
        /// </summary>
        public readonly VariableContext<GlobalEventSelectorItemContext> GlobalEventButton =
            new VariableContext<GlobalEventSelectorItemContext>(null);

        #region context overrides and methods

        /// <summary>
        /// The subscribe.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Quests.DailyQuestsChanged);
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            // The generic overloads name the payload type for events that carry an argument: the
            // changed mission here and the bluelight state below.
            Subscriber.Enable<AllianceMission>(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable<BluelightState>(user.Bluelight.OnChanged);
        }

        /// <summary>
        /// The refresh.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        protected override void Refresh(UserReadContext user)
        {
            // join alliance quest
            ShowJoinAllianceButton.Set(GetAllianceButtonVisibility(user));

            // braredex id quest
            ShowBraredexIDQuest.Set(GetBraredexIdButtonVisibility(user));

            // facebook quest
            ShowFBQuest.Set(GetFbQuestButtonVisibility(user));

            // enter web version quest
            ShowEnterWebVersionQuest.Set(GetWebVersionButtonVisibility(user));

            // global event
            SetGlobalEventsSelector(user);

            // Each child button context works out its own state from the same read context, after
            // the flags above have been set.
            QuestButton.Set(user);
            DailyQuestButton.Set(user);
            MyItemsButton.Set(user);
            RadarButton.Set(user);
            AggressivePackButton.Set(user);
            TreasureBoxButton.Set(user);
        }

        /// <summary>
        /// This overload exists so it can be handed to GlobalEventsHelper as a callback. It opens
        /// its own user read context and disposes it through the using block before returning.
        /// </summary>
        private void SetGlobalEventsSelector()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                this.SetGlobalEventsSelector(user);
            }
        }

        private void SetGlobalEventsSelector(UserReadContext user)
        {
            // Global events unlock once the user's level reaches the configured range level. For
            // example, with a setting of 15, level 14 hides the button and level 15 goes on to the
            // helper.
            var doUnlocked = AppModel.Settings.Features.GlobalEventsRangeLevel <= user.Experience.Level;
            if (!doUnlocked)
            {
                this.ShowGlobalEventButton.Set(false);
                return;
            }

            // A null result means there is no event to show, which hides the button. The same
            // value, null included, is stored in GlobalEventButton.
            var globalEventContextToShow = GlobalEventsHelper
                .GetGlobalEventContextToShow(user, this.SetGlobalEventsSelector, false);
            this.ShowGlobalEventButton.Set(globalEventContextToShow != null);
            this.GlobalEventButton.SetValue(globalEventContextToShow);
        }

        private static bool GetAllianceButtonVisibility(UserReadContext user)
        {
            // The button shows while fluent quest 122 is not in the completed list and the user
            // has at least the alliance's minimum member level. It hides once the quest is
            // completed, whatever the level.
            return !user.Quests.CompletedFluentQuests.Contains(122) && user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel;
        }

        private static bool GetBraredexIdButtonVisibility(UserReadContext user)
        {
            // A null state hides the button, and the null check comes first so StateId is never
            // read on null. Level 19 stays hidden, and level 20 with an uncompleted state shows
            // it.
            return user.Quests.BraredexIdState != null
                && user.Quests.BraredexIdState.StateId != QuestStateId.Completed
                && user.Experience.Level >= 20;
        }

        private static bool GetFbQuestButtonVisibility(UserReadContext user)
        {
            // Unlike the Braredex quest, this one has no level requirement. It shows whenever a
            // state exists and is not completed.
            return user.Quests.FacebookIdState != null
                   && user.Quests.FacebookIdState.StateId != QuestStateId.Completed;
        }

        private static bool GetWebVersionButtonVisibility(UserReadContext user)
        {
            // This one is also hidden once QuestsHelper reports the state as skipped, so a skipped
            // but uncompleted quest does not show.
            return user.Quests.EnterWebVersionState != null
                   && user.Quests.EnterWebVersionState.StateId != QuestStateId.Completed
                   && !QuestsHelper.IsQuestStateSkipped(user.Quests.EnterWebVersionState);
        }

        /// <summary>
        /// This handler looks the quest state up by prototype 200122 rather than through a
        /// dedicated property. The reference is built while the read context is open, and the form
        /// is opened only after that context is disposed.
        /// </summary>
        public void OnJoinAlliAnceClick()
        {
            UserRef<QuestState> referenceForId;

            using (var user = AppModel.ReadUser())
            {
                referenceForId = UserRef.Make(user, user.Quests.GetStateByPrototype(200122));
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(referenceForId));
        }

        /// <summary>
        /// Same pattern as the join-alliance handler, using the Braredex ID state that also
        /// controls this button's visibility.
        /// </summary>
        public void OnBraredexIDQuestClick()
        {
            UserRef<QuestState> referenceForId;

            using (var user = AppModel.ReadUser())
            {
                referenceForId = UserRef.Make(user, user.Quests.BraredexIdState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(referenceForId));
        }

        public void OnFBQuestClick()
        {
            UserRef<QuestState> referenceForId;

            using (var user = AppModel.ReadUser())
            {
                referenceForId = UserRef.Make(user, user.Quests.FacebookIdState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(referenceForId));
        }

        public void OnEnterWebVersionQuestClick()
        {
            UserRef<QuestState> referenceForId;

            using (var user = AppModel.ReadUser())
            {
                referenceForId = UserRef.Make(user, user.Quests.EnterWebVersionState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(referenceForId));
        }

        #endregion
    }
}
