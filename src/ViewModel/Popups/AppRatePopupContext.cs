/*
 * Drives the app rating popup, which shows five stars that the player selects by clicking. On
 * confirmation it logs the score to analytics, then compares it with the rate level from the
 * settings. A high score offers to open the platform's store; a low one offers to send feedback
 * through the support conversation. Closing without rating, or declining the store prompt,
 * increases the support component's negative results counter.
 */
using System.Linq;
using Assets.Dependencies.Helpers;
using Assets.Model;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Popups
{
    public class AppRatePopupContext : PopupContextRefreshable
    {
        public readonly Collection<RateStarContext> RateStars = new Collection<RateStarContext>();
        public readonly BoolProperty EnableRateButton = new BoolProperty();

        /// <summary>
        /// RateSelected indexes RateStars directly up to this count, so it must match the number of
        /// stars created in Refresh.
        /// </summary>
        private const int RateStarsQuantity = 5;
        private const string IOSOperationSystem = "iOS";

        private const string ApplicationRate = "Application rate";
        private const string RateText = "Player rate application";
        private const string OkAfterGoodRate = "Player pressed OK and want to rate application on store";
        private const string NoAfterGoodRate = "Player pressed No and canceled store opening";
        private const string OkAfterBadRate = "Player pressed OK and want to leave feedback";
        private const string NoAfterBadRate = "Player pressed No and canceled feedback";

        /// <summary>
        /// Number of stars currently selected, from 0 to 5. It is logged as the rating and compared
        /// with the rate level.
        /// </summary>
        private int _selected;

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            var stars = new System.Collections.Generic.List<RateStarContext>();
            // Each refresh builds a new set of star contexts, and each one reports clicks back to
            // RateSelected.
            for (var i = 0; i < RateStarsQuantity; ++i)
            {
                var star = new RateStarContext();
                star.Set(i);
                star.OnSelectionChanged += RateSelected;
                stars.Add(star);
            }

            RateStars.Set(stars);
        }

        public void OnRate()
        {
            AppViewModel.Popups.Close(PopupType.AppRatePopup);
            AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), RateText, ApplicationRate, _selected);
            // If the rate feature is missing or disabled, every score counts as a good one and
            // leads to the store prompt.
            var normalMark = true;
            if (AppModel.Settings.Features.Rate != null && AppModel.Settings.Features.Rate.Enabled)
            {
                var rateLevel = AppModel.Settings.Features.Rate.RateLevel;
                // A score at or above the level is treated as good. For example, with a rate level
                // of 4, three stars leads to the feedback prompt and four stars leads to the store
                // prompt.
                normalMark = _selected >= rateLevel;
            }
            
            if (normalMark)
                ShowRateConfirmation();
            else
                ShowReviewConfirmation();
        }

        public void OnClose()
        {
            AppViewModel.Support.IncreaseNegativeResultsCounter();
            AppViewModel.Popups.Close(PopupType.AppRatePopup);
        }

        /// <summary>
        /// Fills the stars up to and including the clicked one, so clicking index 2 selects stars
        /// 0, 1 and 2 and gives a count of 3. Because index is at least 0, one click always enables
        /// the rate button.
        /// </summary>
        private void RateSelected(int index)
        {
            for (var i = 0; i < RateStarsQuantity; ++i)
                RateStars[i].OnSelect(i <= index);
            _selected = RateStars.Count(i => i.Selected);
            EnableRateButton.Set(_selected > 0);
        }

        private static void ShowRateConfirmation()
        {
            // The operating system string decides which store text the prompt shows: iOS gets its
            // own text, and every other system gets the other one.
            AppViewModel.Dialogs.OpenMessageBox(DeviceManager.GetOperatingSystem().Equals(IOSOperationSystem) ? Localizer.Instance.Localize("popups-appRatePopup-rateAppOnAppleStore") : Localizer.Instance.Localize("popups-appRatePopup-rateAppOnPlayStore"), DialogResult.Yes|DialogResult.No, true, result =>
            {
                if (result == DialogResult.Yes)
                {
                    AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), OkAfterGoodRate);
                    // Only accepting the store prompt stops further rating alerts. Declining
                    // counts as a negative result instead.
                    AppViewModel.Support.DoNotShowRateAlertAgain();
                    AppViewModel.Support.OpenNativeStore();
                }
                else
                {
                    AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), NoAfterGoodRate);
                    AppViewModel.Support.IncreaseNegativeResultsCounter();
                }
            });
        }

        private static void ShowReviewConfirmation()
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-appRatePopup-leaveFeedbackViaHelpshift"), DialogResult.Yes|DialogResult.No, true, result =>
            {
                // After a low score, rating alerts are turned off whichever button the player
                // presses.
                AppViewModel.Support.DoNotShowRateAlertAgain();
                if (result == DialogResult.Yes)
                {
                    AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), OkAfterBadRate);
                    AppViewModel.Support.ShowConversation();
                }
                else
                    AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), NoAfterBadRate);
            });
        }
    }
}
