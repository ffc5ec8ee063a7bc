/*
 * Shows a description popup for an NGUI widget when it is clicked. The serialized Popup setting
 * and the bound view-model context decide which popup opens and what text it shows. Bind resolves
 * and stores the context. Each click first runs ConfigureParameters, which builds the description
 * (mostly from localization keys in the static tables) and decides whether the click is allowed.
 * OpenPopup then shows the matching popup anchored to Widget, shifted by the scrolling camera's
 * offset, and destroying the component closes the popup of the configured kind.
 */
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using Assets.Dependencies.Logging;
	using Assets.Model.Base;
	using Assets.Model.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Base.Controls;
	using Assets.ViewModel.Base.Controls.TrophyItems;
	using Assets.ViewModel.Base.Forms.RanksPermissions;
	using Assets.ViewModel.Base.Forms.Settings;
	using BaseBinding = Assets.Views.Common.Binding.Core.NguiBaseBinding;
	using Assets.Views.Base.Popups;
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	using UnityEngine;
	using Assets.Views.Common.Binding.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.Model.Gameplay.Quests.Data;
	using Assets.Model.Base.Gameplay.Quests.Completions;
	using Assets.Model.Common.Logging;
	using Assets.Model;
	using Assets.Model.Common.Misc;
	using Types = Assets.ViewModel.Base.Forms.Questinfo.Trophies.Types;

	#endregion

	public class DescriptionPopupHelper : BaseBinding
	{
		#region Constants and Fields

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Maps a rating type to its localization key; read for Rating trophies, keyed by the
		/// context's RatingType.
		/// </summary>
		private static readonly Dictionary<int, string> RaitingLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-ratingPointsAttacker" },  // Attacker
				{ 1, "trophyItems-description-ratingPointsDefender" },  // Defender
				{ 3, "trophyItems-description-ratingPointsRaids" },  // RaidWins
				{ 2, "trophyItems-description-ratingPointsRobber" }  // Robber
			};

		/// <summary>
		/// Keyed by the context's ResourceType for Resources trophies; values with no entry, such
		/// as 5, give an empty description.
		/// </summary>
		private static readonly Dictionary<int, string> ResourceLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-resources-money" },  // Money
				{ 1, "trophyItems-description-resources-uranium" },  // Uranium
				{ 2, "trophyItems-description-resources-titanite" },  // Titanite
				{ 4, "trophyItems-description-resources-biochips" },  // BioChips
				{ 3, "trophyItems-description-resources-goldMoney" },  // GoldMoney
				{ 6, "trophyItems-description-resources-blackCrystals" },  // BlackCrystals
				{ 11, "trophyItems-description-resources-constructionItems" }  // ConstructionItems
			};

		/// <summary>
		/// Keyed by the same ResourceType value, but read only for DragonResources trophies.
		/// </summary>
		private static readonly Dictionary<int, string> DragonResourceLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "forms-dragonInfo-resourcesTooltips-jade" },  // Jade
				{ 2, "forms-dragonInfo-resourcesTooltips-opal" },  // Opal
				{ 1, "forms-dragonInfo-resourcesTooltips-ruby" }  // Ruby
			};

		/// <summary>
		/// Indexed by the raw numeric trophy type, so each key must equal the Types value of the
		/// trophy it describes; VipPointsItem and VipPoints share one localization key.
		/// </summary>
		private static readonly Dictionary<int, string> RegularLocalizationKeys = new Dictionary<int, string>
			{
				{ 18, "trophyItems-description-gemChest" }, // GemChest
				{ 20, "trophyItems-description-slotKey" }, // GemSlotKey
				{ 19, "trophyItems-description-gemRemoval" }, // GemRemoval
				{ 4, "trophyItems-description-timeBoost" }, // TimeBoost
				{ 5, "trophyItems-description-skillPoints" }, // SkillPoints
				{ 7, "trophyItems-description-worker" }, // Worker
				{ 1, "trophyItems-description-experience" }, // Experience
				{ 8, "trophyItems-description-globalQuestBonus" }, // GlobalQuestBonus
				{ 9, "trophyItems-description-pvpPoints" }, // PvpPoints
				{ 11, "trophyItems-description-vipActivator" }, // VipActivator
				{ 13, "trophyItems-description-vipPoints" }, // VipPointsItem
				{ 12, "trophyItems-description-vipPoints" }, // VipPoints
				{ 14, "trophyItems-description-constructionBlocks" }, // ConstructionBlocks
				{ 15, "trophyItems-description-robberies" }, // Robberies
				{ 16, "trophyItems-description-troopsBoost" }, // TroopsBoost
				{ 6, "trophyItems-description-antigen" }, // Antigen
				{ 24, "trophyItems-description-inventoryItem" }, // InventoryItem
				{ 25, "trophyItems-description-inventoryChest" }, // InventoryChest
				{ 26, "trophyItems-description-inventoryKey" }, // InventoryKey
				{ 27, "trophyItems-description-discardSkill" }, // DiscardSkill
				{ 29, "trophyItems-description-temporalWorker" }, // TemporalWorker
				{ 32, "trophyItems-description-cancelUnit" }, // CancelUnitItem
				{ 33, "trophyItems-description-autoMoveTroopsBunker" }, // AutoMoveTroopsBunkerItem
				{ 34, "trophyItems-description-extraRaidLocationItem" }, // AdditionalRaidLocationsItem
				{ 37, "forms-dragonInfo-resourcesTooltips-points" }, // DragonPoints
				{ 38, "trophyItems-description-allianceCityTeleportItem" }, // AllianceCityTeleportItem
			};

		/// <summary>
		/// Keyed by ResourceBoostType; values 3 and 4 resolve to the same key.
		/// </summary>
		private static readonly Dictionary<int, string> ResourcesBoostLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-resourceBoost-uranium" }, // Uranium
				{ 1, "trophyItems-description-resourceBoost-titanite" }, // Titanite
				{ 2, "trophyItems-description-resourceBoost-money" }, // Money
				{ 3, "trophyItems-description-resourceBoost-allRes" }, // Uranium and Titanite
				{ 4, "trophyItems-description-resourceBoost-allRes" }, // All resources
			};

		/// <summary>
		/// Keyed by the context's IconIndex for AllianceResources trophies.
		/// </summary>
		private static readonly Dictionary<int, string> AllianceResourcesLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-allianceResources-cash" }, // Money
				{ 1, "trophyItems-description-allianceResources-techPoint" } // Tech points
			};

		private static readonly Dictionary<int, string> UpgradePackLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-upgradePack-buildings" }, // #1 Buildings
				{ 1, "trophyItems-upgradePack-negotiation1" }, // #2 Negotiation 1
				{ 2, "trophyItems-upgradePack-negotiation2" }, // #3 Negotiation 2
			};

		/// <summary>
		/// Keyed by the UpdateSectorType of the context's current params; 0 has no entry and gives
		/// an empty description.
		/// </summary>
		private static readonly Dictionary<int, string> UpdateSectorLocalizationKeys = new Dictionary<int, string>
			{
				{ 1, "trophyItems-description-renameSectorItem" }, // Rename
				{ 2, "trophyItems-description-changeAvatarItem" }, // Emblem
				{ 3, "trophyItems-description-selectCharacterItem" }, // Character
			};

		/// <summary>
		/// Keyed by SectorTeleportTypeId, which is read only when that property is not null.
		/// </summary>
		private static readonly Dictionary<int, string> SectorTeleportLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-randomSectorTeleport" },
				{ 1, "trophyItems-description-directedSectorTeleport" },
			};

		/// <summary>
		/// Read on two paths: the ResetDaily trophy case keys it by IconIndex, and the UnlockDaily
		/// popup keys it by the bound index property; values outside 1–3 find nothing.
		/// </summary>
		private static readonly Dictionary<int, string> ResetDailyLocalizationKeys = new Dictionary<int, string>
			{
				{ 1, "trophyItems-description-resetDailyIndividual" }, // Individual
				{ 2, "trophyItems-description-resetDailyAlliance" }, // Alliance
				{ 3, "trophyItems-description-resetDailyVip" }, // Vip
			};

		/// <summary>
		/// Anchor for every popup; Bind throws if it is unassigned, and the ChestReward and
		/// GiftToolTip popups also receive its local x position.
		/// </summary>
		public UIWidget Widget;

		/// <summary>
		/// Path to an int property; it is registered in RegisterPaths and resolved on each click
		/// for ChestReward, Bluelight and UnlockDaily.
		/// </summary>
		public BindingPath IndexProperty;

		/// <summary>
		/// Resolved form of IndexProperty; when it is null, OnClick uses index 0.
		/// </summary>
		private Property<int> _indexProperty;

		/// <summary>
		/// Lifetime value passed to every popup open call.
		/// </summary>
		public float PopupLifeTime = 5f;

		public Alignes Aligne;

		/// <summary>
		/// Chooses both how ConfigureParameters builds the text and which popup class opens and
		/// closes.
		/// </summary>
		public DescriptionPopupType Popup;

		/// <summary>
		/// Key localized for SimpleTooltip; the UnlockDaily branch overwrites it with the looked-up
		/// key, or with null when the lookup fails.
		/// </summary>
		public string LocalizeKey;

		/// <summary>
		/// Context path, passed by ref to RegisterPath so the binding base may replace it; Bind
		/// resolves it with GetContext.
		/// </summary>
		private BindingPath _path = new BindingPath("#0");

		/// <summary>
		/// Text shown by ItemDescriptionPopup, rebuilt by ConfigureParameters on click.
		/// </summary>
		private string _description;

		/// <summary>
		/// Gate checked by OnClick; starts false and is changed only by ConfigureParameters.
		/// </summary>
		private bool _canClick;

		/// <summary>
		/// Set by a successful Bind and cleared by Unbind; ConfigureParameters does nothing while
		/// it is null.
		/// </summary>
		private IContext _context;

		private CameraScrollController _scrollController;

		#endregion

		#region Constructors and Destructors

		#endregion

		#region Properties

		/// <summary>
		/// Looked up on a parent on first read and cached; when no parent has one, the lookup
		/// repeats on each read.
		/// </summary>
		private CameraScrollController ScrollController
		{
			get
			{
				return this._scrollController ?? (this._scrollController = this.GetComponentInParent<CameraScrollController>());
			}
		}

		#endregion

		#region Methods

		protected override void RegisterPaths()
		{
			this.RegisterPath(ref this._path);
			this.RegisterPath(ref this.IndexProperty);
		}

		/// <summary>
		/// Resolves the context from _path, stepping into the inner context when the path has
		/// master segments; when either lookup yields null it returns without storing anything,
		/// logging only the inner miss.
		/// </summary>
		protected override void Bind()
		{
			var context = this.GetContext(this._path);
			if (context == null)
			{
				return;
			}

			if (this._path.HasMasters)
			{
				context = ContextHelper.FindInnerContext(context, this._path, this);
			}

			if (context == null)
			{
				Log.Error("Inner context is null", null, this);
				return;
			}

			// Checked only after a context is found, so an unresolved path returns quietly while a
			// missing Widget throws and the context stays unstored.
			if (this.Widget == null)
			{
				throw new Exception("Cant find UIWidget");
			}

			this._context = context;
		}

		/// <summary>
		/// After this, ConfigureParameters returns early, so a later click reuses the previous
		/// description and click permission.
		/// </summary>
		protected override void Unbind()
		{
			base.Unbind();
			this._context = null;
		}

		/// <summary>
		/// Closes whichever popup class matches Popup.
		/// </summary>
		protected override void OnDestroyed()
		{
			base.OnDestroyed();
			this.ClosePopup();
		}

		/// <summary>
		/// Configuration runs on every click rather than in Bind, so the text follows the context's
		/// current values; the click is ignored when configuration leaves _canClick false.
		/// </summary>
		protected void OnClick()
		{
			this.ConfigureParameters();

			if (!this._canClick)
			{
				return;
			}

			// Only the ChestReward and Bluelight popups use the index.
			var index = this._indexProperty != null ? this._indexProperty.Value : 0;
			this.OpenPopup(index);
		}

		/// <summary>
		/// Sets _description, _canClick and _indexProperty for the current Popup kind; UnlockDaily
		/// leaves both _description and _canClick as they were when the index is missing or has no
		/// table entry.
		/// </summary>
		private void ConfigureParameters()
		{
			if (this._context == null)
			{
				return;
			}

			switch (this.Popup)
			{
				case DescriptionPopupType.TrophyItemDescription:
					// Throws when the context is not a TrophyItemRegularContext; an empty
					// description disables the click.
					this._description = GetTrophyItemDescription(this._context as TrophyItemRegularContext);
					this._canClick = !string.IsNullOrEmpty(this._description);
					break;

				case DescriptionPopupType.ChestReward:
				case DescriptionPopupType.Bluelight:
					this._canClick = true;
					// No text is built for these kinds; the popup receives the index instead.
					this._indexProperty = this.FindProperty<int>(this.IndexProperty);
					break;

				case DescriptionPopupType.RankPermissionsItem:
					this._description = GetRankPermissionsItemtDescription(this._context as RankPermissionsItemContext);
					this._canClick = !string.IsNullOrEmpty(this._description);
					break;

				// Without a LocalizeKey the tooltip is disabled and the description cleared.
				case DescriptionPopupType.SimpleTooltip:
					this._canClick = !string.IsNullOrEmpty(this.LocalizeKey);
					this._description = this._canClick ? Localizer.Instance.Localize(this.LocalizeKey) : string.Empty;
					break;
				case DescriptionPopupType.UnlockDaily:
					this._indexProperty = this.FindProperty<int>(this.IndexProperty);

					// TryGetValue writes into the public LocalizeKey field; for example, index 2
					// selects the alliance reset key and enables the click.
					if (this._indexProperty != null && ResetDailyLocalizationKeys.TryGetValue(this._indexProperty.Value, out this.LocalizeKey))
					{
						this._description = Localizer.Instance.Localize(this.LocalizeKey);
						this._canClick = true;
					}
					break;
				// Gift kinds are always clickable; OpenPopup checks the context type instead.
				case DescriptionPopupType.GiftToolTip:
					this._canClick = true;
					break;
                
				case DescriptionPopupType.IncorrectUsageGiftKey:
                    this._canClick = true;
                    break;
			}
		}

		/// <summary>
		/// Dispatches on Popup to the matching popup class; the four text-based kinds share
		/// ItemDescriptionPopup with the prepared text and the configured alignment.
		/// </summary>
		private void OpenPopup(int index)
		{
			switch (this.Popup)
			{
				case DescriptionPopupType.ChestReward:
					// The widget's local x is cast to int, dropping any fraction.
					ChestRewardPopup.TryOpen(this.PopupLifeTime, this.Widget, (int)this.Widget.transform.localPosition.x, index, this.GetCameraOffset());
					break;

				case DescriptionPopupType.Bluelight:
					// The index is offset by a fixed 12000 before being passed, so index 3 becomes
					// 12003.
					BluelightChestRewardPopup.TryOpen(this.Widget, 12000 + index, this.PopupLifeTime);
					break;

				case DescriptionPopupType.TrophyItemDescription:
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					ItemDescriptionPopup.OpenItemDescriptionPopup(this.Widget, this._description, this.Aligne, this.PopupLifeTime, this.GetCameraOffset());
					break;

				case DescriptionPopupType.GiftToolTip:
					// A context of the wrong type is logged and no popup opens.
					var context = this._context as GiftItemContext;
					if (context == null)
					{
						Log.Error("Context must be derived from GiftItemContext.");
						return;
					}

					QuestState state = null;

					// The quest state is read only when the reference is set, inside a user read
					// scope disposed right after; otherwise the tooltip opens with a null state.
					var stateRef = context.StateRef;
					if (!stateRef.IsNull)
					{
						using (var userContext = AppModel.ReadUser())
						{
							state = context.StateRef.Get(userContext);
						}
					}

					GiftRewardToolTipPopup.TryOpen(this.PopupLifeTime, this.Widget, (int)this.Widget.transform.localPosition.x, state, this.GetCameraOffset());
					break;
                case DescriptionPopupType.IncorrectUsageGiftKey:
                    // The context is only type-checked; nothing from it is passed to the popup.
                    var giftCodeContext = this._context as GiftCodeContext;
                    if (giftCodeContext == null)
                    {
                        Log.Error("Context must be derived from GiftCodeContext.");
                        return;
                    }
                    
                    IncorrectUsageGiftCodePopup.TryOpen(this.PopupLifeTime, this.Widget, this.GetCameraOffset());
                    break;
			}
		}

		/// <summary>
		/// Follows the same Popup dispatch as OpenPopup; called from OnDestroyed.
		/// </summary>
		private void ClosePopup()
		{
			switch (this.Popup)
			{
				case DescriptionPopupType.ChestReward:
					ChestRewardPopup.TryClose();
					break;
				case DescriptionPopupType.Bluelight:
					BluelightChestRewardPopup.TryClose();
					break;
				case DescriptionPopupType.TrophyItemDescription:
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					ItemDescriptionPopup.TryClose();
					break;
				case DescriptionPopupType.GiftToolTip:
					GiftRewardToolTipPopup.TryClose();
					break;
				case DescriptionPopupType.IncorrectUsageGiftKey:
					GiftRewardToolTipPopup.TryClose();
					break;
			}
		}

		/// <summary>
		/// Returns the vector from the scroll camera to the centre of the resizer's crop rect, or
		/// zero when a piece is missing or the resizer is inaccessible. For example, crop centre
		/// (10, 4, 0) with the camera at (6, 1, -5) gives (4, 3); the z part is dropped by the
		/// Vector2 conversion.
		/// </summary>
		private Vector2 GetCameraOffset()
		{
			if (!this.ScrollController || !this.ScrollController.Camera || !this.ScrollController.WidgetResizer || this.ScrollController.WidgetResizer.IsInaccessible)
			{
				return Vector2.zero;
			}

			// A UIWidget crop rect uses its world centre; any other kind falls back to its
			// transform position.
			var widget = this.ScrollController.WidgetResizer.CropRect as UIWidget;
			var offset = widget ? widget.worldCenter : this.ScrollController.WidgetResizer.CropRect.transform.position;
			return offset - this.ScrollController.Camera.transform.position;
		}

		/// <summary>
		/// Throws on a missing context; otherwise the key is built from the lowercased RankId, so a
		/// RankId printing as Abc gives ranks-abc.
		/// </summary>
		private static string GetRankPermissionsItemtDescription(RankPermissionsItemContext context)
		{
			if (context == null)
			{
				throw new Exception("Cant find RankPermissionsItemContext");
			}

			return Localizer.Instance.Localize(string.Format("ranks-{0}", context.RankId.ToString().ToLower()));
		}

		/// <summary>
		/// Either returns a localized string directly or picks a table and key for one lookup at
		/// the end; a missing entry or an unlisted trophy type gives an empty string, which
		/// disables the click.
		/// </summary>
		private static string GetTrophyItemDescription(TrophyItemRegularContext context)
		{
			if (context == null)
			{
				throw new Exception("Cant find TrophyItemContext");
			}
			
			// dict stays null for unhandled types, which leads to the empty result.
			var key = -1;
			var dict = default(Dictionary<int,string>);
			switch ((Types)context.TrophyType.Value)
			{
			case Types.IncreasePowerItem:
			{
				// Icon indices 0–2 describe attack and 3–5 defence; any other index gives no text.
				switch (context.IconIndex.Value)
				{
					case 0:
					case 1:
					case 2:
						{
							return Localizer.Instance.Localize("trophyItems-description-increasePowerItem-attack");
						}
					case 3:
					case 4:
					case 5:
						{
							return Localizer.Instance.Localize("trophyItems-description-increasePowerItem-deffence");
						}
					default:
						return string.Empty;
				}
			}
			case Types.TournamentPoints:
			{
				// When no tournament exists for the context's type, the case breaks with no table
				// chosen and the result is empty.
				using(var userContext = AppModel.ReadUserOrUseCurrent())
				{
					var tournament = TournamentHelper.GetTournament(userContext, (TournamentStatsType)context.TournamentTypeId.Value);
					if(tournament != null)
					{
						return GlobalEventsHelper.GetBonusDescription(userContext, tournament);
					}
				}
			}
				break;
				
			case Types.SectorTeleport:
				if (context.SectorTeleportTypeId != null)
				{
					dict = SectorTeleportLocalizationKeys;
					key = context.SectorTeleportTypeId.Value;
				}
				break;
			
			case Types.Rating:
				dict = RaitingLocalizationKeys;
				key = context.RatingType.Value;
				break;
			
			case Types.Resources:
				dict = ResourceLocalizationKeys;
				key = context.ResourceType.Value;
				break;
			
			case Types.UpgradePack:
				dict = UpgradePackLocalizationKeys;
				key = (int)context.UpgradePackTypeId;
				break;
			
			case Types.SectorUpgradeItem:
				dict = UpdateSectorLocalizationKeys;
				// The key comes from the context's current params, not from a bound property.
				key =(int) context.GetCurrentParams().UpdateSectorType;
				break;
			
			case Types.ResetDaily:
				dict = ResetDailyLocalizationKeys;
				// The icon index serves as the reset kind, so index 0 finds no entry.
				key = context.IconIndex.Value;
				break;

			case Types.ResourceBoost:
				dict = ResourcesBoostLocalizationKeys;
				key = context.ResourceBoostType.Value;
				break;
			
			case Types.AllianceResources:
				dict = AllianceResourcesLocalizationKeys;
				key = (int)context.IconIndex;
				break;
			
			case Types.ConsumptionReduce:
				// Formatted directly with duration and value as arguments, bypassing the tables.
				return Localizer.Instance.Localize("trophyItems-description-consumptionReduce_2", context.Duration.Value, context.Value.Value);
			
			case Types.DragonResources:
				dict = DragonResourceLocalizationKeys;
				key = context.ResourceType.Value;
				break;
			
			case Types.Experience:
			case Types.TimeBoost:
			case Types.SkillPoints:
			case Types.Antigen:
			case Types.Worker:
			case Types.GlobalQuestBonus:
			case Types.PvpPoints:
			case Types.VipActivator:
			case Types.VipPointsItem:
			case Types.VipPoints:
			case Types.ConstructionBlocks:
			case Types.Robberies:
			case Types.TroopsBoost:
			case Types.GemChest:
			case Types.GemRemoval:
			case Types.GemSlotKey:
			case Types.InventoryItem:
			case Types.InventoryChest:
			case Types.InventoryKey:
			case Types.DiscardSkill:
			case Types.TemporalWorker:
			case Types.CancelUnitItem:
			case Types.AutoMoveTroopsBunkerItem:
			case Types.AdditionalRaidLocationsItem:
			case Types.DragonPoints:
			case Types.AllianceCityTeleportItem:
				// The key is the trophy type's own numeric value; a trophy type of 18 looks up the
				// gemChest key.
				if (context.TrophyType != null)
				{
					dict = RegularLocalizationKeys;
					key = context.TrophyType.Value;
				}
				
				break;
			}
			
			string result;
			if(dict != null && dict.TryGetValue(key, out result))
			{
				return Localizer.Instance.Localize(result);
			}
			
			return string.Empty;
			
		}

		#endregion

		/// <summary>
		/// Chooses the text source in ConfigureParameters and the popup class in OpenPopup and
		/// ClosePopup.
		/// </summary>
		public enum DescriptionPopupType
		{
			TrophyItemDescription,
			ChestReward,
			RankPermissionsItem,
			SimpleTooltip,
			Bluelight,
			UnlockDaily,
			GiftToolTip,
            IncorrectUsageGiftKey,
		}

		/// <summary>
		/// Placement passed only to ItemDescriptionPopup.
		/// </summary>
		public enum Alignes
		{
			Top,
			Bottom,
			Left,
			Right
		}
	}
}
