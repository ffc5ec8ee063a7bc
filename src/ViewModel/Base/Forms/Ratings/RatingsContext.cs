/*
 * Drives the ratings form, which switches between a personal ratings tab and an alliance ratings
 * tab. TabIndex mirrors the ViewMode saved in State. Refresh reports the quest completion for
 * opening ratings, caches whether the user has an alliance and brings TabIndex in line with the
 * saved mode. The TabIndex change handler is attached only while the form is enabled; it disables
 * the old tab, then picks, loads and enables the new one. EnableChildren and DisableChildren act
 * only on the current tab, so the hidden tab stays disabled.
 */
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.Ratings
{
  public class RatingsContext : FormContext<RatingsContext.State>
  {
    public enum ViewMode
    {
      Default,
      AllincesRatings
    }

    public class State
    {
      public ViewMode ViewMode;
    }

    /// <summary>
    /// The child context currently shown. It is null until the first tab switch, which is why every
    /// use checks for null.
    /// </summary>
    private IContext _currentTab;

    /// <summary>
    /// Updated only in Refresh and read when the alliance tab loads. A tab switch therefore uses
    /// the value from the last Refresh.
    /// </summary>
    private bool _userHasAlliance;

    public readonly BoolProperty ShowOwnDetailedRating = new BoolProperty();

    public readonly IntProperty TabIndex = new IntProperty();

    public readonly StringProperty ClanSearchText = new StringProperty();

    public readonly PersonalRatingContext PersonalRatings = new PersonalRatingContext();

    public readonly AlliancesDataContext AlliancesData =  new AlliancesDataContext();

    protected override void EnableChildren()
    {
      if (_currentTab != null)
      {
        _currentTab.Enable();
      }
    }

    protected override void DisableChildren()
    {
      if (_currentTab != null)
      {
        _currentTab.Disable();
      }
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

    protected override void Refresh(Model.Gameplay.UserReadContext user)
    {
      QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenRatings, 0);
      _userHasAlliance = user.Alliance.HasAlliance;
      CheckEmptyState();
      // The saved mode decides which tab opens. When it differs from TabIndex, Set changes the
      // value and the OnChange handler does the switch.
      var mode = (int) CurrentState.ViewMode;

      if (mode != TabIndex)
      {
        TabIndex.Set(mode);
      }
      else if (TabIndex.Value == (int) ViewMode.Default)
      {
        TabIndexOnChange();
      }
    }

    private void TabIndexOnChange()
    {
      // Writes the chosen tab back into State, so the next Refresh reopens the same tab.
      CurrentState.ViewMode = (ViewMode) TabIndex.Value;

      if (_currentTab != null)
      {
        _currentTab.Disable();
      }

      switch (CurrentState.ViewMode)
      {
        case ViewMode.Default:
          _currentTab = PersonalRatings;
          PersonalRatings.Set();
          PersonalRatings.LoadRatings();
          break;
        case ViewMode.AllincesRatings:
          _currentTab = AlliancesData;
          // Passes the alliance flag cached by Refresh together with the fixed false and true
          // arguments.
          AlliancesData.LoadRatings(false, _userHasAlliance, true);
          break;
      }

      if (_currentTab != null)
      {
        _currentTab.Enable();
      }
    }
  }
}
