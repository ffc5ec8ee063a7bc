using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.Model.Gameplay;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Popup listing shop items that prolong the effect given in State.EffectType; the list is
    /// rebuilt whenever effects or shop items change.
    /// </summary>
    public class ProlongationPopupContext : PopupContextRefreshable<ProlongationPopupContext.State>
    {
        public class State
        {
            public EffectTypeId EffectType;
        }

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly ContextList<BlackMarketItemBaseContext> Items = new ContextList<BlackMarketItemBaseContext>();
        public readonly IntProperty EffectType = new IntProperty();

        public ProlongationPopupContext()
        {
        }

        protected override void Set()
        {
            EffectType.Set((int) CurrentState.EffectType);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Effect types without a case here change neither the text nor the item list, so
            // whatever was shown before stays visible.
            switch(CurrentState.EffectType)
            {
                case EffectTypeId.UserAutoMoveTroopsBunker:
                    SetInfo("popup-prolongPopup-autoHide-title", "popup-prolongPopup-autoHide-description");
                    // Auto-hide items are grouped by duration rounded to whole seconds, in
                    // ascending order, while keeping the provider's order inside each duration.
                    Items.GetSetter(
                        GetMergedItems(BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.AllItems),
                            p => (int) Math.Round(p.Item.EffectData.TimeSeconds))).Set<BlackMarketAutoHideItemContext>();
                    break;
                case EffectTypeId.UraniumMiningBoost:
                    SetInfo("popup-prolongPopup-uraniumMiningBoost-title", "popup-prolongPopup-uraniumMiningBoost-description");
                    Items.GetSetter(
                        BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
                            .Where(i => i.Item.HasPrice || i.Count > 0)
                            .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Uranium > 0)
                            .OrderBy(parameters => parameters.Item.Id)).Set<BlackMarketResourceBoostContext>();
                    break;
                case EffectTypeId.TitaniteMiningBoost:
                    SetInfo("popup-prolongPopup-titaniteMiningBoost-title", "popup-prolongPopup-titaniteMiningBoost-description");
                    Items.GetSetter(
                        BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
                            .Where(i => i.Item.HasPrice || i.Count > 0)
                            .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Titanite > 0)
                            .OrderBy(parameters => parameters.Item.Id)).Set<BlackMarketResourceBoostContext>();
                    break;
                case EffectTypeId.MoneyMiningBoost:
                    SetInfo("popup-prolongPopup-moneyMiningBoost-title", "popup-prolongPopup-moneyMiningBoost-description");
                    Items.GetSetter(
                        BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
                            .Where(i => i.Item.HasPrice || i.Count > 0)
                            .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Money > 0)
                            .OrderBy(parameters => parameters.Item.Id)).Set<BlackMarketResourceBoostContext>();
                    break;
                case EffectTypeId.MoneyConsumptionReduce:
                    SetInfo("popup-prolongPopup-moneyConsumptionReduce-title", "popup-prolongPopup-moneyConsumptionReduce-description");
                    Items.GetSetter(
                        BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.AllItems)
                            .Where(i => i.Item.HasPrice || i.Count > 0)
                            .OrderBy(parameters => parameters.Item.Id)).Set<BlackMarketConsumptionBoostItemContext>();
                    break;
                case EffectTypeId.UserAttackPowerBonus:
                case EffectTypeId.UserDefensePowerBonus:
                    // Attack and defense bonuses share the item query, which is filtered by the
                    // effect type itself, and differ only in text keys.
                    if(CurrentState.EffectType == EffectTypeId.UserAttackPowerBonus)
                    {
                        SetInfo("popup-prolongPopup-userAttackPowerBonus-title", "popup-prolongPopup-userAttackPowerBonus-description");
                    }
                    else
                    {
                        SetInfo("popup-prolongPopup-userDefensePowerBonus-title", "popup-prolongPopup-userDefensePowerBonus-description");
                    }
                    Items.GetSetter(
                        GetMergedItems(
                            BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.AllItems, null, CurrentState.EffectType),
                            p => (int) Math.Round(p.Item.EffectData.Power ?? 0d))).Set<BlackMarketIncreasePowerItemContext>();
                    break;
            }
        }

        /// <summary>
        /// Stable group-and-sort: items are ordered by ascending key, while items with equal keys
        /// keep their input order, which a plain sort would not promise. With keys 60, 30, 60 for
        /// items A, B, C the output is B, A, C.
        /// </summary>
        private static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMergedItems(IEnumerable<BlackMarketItemBaseContext.Parameters> itemsToMerge, Func<BlackMarketItemBaseContext.Parameters, int> keySelector)
        {
            // SortedDictionary keeps the keys ascending, so walking Values yields the groups in
            // key order.
            var groups = new SortedDictionary<int, List<BlackMarketItemBaseContext.Parameters>>();

            foreach(var item in itemsToMerge)
            {
                var key = keySelector(item);
                List<BlackMarketItemBaseContext.Parameters> group;
                if(groups.TryGetValue(key, out group))
                {
                    group.Add(item);
                }
                else
                {
                    groups[key] = new List<BlackMarketItemBaseContext.Parameters> {item};
                }
            }

            foreach(var group in groups.Values)
            {
                foreach(var item in group)
                {
                    yield return item;
                }
            }
        }

        private void SetInfo(string titleKey, string descriptionKey)
        {
            Title.SetLocalizedValue(titleKey);
            Description.SetLocalizedValue(descriptionKey);
        }
    }
}
