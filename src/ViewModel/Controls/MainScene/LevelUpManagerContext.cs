/*
 * Turns level changes into a level-up popup and the offers after it. Refreshes follow the
 * level-changed event. A popup opens only when the level rose from a known old level. Its callback
 * tries the aggressive pack form first, then the Google Play popup, each gated by an exact level.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene
{
	public class LevelUpManagerContext: RefreshableContext
	{
		/// <summary>
		/// An exact level, not a minimum: at level 11 the form is not opened from here.
		/// </summary>
		private const int AggressivePackAppearanceLevel = 10;
		private const int GooglePlayAppearanceLevel = 3;

		protected bool SubscribeFlag = true;

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Experience.OnLevelChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			TryShowLevelUpPopup(user);
		}

		private static void TryShowLevelUpPopup(UserReadContext user)
		{
			int? oldLevel = user.Experience.OldLevel;
			int newLevel = user.Experience.Level;

			// Checked on every refresh at level 5 or higher, not only when the level first reaches
			// 5.
			if (user.Experience.Level >= 5)
			{
				Model.AppModel.Advertising.TryReportReachesFifthLevel();
			}

			// With no recorded old level, no popup opens.
			if (oldLevel != null)
			{
				if (newLevel > oldLevel)
				{
					var state = new Assets.ViewModel.Popups.LevelUpContext.State()
					{
						OldLevel = oldLevel.Value,
						NewLevel = newLevel,
						Experience = user.Experience.Experience,
						Callback = () => {
							// The pack form takes priority; when it opens, the Google Play popup
							// is skipped for this level-up.
							if (TryOpenAggressivePackForm())
								return;
							TryShowGooglePlusAlert();
						}
					};
					AppViewModel.Alerts.Open(PopupType.LevelUpPopup, state);
				}
			}
		}


		private static bool TryOpenAggressivePackForm()
		{
			// The level is read again when the callback runs, not taken from the popup state.
			using (var user = Model.AppModel.ReadUser())
			{
				if (user.Experience.Level != AggressivePackAppearanceLevel)
					return false;
				if (user.Quests.GetFirstDepositState() == null)
					return false;
			}
			AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new Assets.ViewModel.Base.Forms.AggressivePackItems.AggressivePackFormContext.State());
			return true;
		}

		private static bool TryShowGooglePlusAlert()
		{
			if (!Model.AppModel.Social.GooglePlay.IsSupported || Model.AppModel.Social.GooglePlay.IsAuthenticated)
				return false;
			using (var user = Model.AppModel.ReadUser())
			{
				if (user.Experience.Level != GooglePlayAppearanceLevel)
					return false;
			}
			Assets.ViewModel.AppViewModel.Alerts.Open(PopupType.GooglePlayPopup, null);
			return true;
		}
	}
}
