/*
 * Binds a clickable NGUI widget to a context and, when it is clicked, shows one of three kinds of
 * popup next to that widget. Bind resolves the context, then, according to the Popup type chosen
 * in the inspector, either builds a localized description string once or looks up an index
 * property. OnClick reads only the state Bind left behind (_description, _canClick,
 * _indexProperty). Until Bind has run, _canClick is false, so clicks are ignored. The description
 * text comes from a localization key chosen by trophy type or by rank id.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	public class DescriptionPopupHelper : NguiBaseBinding
	{
		//публічні поля показуються редактором інспектора
		public UIWidget Widget;
		/// <summary>
		/// Selects both the description source used by Bind and the popup opened by OnClick.
		/// </summary>
		public DescriptionPopupType Popup;
		/// <summary>
		/// Read only for ChestReward, to get the index passed to the chest popup.
		/// </summary>
		public BindingPath IndexProperty;
		public Alignes Aligne;
		/// <summary>
		/// Passed unchanged to whichever popup is opened.
		/// </summary>
		public float PopupLifeTime = 5f;

		//приватні поля майже не показуються редактором інспектора
		private BindingPath _path = new BindingPath("#0");
		/// <summary>
		/// Computed once in Bind, so a later change in the context is not reflected until the next
		/// Bind.
		/// </summary>
		private string _description;
		/// <summary>
		/// Gate for OnClick; it stays false when the description came out empty.
		/// </summary>
		private bool _canClick;
		/// <summary>
		/// Stays null unless Popup is ChestReward.
		/// </summary>
		private Property<int> _indexProperty;

		/// <summary>
		/// Maps rating type ids to localization keys. A rating type not listed here makes
		/// TryGetValue set key to null, which the final check turns into an empty description.
		/// </summary>
		private readonly Dictionary<int, string> _raitingKeys = new Dictionary<int, string>
			                                                        {
				                                                        {(int) RatingTypes.Attacker, "trophyItems-description-ratingPointsAttacker"},
				                                                        {(int) RatingTypes.Defender, "trophyItems-description-ratingPointsDefender"},
				                                                        {(int) RatingTypes.Rob, "trophyItems-description-ratingPointsRobber"},
				                                                        {(int) RatingTypes.Battle, "trophyItems-description-ratingPointsRaids"}
			                                                        };

		/// <summary>
		/// Maps resource type ids to localization keys. Unlisted resource types give an empty
		/// description, the same way as unlisted rating types.
		/// </summary>
		private readonly Dictionary<int, string> _resourceKeys = new Dictionary<int, string>
			                                                         {
				                                                         {(int) ResourceTypeId.Money, "trophyItems-description-resources-money"},
				                                                         {(int) ResourceTypeId.Uranium, "trophyItems-description-resources-uranium"},
				                                                         {(int) ResourceTypeId.Titanite, "trophyItems-description-resources-titanite"},
				                                                         {(int) ResourceTypeId.Biochip, "trophyItems-description-resources-biochips"},
				                                                         {(int) ResourceTypeId.GoldenCrystal, "trophyItems-description-resources-goldMoney"},
				                                                         {(int) ResourceTypeId.BlackCrystal, "trophyItems-description-resources-blackCrystals"}
			                                                         };

		#region BASE
		protected override void RegisterPaths()
		{
			RegisterPath(ref _path);
			RegisterPath(ref IndexProperty);
		}

		/// <summary>
		/// Throws when the context or the Widget is missing, rather than leaving a half-configured
		/// control.
		/// </summary>
		protected override void Bind()
		{
			var context = GetContext(_path);
			// When the path has masters, the context from GetContext is only the starting point,
			// and the real context is looked up inside it.
			if (_path.HasMasters)
				context = context.FindInnerContext(_path, this);

			if (context == null)
				throw new Exception("Cant find Context");

			if (Widget == null)
				throw new Exception("Cant find UIWidget");

			switch (Popup)
			{
				case DescriptionPopupType.TrophyItemDescription:
					// The as cast yields null for a context of another type, and
					// GetTrophyItemDescription then throws.
					_description = GetTrophyItemDescription(context as TrophyItemRegularContext);
					// A trophy with no mapped key gives an empty string here, so clicking it opens
					// nothing instead of an empty popup.
					_canClick = _description != string.Empty;
					break;
				case DescriptionPopupType.ChestReward:
					// Chest rewards are always clickable; the index itself is read at click time,
					// not here.
					_canClick = true;
					_indexProperty = FindProperty<int>(IndexProperty);
					break;
				case DescriptionPopupType.RankPermissionsItem:
					_description = GetRankPermissionsItemtDescription(context as RankPermissionsItemContext);
					_canClick = !string.IsNullOrEmpty(_description);
					break;
			}
		}
		#endregion
		#region Interaction
		protected void OnClick()
		{
			if (!_canClick) return;

			switch (Popup)
			{
				case DescriptionPopupType.ChestReward:
					// Falls back to index 0 when IndexProperty did not resolve.
					var index = _indexProperty == null ? 0 : _indexProperty.Value;
					ChestRewardPopup.TryOpen(PopupLifeTime, Widget, (int) Widget.transform.localPosition.x, index);
					break;
				case DescriptionPopupType.TrophyItemDescription:
				case DescriptionPopupType.RankPermissionsItem:
					// Both of these types show the text precomputed in Bind; only these use
					// Aligne.
					ItemDescriptionPopup.OpenItemDescriptionPopup(Widget, _description, Aligne, PopupLifeTime);
					break;
			}
		}
		#endregion
		#region Description's getter
		private string GetRankPermissionsItemtDescription(RankPermissionsItemContext context)
		{
			// The key is built from the lower-cased rank id; a RankId whose string form is
			// "Officer" gives "ranks-officer".
			if (context == null) throw new Exception("Cant find RankPermissionsItemContext");
			return Localizer.Instance.Localize(string.Format("ranks-{0}", context.RankId.ToString().ToLower()));
		}

		private string GetTrophyItemDescription(TrophyItemRegularContext context)
		{
			if (context == null) 
				throw new Exception("Cant find TrophyItemContext");

			// Cases that match nothing, or that match but find no key, leave this empty or null;
			// both end as string.Empty.
			string key = string.Empty;

			switch ((Types) context.TrophyType.Value)
			{
				case Types.Rating:
					var raitingType = (RatingTypes) context.RatingType.Value;
					_raitingKeys.TryGetValue((int) raitingType, out key);
					break;
				case Types.Resources:
					var resourceType = (ResourceTypeId) context.ResourceType.Value;
					_resourceKeys.TryGetValue((int) resourceType, out key);
					break;
				case Types.GemChest:
					key = "trophyItems-description-gemChest";
					break;
				case Types.GemSlotKey:
					key = "trophyItems-description-slotKey";
					break;
				case Types.GemRemoval:
					key = "trophyItems-description-gemRemoval";
					break;
				case Types.TimeBoost:
					key = "trophyItems-description-timeBoost";
					break;
				case Types.SkillPoints:
					key = "trophyItems-description-skillPoints";
					break;
				case Types.Worker:
					key = "trophyItems-description-worker";
					break;
				case Types.Experience:
					key = "trophyItems-description-experience";
					break;
				case Types.ResourceBoost:
					key = "trophyItems-description-resourceBoost";
					break;
				case Types.GlobalQuestBonus:
					key = "trophyItems-description-globalQuestBonus";
					break;
				case Types.PvpPoints:
					key = "trophyItems-description-pvpPoints";
					break;
				case Types.VipActivator:
					key = "trophyItems-description-vipActivator";
					break;
				case Types.VipPoints:
				case Types.VipPointsItem:
					key = "trophyItems-description-vipPoints";
					break;
				case Types.ConstructionBlocks:
					key = "trophyItems-description-constructionBlocks";
					break;
				case Types.Robberies:
					key = "trophyItems-description-robberies";
					break;
				case Types.TroopsBoost:
					key = "trophyItems-description-troopsBoost";
					break;
				case Types.Antigen:
					key = "trophyItems-description-antigen";
					break;
				case Types.SectorTeleport:
					// A null teleport type id, or an id other than 0 or 1, leaves key empty, so no
					// description is shown.
					if (context.SectorTeleportTypeId != null)
						switch (context.SectorTeleportTypeId.Value)
						{
							case 0:
								key = "trophyItems-description-randomSectorTeleport";
								break;
							case 1:
								key = "trophyItems-description-directedSectorTeleport";
								break;
						}
					break;
				case Types.TournamentPoints:
					// This case skips the key lookup and returns the bonus description directly.
					// The using block disposes the user context even on that early return. When no
					// tournament is found, control falls through to the empty result.
					using (var userContext = AppModel.ReadUserOrUseCurrent())
					{
						var quest = TournamentHelper.GetTournament(userContext, (TournamentStatsType) context.TournamentTypeId.Value);
						if (quest != null)
							return GlobalEventsHelper.GetBonusDescription(userContext, quest);
					}
					break;
				case Types.InventoryItem:
					key = "trophyItems-description-inventoryItem";
					break;
				case Types.InventoryChest:
					key = "trophyItems-description-inventoryChest";
					break;
				case Types.InventoryKey:
					key = "trophyItems-description-inventoryKey";
					break;
				case Types.UpgradePack:
					GetUpgradePackKey((int) context.UpgradePackTypeId, out key);
					break;
				case Types.DiscardSkill:
					key = "trophyItems-description-discardSkill";
					break;
				case Types.SectorUpgradeItem:
					var trophyParams = context.GetCurrentParams();
					switch (trophyParams.UpdateSectorType)
					{
						case UpdateSectorTypes.Name:
							key = "trophyItems-description-renameSectorItem";
							break;
						case UpdateSectorTypes.Avatar:
							key = "trophyItems-description-changeAvatarItem";
							break;
					}
					break;
			}

			// Only non-empty keys are localized. For example, Types.Worker gives
			// "trophyItems-description-worker" and then its localized text, while an unlisted
			// resource type gives a null key and so string.Empty.
			return string.IsNullOrEmpty(key)
				   ? string.Empty
				   : Localizer.Instance.Localize(key);
		}

		/// <summary>
		/// Maps upgrade pack ids 0, 1 and 2 to keys; any other id gives an empty key. The out
		/// parameter is assigned on every path.
		/// </summary>
		private static void GetUpgradePackKey(int typeId, out string key)
		{
			switch (typeId)
			{
				case 0:
					key = "trophyItems-upgradePack-buildings";
					break;
				case 1:
					key = "trophyItems-upgradePack-negotiation1";
					break;
				case 2:
					key = "trophyItems-upgradePack-negotiation2";
					break;
				default:
					key = string.Empty;
					break;
			}
		}
		#endregion
		#region enums
		/// <summary>
		/// Unity stores inspector enum fields by their numeric value, so inserting or reordering
		/// members changes what existing scenes select.
		/// </summary>
		public enum DescriptionPopupType
		{
			TrophyItemDescription,
			ChestReward,
			RankPermissionsItem
		}
		
		public enum Alignes
		{
			Top,
			Bottom,
			Left, 
			Right
		}
		#endregion
	}
}
