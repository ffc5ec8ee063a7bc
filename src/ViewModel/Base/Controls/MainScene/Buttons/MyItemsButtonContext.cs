/*
 * Button for owned black-market items plus active effects. The count is their sum, and the button
 * is visible only when that sum is positive and fluent quest 103 is among the completed ones. Set
 * picks the effect that ends soonest, stores it for the timer, and maps its type to an icon index.
 * The timer measures against server UTC time, not normalization time.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Effects;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class MyItemsButtonContext : MainUiButtonContext
    {
        /// <summary>
        /// Effect ending soonest as chosen by Set; GetTimerText reads it.
        /// </summary>
        private UserRef<EffectItem> _currentEffect;

        public MyItemsButtonContext()
        {
        }

        public override void Set(UserReadContext user)
        {
            base.Set(user);

            if (!IsVisible.ReadValue())
                return;

            Amount.Set(user.BlackMarket.GetAllItemsCount() + user.Effect.GetAllActiveEffects(false).Count());

            var effectItem = GetCurrentEffectItem(user);

            // A reset reference makes GetTimerText return empty until Set finds an effect with an
            // end time.
            if (effectItem == null)
                _currentEffect.Reset();
            else
                _currentEffect = new UserRef<EffectItem>(user, effectItem);

            IconIndex.Set(GetIconId(effectItem));
        }

        protected override bool GetVisibility(UserReadContext user)
        {
            var itemCount = user.BlackMarket.GetAllItemsCount() + user.Effect.GetAllActiveEffects(false).Count();
            return itemCount > 0 && user.Quests.CompletedFluentQuests.Contains(103);
        }

        protected override string GetTimerText(UserReadContext user)
        {
            if (_currentEffect.IsNull)
                return string.Empty;

            var effectItem = _currentEffect.Get(user);
            if (effectItem == null || effectItem.ActiveState == null)
                return string.Empty;

            return MainUiButtonContext.GetTime(effectItem.ActiveState.Until - Model.AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// Maps boost types to icon slots; null and unlisted types give slot 0.
        /// </summary>
        private static int GetIconId(EffectItem effectItem)
        {
            if (effectItem == null)
                return 0;
            switch (effectItem.TypeId)
            {
                case EffectTypeId.UraniumMiningBoost:
                case EffectTypeId.TitaniteMiningBoost:
                case EffectTypeId.MoneyMiningBoost:
                    return 2;
                case EffectTypeId.UserAttackPowerBonus:
                    return 4;
                case EffectTypeId.UserDefensePowerBonus:
                    return 5;
                case EffectTypeId.UserAutoMoveTroopsBunker:
                    return 3;
                case EffectTypeId.MoneyConsumptionReduce:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A default DateTime has zero ticks and serves as "none found yet". Effects without an
        /// active state or with a zero-tick end are skipped. Because the test is &lt;=, ties keep
        /// the earlier item. For example, ends of 10:00, 09:00, 09:00 return the first 09:00 item.
        /// </summary>
        private static EffectItem GetCurrentEffectItem(UserReadContext user)
        {
            var minTime = new DateTime();
            EffectItem minEffecrItem = null;

            foreach (var effectItem in user.Effect.GetAllEffects(false))
            {
                var effectItemActiveState = effectItem.ActiveState;

                if (effectItemActiveState == null || effectItemActiveState.Until.Ticks <= 0L)
                    continue;

                if (minTime.Ticks > 0L && minTime <= effectItemActiveState.Until)
                    continue;

                minTime = effectItemActiveState.Until;
                minEffecrItem = effectItem;
            }

            return minEffecrItem;
        }

        public override void OnClick()
        {
            bool hasActiveItems;
            using (var user = Model.AppModel.ReadUser())
            {
                hasActiveItems = user.Effect.GetAllActiveEffects(false).Any();
            }

            // Opens the Activated tab when any effect is active, otherwise the Time tab.
            AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(!hasActiveItems ? Categories.Time : Categories.Activated));
        }
    }
}
