/*
 * Builds the state for a popup that offers black-market items to buy or use, for an effect type, a
 * daily quest kind or skill discarding. Each builder reads the user through a disposable proxy and
 * gets items from BlackMarketItemsProvider. It keeps only items that have a price or a count above
 * zero, and adds a localized header and description plus the optional deadline. It then returns
 * null when Validate finds no items. Where a builder sets KeySelector, that integer key is the
 * kind GetGroupedByEffect uses to put equal-keyed items next to each other.
 */
namespace Assets.ViewModel.Base.Popups.BuyAndUseItemPopup {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  using Assets.Dependencies.Logging;
  using Assets.Model.Common.Localization;
  using Assets.Model.Base.Gameplay.Quests.Data;
  using Assets.Model.Gameplay.Quests.Data;
  using Assets.ViewModel.Base.Forms.BlackMarket;
  using Assets.ViewModel.Forms.BlackMarket;
  using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
  using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
  using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
  using Assets.Model.Common.Logging;
  using Assets.Model.Base.Gameplay.Effects;

  public static class BuyAndUseItemParamsBuilder {
    /// <summary>
    /// Used only by Validate, to warn when localized texts come back empty.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// One branch per supported effect type; the effect branches leave Items as a deferred LINQ
    /// query, so the filters run again each time the result is enumerated.
    /// </summary>
    public static BuyAndUseItemContext.State Build(
      EffectTypeId effect,
      DateTime? deadline = null)
    {
      using (var userProxy = Model.AppModel.ReadUserOrUseCurrent()) {
        BuyAndUseItemContext.State state;
        switch(effect) {
        case EffectTypeId.UserAttackPowerBonus:
        case EffectTypeId.UserDefensePowerBonus: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketIncreasePowerItemContext>();
          // Attack and defense bonuses share one branch; only the localization keys differ, and
          // the effect itself is passed on to GetEffectItems.
          var headerId = effect == EffectTypeId.UserAttackPowerBonus
                       ? "popup-prolongPopup-userAttackPowerBonus-title"
                       : "popup-prolongPopup-userDefensePowerBonus-title";
          itemState.Header = Localizer.Instance.Localize(headerId);
          var descriptionId = effect == EffectTypeId.UserAttackPowerBonus
                            ? "popup-prolongPopup-userAttackPowerBonus-description"
                            : "popup-prolongPopup-userDefensePowerBonus-description";
          itemState.Description = Localizer.Instance.Localize(descriptionId);
          // The filter drops items that can neither be bought (no price) nor used from stock
          // (count of zero).
          itemState.Items = BlackMarketItemsProvider.GetEffectItems(
            userProxy,
            BlackMarketItemsProvider.State.AllItems,
            null,
            effect
          ).Where(p => p.Item.HasPrice || p.Count > 0);
          // Keys by rounded effect power: Math.Round defaults to round-half-to-even, so 1.5 gives
          // 2, 2.5 also gives 2, and a null power gives 0.
          itemState.KeySelector = p => (int)Math.Round(p.Item.EffectData.Power ?? 0);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        case EffectTypeId.UserAutoMoveTroopsBunker: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketAutoHideItemContext>();
          itemState.Header = Localizer.Instance.Localize("popup-prolongPopup-autoHide-title");
          itemState.Description = Localizer.Instance.Localize("popup-prolongPopup-autoHide-description");
          itemState.Items = BlackMarketItemsProvider.GetAutoHideItems(
            userProxy,
            BlackMarketItemsProvider.State.AllItems,
            null
          ).Where(p => p.Item.HasPrice || p.Count > 0);
          // Keys by duration in whole seconds, e.g. 3600.4 seconds gives 3600.
          itemState.KeySelector = p => (int)Math.Round(p.Item.EffectData.TimeSeconds);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        case EffectTypeId.UraniumMiningBoost: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketResourceBoostContext>();
          itemState.Header = Localizer.Instance.Localize("popup-prolongPopup-uraniumMiningBoost-title");
          itemState.Description = Localizer.Instance.Localize("popup-prolongPopup-uraniumMiningBoost-description");
          // The three resource branches query the same acceleration items; the second filter keeps
          // only those whose boost includes uranium. No KeySelector is assigned here.
          itemState.Items = BlackMarketItemsProvider.GetResourceAccelerationItems(userProxy, BlackMarketItemsProvider.State.AllItems)
                                                    .Where(p => p.Item.HasPrice || p.Count > 0)
                                                    .Where(p => p.Item.ResourcesBoostData.Resources.Uranium > 0);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        case EffectTypeId.TitaniteMiningBoost: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketResourceBoostContext>();
          itemState.Header = Localizer.Instance.Localize("popup-prolongPopup-titaniteMiningBoost-title");
          itemState.Description = Localizer.Instance.Localize("popup-prolongPopup-titaniteMiningBoost-description");
          itemState.Items = BlackMarketItemsProvider.GetResourceAccelerationItems(userProxy, BlackMarketItemsProvider.State.AllItems)
                                                    .Where(p => p.Item.HasPrice || p.Count > 0)
                                                    .Where(p => p.Item.ResourcesBoostData.Resources.Titanite > 0);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        case EffectTypeId.MoneyMiningBoost: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketResourceBoostContext>();
          itemState.Header = Localizer.Instance.Localize("popup-prolongPopup-moneyMiningBoost-title");
          itemState.Description = Localizer.Instance.Localize("popup-prolongPopup-moneyMiningBoost-description");
          itemState.Items = BlackMarketItemsProvider.GetResourceAccelerationItems(userProxy, BlackMarketItemsProvider.State.AllItems)
                                                    .Where(p => p.Item.HasPrice || p.Count > 0)
                                                    .Where(p => p.Item.ResourcesBoostData.Resources.Money > 0);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        case EffectTypeId.MoneyConsumptionReduce: {
          var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketConsumptionBoostItemContext>();
          itemState.Header = Localizer.Instance.Localize("popup-prolongPopup-moneyConsumptionReduce-title");
          itemState.Description = Localizer.Instance.Localize("popup-prolongPopup-moneyConsumptionReduce-description");
          itemState.Items = BlackMarketItemsProvider.GetConsumptionBoostItems(userProxy, BlackMarketItemsProvider.State.AllItems)
                                                    .Where(p => p.Item.HasPrice || p.Count > 0);
          itemState.Deadline = deadline;
          var valid = Validate(itemState);
          state = valid ? itemState : null;
          break;
        }
        // Any other effect type yields null without querying the provider.
        default:
          state = null;
          break;
        }
        return state;
      }
    }

    /// <summary>
    /// Items are gathered while the proxy is open, but the Where stays deferred and is enumerated
    /// by Validate after the proxy is disposed. The key is the item's DailyQuestKind cast to its
    /// integer value.
    /// </summary>
    public static BuyAndUseItemContext.State Build(
      DailyQuestKind questKind,
      DateTime? deadline = null)
    {
      IEnumerable<BlackMarketItemBaseContext.Parameters> items;
      using (var userProxy = Model.AppModel.ReadUserOrUseCurrent()) {
        items = BlackMarketItemsProvider.GetResetDailyItems(
          userProxy,
          BlackMarketItemsProvider.State.AllItems,
          null,
          questKind)
                                        .Where(i => i.Item.HasPrice || i.Count > 0);
      }
      var itemState = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketResetDailyItemContext> {
        Header = Localizer.Instance.Localize("popups-dailyQuest-unlocDailyQuestPopup-title"),
        Description = Localizer.Instance.Localize("popups-dailyQuest-unlocDailyQuestPopup-itemsExist"),
        Items = items,
        KeySelector = p => (int)p.Item.ResetDaily.DailyQuestKind,
        Deadline = deadline
      };
      var valid = Validate(itemState);
      return valid ? itemState : null;
    }

    /// <summary>
    /// Unlike the other builders, the filtered VIP items are copied with ToList while the proxy is
    /// still open, and the state is a UseBlackMarketItemState with no KeySelector.
    /// </summary>
    public static BuyAndUseItemContext.State BuildForDiscardSkills(
      DateTime? deadline = null)
    {
      IEnumerable<BlackMarketItemBaseContext.Parameters> items;
      using (var userProxy = Model.AppModel.ReadUserOrUseCurrent()) {
        items = BlackMarketItemsProvider.GetVipItems(
          userProxy,
          BlackMarketItemsProvider.State.AllItems,
          true)
                                        .Where(i => i.Item.DiscardSkillsData != null
                                                    && (i.Item.HasPrice || i.Count > 0))
                                        .ToList();
      }
      var itemState = new BuyAndUseItemContext.UseBlackMarketItemState<Forms.BlackMarket.VIPItems.BlackMarketVipItemContext> {
        Header = Localizer.Instance.Localize("popups-buyAndUseItem-discardSkills-title"),
        Description = Localizer.Instance.Localize("popups-buyAndUseItem-discardSkills-description"),
        Items = items,
        Deadline = deadline
      };
      var valid = Validate(itemState);
      return valid ? itemState : null;
    }

    /// <summary>
    /// Returns null if either argument is null; otherwise the same items in a new list, bucketed by
    /// key. Items keep their input order inside a bucket, and buckets follow the dictionary's
    /// enumeration order: keys 5, 3, 5 for items a, b, c form buckets 5:[a, c] and 3:[b].
    /// </summary>
    public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGroupedByEffect(
      IEnumerable<BlackMarketItemBaseContext.Parameters> items,
      Func<BlackMarketItemBaseContext.Parameters, int> keySelector)
    {
      if (items == null || keySelector == null) {
        return null;
      }
      var query = new Dictionary<int, List<BlackMarketItemBaseContext.Parameters>>();
      foreach (var i in items) {
        int key = keySelector(i);
        List<BlackMarketItemBaseContext.Parameters> list;
        // An existing key appends to its bucket; a new key starts a one-item bucket.
        if (query.TryGetValue(key, out list)) {
          list.Add(i);
        } else {
          query[key] = new List<BlackMarketItemBaseContext.Parameters> { i };
        }
      }
      // Flattening returns every input item exactly once, so the result has the same count as the
      // input.
      return query.Values.SelectMany(l => l).ToList();
    }

    /// <summary>
    /// Fails only when items are null or empty; empty header or description just logs a warning and
    /// still passes.
    /// </summary>
    private static bool Validate(BuyAndUseItemContext.State state) {
      var items = state.GetItems();
      if (items == null || !items.Any()) {
        return false;
      }
      if ((string.IsNullOrEmpty(state.Header) || string.IsNullOrEmpty(state.Description))) {
        Log.Warn("Header or/and Description is empty. Maybe you should check your localization strings");
      }
      return true;
    }
  }
}
