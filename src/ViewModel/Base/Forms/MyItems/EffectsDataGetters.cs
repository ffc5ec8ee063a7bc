/*
 * Splits a sequence of effects into tab categories using lazy iterator filters that switch on each
 * effect's TypeId, and drops any type a filter does not list. Some cases also require a feature
 * flag from AppModel.Settings and matching black-market static data. Both are read while the
 * sequence is being enumerated, not when the method is called. The three non-empty filters accept
 * disjoint sets of types, so an effect reaches at most one category.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public static class EffectsDataGetters
    {
        public static IEnumerable<EffectItem> GetUnitsActiveEffects(this IEnumerable<EffectItem> effects)
        {
            foreach (var effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.SectorDefensePowerBonus:
                    case EffectTypeId.UserAttackPowerBonus:
                    case EffectTypeId.UserDefensePowerBonus:
                        yield return effect;
                        break;

                    // This effect is shown under units only when new resource boosts are enabled
                    // and the resource-boost black-market list has at least one item. Otherwise no
                    // category keeps it.
                    case EffectTypeId.MoneyConsumptionReduce:
                        if (AppModel.Settings.Features.NewResourceBoostsEnabled && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.ResourceBoostItems].Count > 0)
                        {
                            yield return effect;
                        }
                        break;
                }
            }
        }

        public static IEnumerable<EffectItem> GetSectorActiveEffects(this IEnumerable<EffectItem> effects)
        {
            foreach (var effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.UserFullProtection:
                    case EffectTypeId.UserProtectionIntelligence:
                        yield return effect;
                        break;

                    // This effect is kept only if auto-hide is enabled and at least one
                    // black-market effect item carries this same effect type.
                    case EffectTypeId.UserAutoMoveTroopsBunker:
                        if (AppModel.Settings.Features.UnitAutoHideEnabled)
                        {
                            if (StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.EffectItems].Any(item => item.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker))
                            {
                                yield return effect;
                            }
                        }
                        break;
                }
            }
        }

        public static IEnumerable<EffectItem> GetResourcesActiveEffects(this IEnumerable<EffectItem> effects)
        {
            foreach (var effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.UraniumMiningBoost:
                    case EffectTypeId.TitaniteMiningBoost:
                    case EffectTypeId.MoneyMiningBoost:
                    // LocationFullProtection is grouped with the mining boosts here rather than
                    // with the sector protections.
                    case EffectTypeId.LocationFullProtection:
                        yield return effect;
                        break;
                }
            }
        }

        public static IEnumerable<EffectItem> GetMiscActiveEffects(this IEnumerable<EffectItem> effects)
        {
            // Yields no effects, so every caller receives an empty sequence.
            yield break;
        }
    }
}
