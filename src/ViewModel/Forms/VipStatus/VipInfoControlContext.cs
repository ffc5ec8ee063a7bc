/*
 * Builds the VIP tab's bindable state from the user's VIP record and the static VIP level table.
 * Initialize runs FillData and then fills VipRangeList with one item per table entry, reversed so
 * the last entry comes first. FillData derives the level flags, the points still needed and the
 * progress fraction. While a status is active it enables the normalized refresh, and
 * RefreshOnNormalized turns the remaining active time into a countdown string, switching itself
 * off once that time runs out. The handlers open the black market or the explanation form.
 */
namespace Assets.ViewModel.Forms.VipStatus
{
    using Assets.Model;
    using Assets.Model.Common.Localization;
    using Assets.Model.Common.Misc;
    using Assets.Model.Gameplay;
    using Assets.Model.Gameplay.Static;
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;
    using Assets.ViewModel.Popups;
    using System;
    using System.Collections.Generic;
    using System.Linq;
using Assets.ViewModel.Base;

    public class VipInfoControlContext
        : FormContext<VipInfoControlContext>
    {
        public readonly IntProperty VipLevel = new IntProperty();
        public readonly IntProperty NextEnterPoints = new IntProperty();
        public readonly IntProperty DaysInSerie = new IntProperty();
        public readonly BoolProperty VipStatusActive = new BoolProperty();
        public readonly IntProperty VipPoints = new IntProperty();
        public readonly IntProperty NextVipLevelPoints = new IntProperty();
        public readonly StringProperty StatusActivationTime = new StringProperty();
        public readonly DoubleProperty ProgressValue = new DoubleProperty();
        public readonly BoolProperty MaxLevelAchieved = new BoolProperty();
        public readonly BoolProperty MinLevel = new BoolProperty();
        public readonly Collection<VipProgressItemContext> VipRangeList = new Collection<VipProgressItemContext>();

        protected override void Initialize(Assets.Model.Gameplay.UserReadContext user)
        {
            FillData(user);
            // FillData must run first because GetProgressItemParamsList reads VipLevel.Value to
            // mark achieved and current entries. Reverse puts the highest table index at the top
            // of the list.
            CollectionUtils.Set(VipRangeList, GetProgressItemParamsList().Reverse());
        }

        private void FillData(Assets.Model.Gameplay.UserReadContext user)
        {
            VipLevel.Set(user.Vip.VipLevel);
            MinLevel.Set(VipLevel.Value == 0);
            var vipData = StaticData.Current.VipData;
            var VipLevelsData = vipData.VipLevels;

            // The level number is used directly as an index into the table here and below, so the
            // last index is the top level; with 6 entries, MaxLevel is 5.
            int MaxLevel = VipLevelsData.Count - 1;
            MaxLevelAchieved.Set(VipLevel.Value == MaxLevel);

            VipPoints.Set(user.Vip.VipPoints);

            // At the top level the current entry is reused so the index stays in range; otherwise
            // the next entry's threshold is the target, e.g. level 2 reads entry 3.
            int nextVipLevelPoint = VipLevelsData[MaxLevelAchieved.Value ? VipLevel.Value : VipLevel.Value + 1].PointsToGet;

            NextEnterPoints.Set(user.Vip.VipPointsToAddNext);
            DaysInSerie.Set(user.Vip.DaysInSerie);
            VipStatusActive.Set(user.Vip.ActiveState != null);
            // Example: next threshold 500 and 320 points gives 180. At the top level this is the
            // current threshold minus the points instead.
            NextVipLevelPoints.Set(nextVipLevelPoint - VipPoints.Value);
            // A null ActiveState means no active status. The normalized refresh is enabled only in
            // the other case, and RefreshOnNormalized relies on that because it dereferences
            // ActiveState.
            if (VipStatusActive.Value)
            {
                Subscriber.EnableOnNormalized();
            }

            if (MaxLevelAchieved.Value)
            {
                // The bar is full at the top level, and the return skips building the threshold
                // ranges.
                ProgressValue.Set(1);
                return;
            }

            // Entries whose threshold is not positive, such as a zero-point base level, are
            // dropped, and the rest are widened to long for GetRangeProgressValue.
            var ranges = VipLevelsData.Where(vipLevelInfo => vipLevelInfo.PointsToGet > 0)
                .Select(vipLevelInfo => vipLevelInfo.PointsToGet)
                .Select(dummy => (long)dummy)
                .ToList();

            var progress = GlobalEventsHelper.GetRangeProgressValue(ranges, VipPoints.Value);
            ProgressValue.Set(progress);
        }

        protected override void RefreshOnNormalized(Assets.Model.Gameplay.UserReadContext user)
        {
            // ActiveState is non-null here only because FillData enabled this refresh solely when
            // a status was active.
            var delta = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
            // Once the status has expired the flag is cleared and the refresh is disabled, so
            // ActiveState is not read again. StatusActivationTime keeps its last string.
            if (delta.TotalMilliseconds <= 0)
            {
                VipStatusActive.Set(false);
                Subscriber.DisableOnNormalized();
                return;
            }
            string timeToActivate = DateFormatHelper.GetDateTimeString(delta, DateFormatModes.WithoutSeconds, false, false);
            StatusActivationTime.Set(timeToActivate);
        }

        /// <summary>
        /// Only FillData reruns, so VipRangeList keeps the achieved and current markers computed at
        /// Initialize.
        /// </summary>
        protected void OnRefresh(Assets.Model.Gameplay.UserReadContext user)
        {
            FillData(user);
        }

        private IEnumerable<VipProgressItemContext.Params> GetProgressItemParamsList()
        {
            var vipData = StaticData.Current.VipData;
            var vipRanges = vipData.VipLevels;

            // i is the table index and becomes SerialNamber. Every entry whose level is at or
            // below the user's level counts as achieved, and only the matching one is current; at
            // level 2, levels 0 to 2 are achieved and 2 is current.
            return vipRanges.Select((value, i) => new VipProgressItemContext.Params
                                                    {
                                                        RangeValue = value.PointsToGet,
                                                        AchievedLevel = VipLevel.Value >= value.Level,
                                                        SerialNamber = i,
                                                        CurrentLevel = VipLevel.Value == value.Level
                                                    })
                                                    .ToList();
        }

        /// <summary>
        /// Opens the black market with its items sub-context on the Items tab.
        /// </summary>
        public void GetPointsHandler()
        {
            AppViewModel.Forms.Open(FormType.BlackMarketForm,
                                    new Assets.ViewModel.Forms.BlackMarket.BlackMarketContext.State
                                    {
                                        ItemsState = new Assets.ViewModel.Forms.BlackMarket.BlackMarketItemsContext.State
                                                     {
                                                         TabToOpen = Assets.ViewModel.Forms.BlackMarket.BlackMarketItemsContext.Tab.Items
                                                     }
                                    });
        }

        public void ActivateStatusHandler()
        {
            // With an active status the player gets an explanation message instead of the shop.
            if (VipStatusActive)
            {
                bool vipActivatorBonusExist;

                // The read context is disposed before the dialog opens, and only the captured bool
                // reaches the callback.
                using (var userContext = AppModel.ReadUser())
                {
                    vipActivatorBonusExist = userContext.BlackMarket.BoughtVipActivatorExist();
                }
                // The extra button label is passed only when a bought activator exists. The
                // callback opens the OwnItems tab only for an Ok result in that same case.
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText"),
                                                     DialogResult.Ok, true,
                                                     result => {
                                                         if (result == DialogResult.Ok && vipActivatorBonusExist)
                                                         {
                                                             AppViewModel.Forms.Open(FormType.BlackMarketForm,
                                                                                new Assets.ViewModel.Forms.BlackMarket.BlackMarketContext.State
                                                                                    {
                                                                                        TabToOpen = Assets.ViewModel.Forms.BlackMarket.BlackMarketContext.Tab.OwnItems
                                                                                    });
                                                         }
                                                     }, null,
                                                     0, vipActivatorBonusExist ? Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel") : null
                                                     );
            }
            else
            {
                // Without an active status this does the same as GetPointsHandler.
                AppViewModel.Forms.Open(FormType.BlackMarketForm,
                                    new Assets.ViewModel.Forms.BlackMarket.BlackMarketContext.State
                                    {
                                        ItemsState = new Assets.ViewModel.Forms.BlackMarket.BlackMarketItemsContext.State
                                                     {
                                                         TabToOpen = Assets.ViewModel.Forms.BlackMarket.BlackMarketItemsContext.Tab.Items
                                                     }
                                    });
            }
        }

        /// <summary>
        /// Opens the explanation form with its bonuses section open, unlike
        /// ExplanationVipStatusClickHandler, which passes a default state.
        /// </summary>
        public void ExplanationVipStatusCurrentLevelClickHandler()
        {
            AppViewModel.Forms.Open(FormType.VipStatusExplanationForm, new VipStatusExplanationContext.State { BonusesOpen = true });
        }
        public void ExplanationVipStatusClickHandler()
        {
            AppViewModel.Forms.Open(FormType.VipStatusExplanationForm, new VipStatusExplanationContext.State());
        }
    }
}
