/*
 * Picks which gem-removal popup to show for a gem and builds its content: the list of item
 * contexts, texts, button labels and action types. GetExtractGemPopupType returns FreeExtract for
 * gems up to level 4. Above that, it asks CheckExtractorExistance whether the user owns any black
 * market item with gem removal data. GetExtractorsList then uses that popup type. For non-free
 * popups it adds one context per black market item whose level range covers the gem. It always
 * ends with one destroyer or free-extractor context. Every context gets the same click callback,
 * which receives an action type and an optional number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;

namespace Assets.Model.Base.Common.Misc
{
  public static class ExtractGemHelper
  {
    public static ExtractGemPopupType GetExtractGemPopupType(UserReadContext user, SceneObject gem)
    {
      // Level 4 is the inclusive top of the free range, so a level 5 gem goes on to the ownership
      // check; the "1-4" text in GetExtractorName shows the same range.
      if (gem.Level <= 4)
      {
        return ExtractGemPopupType.FreeExtract;
      }

      return CheckExtractorExistance(user) ? ExtractGemPopupType.ExtractorsExist : ExtractGemPopupType.NoExtractors;
    }

    /// <summary>
    /// Ids other than the two listed fall back to the Lvl1To12 icon.
    /// </summary>
    private static ExtractorIconType GetBlackMarketExtractorIconType(BlackMarketItem item)
    {
      switch ((BlackMarketItemId)item.Id)
      {
        case BlackMarketItemId.GemExtractorLvl1To12:
          return ExtractorIconType.Lvl1To12;
        case BlackMarketItemId.GemExtractorLvl1To8:
          return ExtractorIconType.Lvl1To8;
      }

      return ExtractorIconType.Lvl1To12;
    }

    /// <summary>
    /// Destroyer and FreeExtractor map directly and ignore the item; Extractor uses the item's icon
    /// only when an item is given, and a null item or any other type falls through to the
    /// FreeExtractor icon.
    /// </summary>
    public static ExtractorIconType GetExtractItemType(
      BlackMarketItem item, ExtractorType extractorType)
    {
      switch (extractorType)
      {
        case ExtractorType.Destroyer:
          return ExtractorIconType.Destroyer;
        case ExtractorType.FreeExtractor:
          return ExtractorIconType.FreeExtractor;
        case ExtractorType.Extractor:
          if (item != null)
          {
            return GetBlackMarketExtractorIconType(item);
          }
          break;
      }

      return ExtractorIconType.FreeExtractor;
    }

    /// <summary>
    /// An Extractor with an item shows the item's own name; a Destroyer, or an Extractor without an
    /// item, yields an empty string.
    /// </summary>
    public static string GetExtractorName(ExtractorType extractorType, BlackMarketItem item)
    {
      switch (extractorType)
      {
        case ExtractorType.Extractor:
          if (item != null)
          {
            return item.Name;
          }
          break;
        case ExtractorType.FreeExtractor:
          return string.Format(Localizer.Instance.Localize("forms-gems-extractingItem-name"), "1-4");
      }

      return string.Empty;
    }

    /// <summary>
    /// Only Destroyer gets a text; the item argument is not read.
    /// </summary>
    public static string GetExtractGemDescriptionText(BlackMarketItem item, ExtractorType actionType)
    {
      switch (actionType)
      {
        case ExtractorType.Destroyer:
          return Localizer.Instance.Localize("popups-removeGem-irretrievableDeletion");
      }

      return string.Empty;
    }

    /// <summary>
    /// The gem type name is wrapped in the bracketed markup tags before it is put into the
    /// localized template as {0}.
    /// </summary>
    public static string GetExtractGemPopupDesctiption(SceneObject gem)
    {
      if (gem == null)
        return string.Empty;

      var textTemplate = Localizer.Instance.Localize("popups-gems-extractingGemPopup-articleExplanation");
      var gemTypeName = string.Format("[009900]{0}[-]", gem.Type.Name);
      return string.Format(textTemplate, gemTypeName);
    }

    public static IEnumerable<ExtractGemListItemContext> GetExtractorsList(
      UserReadContext user,
      SceneObject gem,
      ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
    {
      // Returns null rather than an empty list when the gem or its GemInfo is missing, so callers
      // must handle null.
      if (gem == null || gem.GemInfo == null)
      {
        return null;
      }

      var contexts = new List<ExtractGemListItemContext>();
      // A FreeExtract popup lists no extractor items, only the final free-extractor entry.
      if (type != ExtractGemPopupType.FreeExtract)
      {
        contexts.AddRange(GetGemExtractorsList(user, gem, action));
      }

      // Appended after the extractors, so whenever the result is not null it has at least this one
      // entry and it comes last.
      var destroyerContext = GetGemDestroyerContext(user, gem, type, action);
      contexts.Add(destroyerContext);
      return contexts;
    }

    private static IEnumerable<ExtractGemListItemContext> GetGemExtractorsList(
      UserReadContext user, SceneObject gem, Action<ExtractorActionType, int?> action)
    {
      if (gem == null)
      {
        return null;
      }

      // Keeps items whose inclusive level range holds the gem: a level 10 gem matches a 1–12 item
      // but not a 1–8 one. The query is lazy and runs when AddRange enumerates it.
      return StaticData.Current.BlackMarketData.Items
        .Where(
          item =>
            item.GemRemovalData != null && gem.Level >= item.GemRemovalData.GemLevelFrom &&
            gem.Level <= item.GemRemovalData.GemLevelTo)
        .OrderBy(item => item.Id)
        .Select((item, index) => ContextUtils.Make<ExtractGemListItemContext, ExtractGemListItemContext.Params>(user,
          new ExtractGemListItemContext.Params {Item = item, GemId = gem.Id}).AddOnClickHandler(action));
    }

    private static ExtractGemListItemContext GetGemDestroyerContext(
      UserReadContext user, SceneObject gem, ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
    {
      if (gem == null)
      {
        return null;
      }

      // The last entry is a free extractor for low-level gems and a destroyer otherwise.
      var extractorType = type == ExtractGemPopupType.FreeExtract
        ? ExtractorType.FreeExtractor
        : ExtractorType.Destroyer;
      var context = new ExtractGemListItemContext();
      // Params carry only the gem id and extractor type, with no Item, unlike the extractor
      // entries.
      context.Set(user, new ExtractGemListItemContext.Params {GemId = gem.Id, ExtractorType = extractorType});
      context.AddOnClickHandler(action);
      return context;
    }

    public static string GetExtractGemItemsExistanceInfoText(ExtractGemPopupType extractGemPopupType)
    {
      switch (extractGemPopupType)
      {
        case ExtractGemPopupType.ExtractorsExist:
          return
            Localizer.Instance.Localize("popups-gems-extractingGemPopup-presentExtractorItemsLabel");
        case ExtractGemPopupType.NoExtractors:
          return
            Localizer.Instance.Localize("popups-gems-activationGemPopup-noSuitableExtactor-info1");
        case ExtractGemPopupType.FreeExtract:
          // The free-extract text fills the template with the LowGemsExtractLevel setting, not
          // with the literal level used in GetExtractGemPopupType.
          return
            string.Format(
              Localizer.Instance.Localize("popups-gems-extractingGemPopup-lowLevelGemInfo"),
              AppModel.Settings.Features.Unit.LowGemsExtractLevel);
      }

      return string.Empty;
    }

    /// <summary>
    /// Counts ownership only and does not check each item's level range. So a user holding
    /// extractors for other levels still gets ExtractorsExist.
    /// </summary>
    private static bool CheckExtractorExistance(UserReadContext user)
    {
      return StaticData.Current.BlackMarketData != null && StaticData.Current.BlackMarketData.Items != null &&
             StaticData.Current.BlackMarketData.Items.Count(
               item => item.GemRemovalData != null && user.BlackMarket.GetItemsCount(item.Id) > 0) > 0;
    }

    public static int GetExtractGemItemsCount(UserReadContext user, BlackMarketItem item)
    {
      // A null item counts as zero owned.
      return item == null ? 0 : user.BlackMarket.GetItemsCount(item);
    }

    /// <summary>
    /// Destroy gets the remove label, Extract and FreeExtract get the extract label, and any other
    /// action, such as Buy, gets the hire-and-use label.
    /// </summary>
    public static string GetExtractGemButtonText(
      ExtractorActionType actionType,
      ExtractorType extractorType)
    {
      switch (actionType)
      {
        case ExtractorActionType.Destroy:
          return Localizer.Instance.Localize("forms-gems-extractingItem-buttonRemoveLabel");
        case ExtractorActionType.FreeExtract:
        case ExtractorActionType.Extract:
          return Localizer.Instance.Localize("forms-gems-extractingItem-buttonExtractLabel");
      }
      return Localizer.Instance.Localize("forms-blackMarket-items-hireAndUse");
    }

    /// <summary>
    /// The count matters only in the default branch. An Extractor with count 3 gives Extract; with
    /// count 0 it gives Buy, which GetExtractGemButtonText turns into the hire-and-use label.
    /// </summary>
    public static ExtractorActionType GetExtractGemActionType(
      ExtractorType removeGemType, int count)
    {
      switch (removeGemType)
      {
        case ExtractorType.FreeExtractor:
          return ExtractorActionType.FreeExtract;
        case ExtractorType.Destroyer:
          return ExtractorActionType.Destroy;
        default:
        {
          return count > 0 ? ExtractorActionType.Extract : ExtractorActionType.Buy;
        }
      }
    }
  }
}
