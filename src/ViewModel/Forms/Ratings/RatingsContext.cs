/*
 * A ratings form with two tabs, personal and alliance ratings, chosen by TabIndex, whose value is
 * cast to ViewMode. Each refresh reports the open-ratings quest completion and syncs TabIndex with
 * the requested ViewMode. TabIndexOnChange disables the old tab context, loads the chosen one and
 * enables it. EnableChildren and DisableChildren pass the form's state on only to that active tab.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Forms.Ratings
{
    public class RatingsContext : FormContext<RatingsContext.State>
    {
        public readonly BoolProperty ShowMyAllianceButton = new BoolProperty();
        public readonly BoolProperty ShowOwnDetailedRating = new BoolProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly StringProperty ClanSearchText = new StringProperty();
		public readonly PersonalRatingContext PersonalRatings = new PersonalRatingContext();
		public readonly AlliancesDataContext AlliancesData = new AlliancesDataContext();

		/// <summary>
		/// The tab context shown now, or null before the first tab switch.
		/// </summary>
		private IContext _currentTab;

	    public enum ViewMode
	    {
	        Default,
			AllincesRatings,
	    }

        public class State
        {
            public ViewMode ViewMode;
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

        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms_RaitingForm_ratingTitle");
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenRatings);
            ShowMyAllianceButton.Set(user.Alliance.UserInAlliance);

            CheckEmptyState();

            // A different value raises OnChange and so runs TabIndexOnChange; if the value already
            // matches, the handler is called directly, so the tab reloads on every refresh.
            if ((int)CurrentState.ViewMode != TabIndex)
            {
                TabIndex.Set((int)CurrentState.ViewMode);
            }
            else
            {
                TabIndexOnChange();
            }
		}

        private void TabIndexOnChange()
        {
            CurrentState.ViewMode = (ViewMode)TabIndex.Value;
            if (_currentTab != null) _currentTab.Disable();

            switch (CurrentState.ViewMode)
			{
                case ViewMode.Default:
					_currentTab = PersonalRatings;
					// Set fills the drop-downs before the first page loads, and the Enable call
					// after the switch subscribes the personal context's handlers.
					PersonalRatings.Set();
					PersonalRatings.LoadRatings();
					break;
				case ViewMode.AllincesRatings:
					_currentTab = AlliancesData;
					AlliancesData.LoadRatings();
					break;
			}

            if (_currentTab != null) _currentTab.Enable();
        }
    }
}
