/*
 * Supplies the data behind the gem-extraction popup. This covers the popup mode for a gem, the
 * list of entries the user can pick, and each entry's icon, name, caption and action type. The
 * mode comes from the gem level and from owned black-market items under type id 7. The list holds
 * the matching items from that group, followed by one final entry that is either a free extractor
 * or a destroyer. Each entry receives the same click handler, which is called with an action type
 * and an optional id. All text is localized at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups.RemoveGemsPopup;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class ExtractGemHelper
	{
		public static ExtractGemPopupType GetExtractGemPopupType(UserReadContext user, SceneObject gem)
		{
			var gemLevel = gem.Level;
			// Gems of level 4 or lower are always free to extract. Above that, for example at
			// level 6, the mode depends on whether the user owns a suitable extractor.
			return gemLevel <= 4
				? ExtractGemPopupType.FreeExtract
				: CheckExtractorExistance(user, gemLevel)
					? ExtractGemPopupType.ExtractorsExist
					: ExtractGemPopupType.NoExtractors;
		}

		private static ExtractorIconType GetBlackMarketExtractorIconType(BlackMarketItem item)
		{
			// Only the 1-to-8 item gets the Lvl1To8 icon. The 5-to-12 item and every other id get
			// Lvl1To12.
			var itemId = (BlackMarketItemId)item.Id;
			switch (itemId)
			{
				case BlackMarketItemId.GemExtractorLvl1To8:
					return ExtractorIconType.Lvl1To8;
				case BlackMarketItemId.GemExtractorLvl5To12:
					return ExtractorIconType.Lvl1To12;
			}
			return ExtractorIconType.Lvl1To12;
		}

		public static ExtractorIconType GetExtractItemType(BlackMarketItem item, ExtractorType extractorType)
		{
			switch (extractorType)
			{
				case ExtractorType.Destroyer:
					return ExtractorIconType.Destroyer;
				case ExtractorType.FreeExtractor:
					return ExtractorIconType.FreeExtractor;
				case ExtractorType.Extractor:
					// An Extractor entry without an item shows the free-extractor icon, and so
					// does any unlisted extractor type.
					return item != null ? GetBlackMarketExtractorIconType(item) : ExtractorIconType.FreeExtractor;
			}
			return ExtractorIconType.FreeExtractor;
		}

		public static string GetExtractorName(ExtractorType extractorType, BlackMarketItem item)
		{
			switch (extractorType)
			{
				case ExtractorType.Extractor:
					return item != null ? item.Name : string.Empty;
				case ExtractorType.FreeExtractor:
					// Inserts the range 1-4 into the localized name, matching the level-4 cut-off
					// used for the FreeExtract mode.
					return string.Format(Localizer.Instance.Localize("forms-gems-extractingItem-name"), "1-4");
			}

			return string.Empty;
		}

		public static string GetExtractGemDescriptionText(BlackMarketItem item, ExtractorType actionType)
		{
			switch (actionType)
			{
				case ExtractorType.Destroyer:
					return Localizer.Instance.Localize("popups-removeGem-irretrievableDeletion");
				default:
					return string.Empty;
			}
		}

		public static string GetExtractGemPopupDesctiption(SceneObject gem)
		{
			if (gem == null || gem.Type == null || gem.Type.GemInfo == null)
				return string.Empty;

			// Level counts from 1, so level 3 reads LevelInfos[2]. A positive attack bonus picks
			// the attack colour text, and anything else picks the defence one.
			var gemInfo = gem.Type.GemInfo.LevelInfos[gem.Level - 1];
			var gemBonus = gemInfo.Bonus;
			var colorText = Localizer.Instance.Localize(gemBonus.AttackBonus > 0
				? "popups-extractGemPopup-gemTypeColor-attack"
				: "popups-extractGemPopup-gemTypeColor-defence", gem.Type.Name, gem.Level);
			var text = Localizer.Instance.Localize("popups-gems-extractingGemPopup-articleExplanation");
			return string.Format(text, colorText);
		}

		/// <summary>
		/// Returns null when the gem or its gem info is missing. In FreeExtract mode the list holds
		/// only the free-extractor entry. Other modes list the matching extractors first and the
		/// destroyer last.
		/// </summary>
		public static IEnumerable<ExtractGemListItemContext> GetExtractorsList(UserReadContext user, SceneObject gem, ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
		{
			if (gem == null || gem.GemInfo == null)
				return null;

			var items = new List<ExtractGemListItemContext>();
			if (type != ExtractGemPopupType.FreeExtract)
				items.AddRange(GetGemExtractorsList(user, gem, action));

			var gemDestroyerContext = GetGemDestroyerContext(user, gem, type, action);
			items.Add(gemDestroyerContext);

			return items;
		}

		private static IEnumerable<ExtractGemListItemContext> GetGemExtractorsList(UserReadContext user, SceneObject gem, Action<ExtractorActionType, int?> action)
		{
			if (gem == null)
				return null;

			// Lists every item in the group whose level range contains the gem level, whether
			// owned or not, sorted by id. Ownership only affects the popup mode.
			return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[7]
				.Where(item => gem.Level >= item.GemRemovalData.GemLevelFrom && gem.Level <= item.GemRemovalData.GemLevelTo).OrderBy(item => item.Id)
				.Select(item => ContextUtils.Make<ExtractGemListItemContext, ExtractGemListItemContext.Params>(user, new ExtractGemListItemContext.Params { Item = item, GemId = gem.Id, ExtractorType = ExtractorType.Extractor }).AddOnClickHandler(action));
		}

		private static ExtractGemListItemContext GetGemDestroyerContext(UserReadContext user, SceneObject gem, ExtractGemPopupType type, Action<ExtractorActionType, int?> action)
		{
			if (gem == null)
				return null;

			// The closing entry carries no item. It is a free extractor in FreeExtract mode and a
			// destroyer in every other mode.
			var extractorType = type == ExtractGemPopupType.FreeExtract ? ExtractorType.FreeExtractor : ExtractorType.Destroyer;
			var context = new ExtractGemListItemContext();
			context.Set(user, new ExtractGemListItemContext.Params { Item = null, GemId = gem.Id, ExtractorType = extractorType });
			context.AddOnClickHandler(action);
			return context;
		}

		public static string GetExtractGemItemsExistanceInfoText(ExtractGemPopupType extractGemPopupType)
		{
			switch (extractGemPopupType)
			{
				case ExtractGemPopupType.ExtractorsExist:
					return Localizer.Instance.Localize("popups-gems-extractingGemPopup-presentExtractorItemsLabel");
				case ExtractGemPopupType.NoExtractors:
					return Localizer.Instance.Localize("popups-gems-activationGemPopup-noSuitableExtactor-info1");
				case ExtractGemPopupType.FreeExtract:
					// The lowest free level shown here comes from the feature settings rather than
					// from the constant used in GetExtractGemPopupType.
					return string.Format(Localizer.Instance.Localize("popups-gems-extractingGemPopup-lowLevelGemInfo"), AppModel.Settings.Features.Unit.LowGemsExtractLevel);
			}

			return string.Empty;
		}

		private static bool CheckExtractorExistance(UserReadContext user, int gemLevel)
		{
			// Only the item's upper level bound is compared with the gem level. For example, a
			// level-6 gem and an owned 5-to-12 item give true. Returns false when black-market
			// data is absent.
			return StaticData.Current.BlackMarketData != null &&
			       StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[7].Any(item => gemLevel <= item.GemRemovalData.GemLevelTo && user.BlackMarket.HasItems(item.Id));
		}

		public static int GetExtractGemItemsCount(UserReadContext user, BlackMarketItem item)
		{
			// Entries without an item, such as the destroyer or free extractor, count as zero.
			return item != null ? user.BlackMarket.GetItemsCount(item) : 0;
		}

		public static string GetExtractGemButtonText(ExtractorActionType actionType)
		{
			switch (actionType)
			{
				case ExtractorActionType.Destroy:
					return Localizer.Instance.Localize("forms-gems-extractingItem-buttonRemoveLabel");
				case ExtractorActionType.Extract:
				case ExtractorActionType.FreeExtract:
					return Localizer.Instance.Localize("forms-gems-extractingItem-buttonExtractLabel");
				default:
					return Localizer.Instance.Localize("forms-blackMarket-items-hireAndUse");
			}
		}

		public static ExtractorActionType GetExtractGemActionType(ExtractorType removeGemType, int count)
		{
			switch (removeGemType)
			{
				case ExtractorType.FreeExtractor:
					return ExtractorActionType.FreeExtract;
				case ExtractorType.Destroyer:
					return ExtractorActionType.Destroy;
			}
			// An extractor is used directly when the user holds at least one. With a count of zero
			// it has to be bought first.
			return count > 0 ? ExtractorActionType.Extract : ExtractorActionType.BuyAndExtract;
		}
	}
}
