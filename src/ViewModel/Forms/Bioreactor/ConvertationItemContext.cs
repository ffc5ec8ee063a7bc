/*
 * Represents one timed conversion job in the bioreactor list. Set fills the static display from
 * the job type. Refresh disables every item while any job runs and switches the matching item to a
 * progress display. RefreshOnNormalized then updates the remaining time and progress on each
 * normalized update until the job disappears. OnDonateClick confirms the cost in a popup and
 * starts a single job of this type.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.ResourcesConversion;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Bioreactor
{
    public class ConvertationItemContext : RefreshableContext
    {
        public readonly ResourcesContext RequiredResources = new ResourcesContext();
        protected Resources BiochipCost = new Resources(0, 0, 0, 0, 0, 0);
        protected Resources CurrentBiochipCost = new Resources(10, 0, 0, 0, 0, 0);
        private ResourcesConversionJobType _type;
        public readonly DoubleProperty BiochipsDonateCounter = new DoubleProperty();
        public readonly StringProperty DonateTime = new StringProperty();

        public readonly BoolProperty ConvertationInProgressFlag = new BoolProperty();
        public readonly DoubleProperty ConvertationProgress = new DoubleProperty();
        public readonly StringProperty ConvertationTime = new StringProperty();
        public readonly BoolProperty DisableItem = new BoolProperty();

        public ConvertationItemContext()
        {
        }

        /// <summary>
        /// Returns this so an item can be created and filled in one expression; DonateTime stays
        /// unset when the type has no duration.
        /// </summary>
        public ConvertationItemContext Set(ResourcesConversionJobType type)
        {
            _type = type;

            BiochipsDonateCounter.Set(_type.OutResources.Biochips);
            RequiredResources.Set(_type.InResources);
            if (_type.DurationHours != null)
            {
                TimeSpan time = TimeSpan.FromHours((double) _type.DurationHours);
                DonateTime.Set(DateFormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, true));
            }
            return this;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.ResourcesConversion.ResourcesConversionJobChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Any running job disables all items, not only the item of its own type.
            DisableItem.Set(user.ResourcesConversion.CurrentJob != null);
            if (user.ResourcesConversion.CurrentJob != null && user.ResourcesConversion.CurrentJob.TypeId == _type.Id)
            {
                // A job of this type without a start time is not shown as in progress, but
                // normalized updates still start.
                ConvertationInProgressFlag.Set(user.ResourcesConversion.CurrentJob.ConversionStartTime != null);
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // When the job is gone, the periodic updates stop and the progress display is cleared.
            if (user.ResourcesConversion.CurrentJob == null)
            {
                Subscriber.DisableOnNormalized();
                ConvertationInProgressFlag.Set(false);
                return;
            }

            // Nullable subtraction makes the total null if either time is missing, and then
            // nothing is updated; otherwise the finish time exists, so timeLeft has a value.
            var time = user.ResourcesConversion.CurrentJob.ConversionFinishTime - user.ResourcesConversion.CurrentJob.ConversionStartTime;
            if (time == null)
                return;
            var timeLeft = user.ResourcesConversion.CurrentJob.ConversionFinishTime - AppModel.ServerTime.UtcNow;
            var timeSpan = TimeSpan.FromMilliseconds(timeLeft.Value.TotalMilliseconds);
            ConvertationTime.Set(DateFormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short, false, true));
            // Progress is the elapsed fraction: a total of 4 hours with 1 hour left gives 1 - 0.25
            // = 0.75.
            double timePercent = timeLeft.Value.TotalMilliseconds / time.Value.TotalMilliseconds;
            ConvertationProgress.Set(1 - timePercent);
        }

        public void OnDonateClick()
        {
            AppViewModel.Alerts.Open(PopupType.MissingGoldMoneyPopup,
                new MissingGoldMoneyContext.State
                {
                    MissingResources = RequiredResources.Resources,
                    Text = Localizer.Instance.Localize("forms-bioreactor-confirmation"),
                    ButtonText = string.Format("   {0}   ", Localizer.Instance.Localize("global-app_yes")),
                    ButtonText2 = string.Format("   {0}   ", Localizer.Instance.Localize("global-app_no")),
                    OnClick = () =>
                    {
                        // Starts one job of this type; only on success does the item mark itself
                        // in progress and start normalized updates, using a user read that is
                        // disposed right after.
                        new StartResourceConversionJobCmd(_type.Id, 1).IfOk(cmd =>
                        {
                            ConvertationInProgressFlag.Set(true);
                            using (var user = AppModel.ReadUserOrUseCurrent())
                                Subscriber.EnableOnNormalized(user);
                        }).Execute();
                    }
                });
        }
    }
}
