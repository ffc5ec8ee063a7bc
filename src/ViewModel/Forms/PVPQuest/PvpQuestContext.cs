/*
 * Drives a three-tab PvP quest form. The tab requested in the form state is copied into TabIndex,
 * and each change of TabIndex swaps which child context is enabled and updates the two footer
 * button captions. The click handlers send each button press to the child context of the current
 * tab. Refresh does nothing unless the PvP event has PvP data on its first completion. When the
 * description tab reports that the quest has started, the state switches to the personal info tab
 * and the form is marked dirty, so the next refresh moves to that tab.
 */
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.PVPQuest;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpQuestContext : FormContext<PvpQuestContext.State>
    {
        /// <summary>
        /// TabIndex stores these values as integers: Description is 0, PersonalInfo is 1 and
        /// Ratings is 2.
        /// </summary>
        public enum Tab
        {
            Description,
            PersonalInfo,
            Ratings
        }

        public class State
        {
            /// <summary>
            /// A new State opens Description, because that is the enum's first value.
            /// </summary>
            public Tab TabToOpen;
        }

        /// <summary>
        /// Only the context held here is enabled. EnableChildren and DisableChildren forward to it
        /// alone, so the other two tab contexts stay inactive.
        /// </summary>
        private IContext _currentTab;

        public readonly PvpQuestDescriptionContext DescriptionInfo = new PvpQuestDescriptionContext();
        public readonly PvpQuestPersonalInfoContext PersonalInfo = new PvpQuestPersonalInfoContext();
        public readonly PvpQuestRatingsContext Ratings = new PvpQuestRatingsContext();

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly IntProperty GlobalMissionState = new IntProperty();

        public readonly StringProperty FirstButtonText = new StringProperty();
        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly BoolProperty UserParticipateInCollecting = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            // These handlers are attached before any refresh runs, so the first SetTabIndex call
            // already triggers the tab swap and the caption update.
            TabIndex.OnChange += SetButtonsText;
            TabIndex.OnChange += TabIndexOnChange;

            DescriptionInfo.OnPvpQuestStarted += PVPMissionStarted;

            if (user.GlobalEvents.PvP == null)
                return;

            // The quest is looked up by the event's QuestId. If no quest is found, the title is
            // left unset.
            var pvpQuest = user.Quests[user.GlobalEvents.PvP.QuestId];
            if (pvpQuest == null)
                return;

            TitleText.Set((string) pvpQuest.Name);
        }

        void PVPMissionStarted()
        {
            // This only records the wanted tab. MarkAsDirty leads to a Refresh, where SetTabIndex
            // copies it into TabIndex and the tab swap follows.
            CurrentState.TabToOpen = Tab.PersonalInfo;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.PvP);
        }

        protected override void Refresh(UserReadContext user)
        {
            var globalMission = user.GlobalEvents.PvP;
            // Nothing is updated unless the event exists and its first completion carries PvP
            // data.
            if (globalMission == null || globalMission.Completions == null || globalMission.Completions[0].PvP == null)
                return;

            SetTabIndex();

            // On the first refresh no tab context is attached yet. Calling the handler directly
            // makes sure one is enabled even if setting TabIndex raised no change.
            if (_currentTab == null)
                TabIndexOnChange();

            SetButtonsText();

            // A rating position of 0 or more counts as taking part.
            UserParticipateInCollecting.Set(AppModel.Ratings.PvpRatingPosition >= 0);
            GlobalMissionState.Set((int) globalMission.StateId);
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        void SetButtonsText()
        {
            // On the description tab the captions keep their previous text. Only the other two
            // tabs get captions from the helper.
            var tab = (Tab) TabIndex.Value;
            if (tab == Tab.Description)
                return;

            FirstButtonText.Set(PvpQuestHelper.GetPvpFirstButtonText(tab));
            SecondButtonText.Set(PvpQuestHelper.GetPvpSecondButtonText(tab));
        }

        private void SetTabIndex()
        {
            var tabIndex = (int) CurrentState.TabToOpen;
            // For example, if TabToOpen is Ratings (2) while TabIndex is 0, the index is set to 2.
            // The value is also forced before any tab context exists.
            if (tabIndex != TabIndex || _currentTab == null)
                TabIndex.Set(tabIndex);
        }

        void TabIndexOnChange()
        {
            // The index is written back into the state, so a tab picked through TabIndex is
            // remembered by the form.
            CurrentState.TabToOpen = (Tab) TabIndex.Value;

            // The old tab is disabled before the new one is enabled, which keeps a single tab
            // active.
            if (_currentTab != null)
                _currentTab.Disable();

            _currentTab = GetTabContext(CurrentState.TabToOpen);

            if (_currentTab != null)
                _currentTab.Enable();

            // The wizard is told about every tab switch, including the first one.
            AppViewModel.MainScene.Context.Wizard.Utils.HandlePVPTab(CurrentState.TabToOpen);
        }

        IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
            case Tab.Description:
                return DescriptionInfo;
            case Tab.PersonalInfo:
                return PersonalInfo;
            case Tab.Ratings:
                return Ratings;
            default:
                // An unknown index yields no context, and TabIndexOnChange then leaves every tab
                // disabled.
                return null;
            }
        }

        public void OnClickFirstButton()
        {
            var tab = (Tab) TabIndex.Value;

            switch (tab)
            {
            // The first button has no action on the description tab.
            case Tab.Description:
                break;
            case Tab.PersonalInfo:
                PersonalInfo.OnClickGoOnMap();
                break;
            case Tab.Ratings:
                Ratings.OnClickShowUserInRating();
                break;
            }
        }

        public void OnClickSecondButton()
        {
            var tab = (Tab) TabIndex.Value;

            switch (tab)
            {
            case Tab.Description:
                DescriptionInfo.OnPvpStart();
                break;
            case Tab.PersonalInfo:
                PersonalInfo.OnClickOpenNotes();
                break;
            case Tab.Ratings:
                Ratings.OnClickShowTop();
                break;
            }
        }
    }
}
