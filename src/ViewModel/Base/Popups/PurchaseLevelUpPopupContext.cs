/*
 * Offers to buy experience toward the player's next level. Refresh runs again on every experience
 * change and closes the popup once buying is no longer available. Otherwise it turns the
 * cumulative thresholds in PointsForLevel into progress inside the current level and caps the
 * purchasable part. OnClick hands the price saved by the last Refresh to MiniBankHelper, which
 * runs BuyExperienceCmd when the player confirms.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using UnityEngine;
using Resources = Assets.Model.Gameplay.Common.Resources;

namespace Assets.ViewModel.Base.Popups
{
    public class PurchaseLevelUpPopupContext : PopupContextRefreshable
    {
        public readonly LongProperty ResourceCount = new LongProperty();
        public readonly IntProperty ExperienceLimit = new IntProperty();
        public readonly LongProperty RequiredExperience = new LongProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TargetLevel = new IntProperty();
        public readonly StringProperty Experience = new StringProperty();
        public readonly BoolProperty LimitIsReached = new BoolProperty();
        public readonly FloatProperty LevelProgress = new FloatProperty();
        public readonly FloatProperty LimitProgress = new FloatProperty();

        private Resources _resources = new Resources();

        protected override void Subscribe(Model.Gameplay.UserReadContext user)
        {
            Subscriber.Enable(user.Experience.OnChanged);
        }

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            // This check also guarantees Level < PointsForLevel.Length, which keeps the index
            // below valid.
            if (!IsExperiencePurchasingAvailable(user))
            {
                ClosePopup();
                return;
            }

            long userExperience = user.Experience.Experience;
            int[] levelPoints = StaticData.Current.UserLevelData.PointsForLevel;
            int userLevel = user.Experience.Level;
            // PointsForLevel holds cumulative totals: entry [level] is where this level ends and
            // entry [level - 1] is where it began, or 0 at level 0. With {100, 250, 500}, level 1
            // and 180 experience, this gives required 100, current 80, range 150 and diff 70.
            long levelPointsTarget = levelPoints[userLevel];
            long levelPointsRequired = userLevel <= 0 ? 0 : levelPoints[userLevel - 1];
            long levelPointsCurrent = userExperience - levelPointsRequired;
            long levelPointsRange = levelPointsTarget - levelPointsRequired;
            long levelPointsDiff = levelPointsRange - levelPointsCurrent;
            int purchaseRange = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxCount;
            // Caps the extra bar segment at what one purchase may add. With a limit of 50 and diff
            // 70, LimitProgress is (80 + 50) / 150 ≈ 0.87.
            float limitedRange = Mathf.Min(purchaseRange, levelPointsDiff);

            Level.Set(userLevel);
            TargetLevel.Set(userLevel + 1);
            Experience.Set(string.Format("{0}/{1}", levelPointsCurrent, levelPointsRange));
            LevelProgress.Set((float)levelPointsCurrent / levelPointsRange);
            RequiredExperience.Set(levelPointsDiff);
            ExperienceLimit.Set(purchaseRange);
            // True when one purchase cannot cover the rest of the level, as with 70 > 50 above.
            LimitIsReached.Set(RequiredExperience > purchaseRange);
            LimitProgress.Set((levelPointsCurrent + limitedRange) / levelPointsRange);
            // Saved so that OnClick charges the same price the popup displayed.
            _resources = user.Shop.GetExperiencePrice();
            ResourceCount.Set((long)_resources.GoldMoney);
        }

        public void OnClick()
        {
            // The popup closes first, and the purchase flow continues in MiniBankHelper.
            Close(false);
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = _resources,
                OnOkCallback = new BuyExperienceCmd().Execute
            });
        }

        /// <summary>
        /// Buying needs the feature flag to be on and the level to be below the configured maximum,
        /// where 0 means no cap. The level must also still have an entry in PointsForLevel.
        /// </summary>
        public static bool IsExperiencePurchasingAvailable(UserReadContext user)
        {
            int saleableMaxLevel = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxLevel;
            return AppModel.Settings.Features.BlackMarket.SaleableExperienceEnabled
                && (saleableMaxLevel == 0 || user.Experience.Level < saleableMaxLevel)
                && user.Experience.Level < StaticData.Current.UserLevelData.PointsForLevel.Length;
        }
    }
}
