/*
 * Asks the player to rate the app with stars and routes the answer. Subscribe wires the star
 * control to enable the rate button, and OnDisabled unwires it. OnRate logs the rating, then sends
 * high ratings to a store prompt and low ones to a support prompt. Both prompts log the outcome
 * and update the support counters. Closing without rating counts as a negative result.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Analytics;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Dependencies.Helpers;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class AppRatePopupContext : PopupContextRefreshable
    {
        private const string IOSOperationSystem = "iOS";
        private const string ApplicationRate = "Application rate";
        private const string RateText = "Player rate application";
        /// <summary>
        /// Set in OnRate and logged with every later result from either prompt.
        /// </summary>
        private bool _rateAppOnStore;

        public readonly StarsHolderContext StarsContext = new StarsHolderContext();
        public readonly BoolProperty EnableRateButton = new BoolProperty();

        public AppRatePopupContext()
        {
        }

        protected override void Subscribe(Model.Gameplay.UserReadContext user)
        {
            base.Subscribe(user);
            // Paired with the removal in OnDisabled, so repeated enables don't stack handlers.
            StarsContext.Rating.OnChange += OnRateChanged;
            StarsContext.Set(new StarsHolderContext.State { IsCanSelectRating = true });
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            StarsContext.Rating.OnChange -= OnRateChanged;
        }

        public void OnRateChanged()
        {
            // A zero rating means no star is picked, so the button stays off.
            EnableRateButton.Set(StarsContext.Rating.Value > 0);
        }

        public void OnRate()
        {
            Close(false);
            AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), RateText, ApplicationRate, StarsContext.Rating);

            // Defaults to the store prompt when the rate feature config is missing or disabled.
            // Otherwise the rating must reach RateLevel: with RateLevel 4, ratings of 4 or 5 go to
            // the store and 3 goes to support.
            _rateAppOnStore = true;
            if (AppModel.Settings.Features.Rate != null && AppModel.Settings.Features.Rate.Enabled)
            {
                var rateLevel = AppModel.Settings.Features.Rate.RateLevel;
               _rateAppOnStore = StarsContext.Rating >= rateLevel;
            }

            if (_rateAppOnStore)
            {
                ShowRateConfirmation();
            }
            else
            {
                ShowReviewConfirmation();
            }
        }

        public void OnClose()
        {
            AppViewModel.Support.IncreaseNegativeResultsCounter();
            Close(false);
        }

        private void ShowRateConfirmation()
        {
            // The store wording is chosen by comparing the OS name to "iOS"; any other value gets
            // the Play Store text.
            AppViewModel.Dialogs.OpenMessageBox(
                    !DeviceManager.GetOperatingSystem().Equals(IOSOperationSystem)
                        ? Localizer.Instance.Localize("popups-appRatePopup-rateAppOnPlayStore")
                        : Localizer.Instance.Localize("popups-appRatePopup-rateAppOnAppleStore"),
                    DialogResult.Yes | DialogResult.No, true,
                        result =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                AppModel.Analytics.LogRateResult(RateType.WentToStoreAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
                                // Only agreeing to visit the store stops future rate alerts;
                                // declining increases the negative counter instead.
                                AppViewModel.Support.DoNotShowRateAlertAgain();
                                AppViewModel.Support.OpenNativeStore();
                            }
                            else
                            {
                                AppModel.Analytics.LogRateResult(RateType.ExitAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
                                AppViewModel.Support.IncreaseNegativeResultsCounter();
                            }
                        });
        }

        private void ShowReviewConfirmation()
        {
            AppViewModel.Dialogs.OpenMessageBox(
                   Localizer.Instance.Localize("popups-appRatePopup-leaveFeedbackViaHelpshift"),
                   DialogResult.Yes | DialogResult.No, true,
                    result =>
                        {
                            // The support prompt stops future rate alerts whichever button is
                            // pressed.
                            AppViewModel.Support.DoNotShowRateAlertAgain();
                            if (result == DialogResult.Yes)
                            {
                                AppModel.Analytics.LogRateResult(RateType.WentToSupportAfterBadRate, StarsContext.Rating, _rateAppOnStore);
                                AppViewModel.KayakoSupport.OpenSupportForm();
                            }
                            else
                            {
                                AppModel.Analytics.LogRateResult(RateType.ExitAfterBadRate, StarsContext.Rating, _rateAppOnStore);
                            }
                        });
        }
    }
}
