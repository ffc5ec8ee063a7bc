/*
 * Feeds the research section of the action panel and handles its buttons. Refresh captures the
 * technology being researched in _currentTech and fills the static fields, such as name, level,
 * description and related items. RefreshOnNormalized reads that captured reference on every tick
 * to update progress, remaining time and the boost choice. _currentBoostType, set by both refresh
 * methods, decides what OnBoostButtonClick does: open the boost form, buy the boost directly, or
 * ask for a crystal purchase after a bank check.
 */
namespace Assets.ViewModel.Controls.ActionPanel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Model;
	using Assets.Model.Common.Localization;
	using Assets.Model.Common.Misc;
	using Assets.Model.Gameplay;
	using Assets.Model.Gameplay.Common;
	using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Model.Gameplay.Static;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Controls.ActionPanel;
	using Assets.ViewModel.Forms.Boost;
	using Assets.ViewModel.Forms.ScientificCenter;
	using Assets.ViewModel.Forms.TechInfo;
	using Assets.ViewModel.Popups;

	public class ActionPanelResearchContext : RefreshableContext
	{
		/// <summary>
		/// Set only in Refresh, so RefreshOnNormalized and the click handlers must not run before
		/// the first Refresh.
		/// </summary>
		private UserRef<Assets.Model.Gameplay.Common.SceneObjects.SceneObject> _currentTech;

		private BoostTypes _currentBoostType;

		public readonly StringProperty ResearchBadge = new StringProperty();

		public readonly FloatProperty ResearchProgress = new FloatProperty();

		public readonly StringProperty TimeLeft = new StringProperty();
		
		public readonly BoolProperty InProgress = new BoolProperty();
		
		public readonly IntProperty TechId = new IntProperty();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty LevelName = new StringProperty();
		
		public readonly StringProperty Description = new StringProperty();
		
		public readonly BoolProperty TimeLeftVisibility = new BoolProperty();

		public readonly BoolProperty IsUpgrade = new BoolProperty();

		public readonly Collection<RelatedObjItemContext> DependedItems = new Collection<RelatedObjItemContext>();

		// Boost info:

		public readonly IntProperty BoostType = new IntProperty();

		public readonly IntProperty BoostCost = new IntProperty();

		public readonly BoolProperty HasFreeBoost = new BoolProperty();

		protected override void Subscribe(UserReadContext user)
		{
			// Technology changes trigger a full refresh, and the normalized tick keeps the
			// countdown moving.
			this.Subscriber.Enable(user.Technologies.OnChanged);
			this.Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// With no researching technology, the badge reads "0/1" and the progress and
			// free-boost flag are reset.
			var techObj = this._currentTech.Get(user);
			if (techObj != null && techObj.ConstructionInfo != null)
			{
				this.ResearchBadge.Set("1/1");
				this.ResearchProgress.Set(techObj.ConstructionInfo.Progress.HasValue ? (float)techObj.ConstructionInfo.Progress.Value / 100 : 0);
				// While the research is still starting, the time is empty, the progress is forced
				// to 0, and the boost fields are left as they were.
				if (techObj.ConstructionInfo.IsStartingProgress)
				{
					this.TimeLeft.Set(string.Empty);
					this.ResearchProgress.Set(0);
				}
				else
				{
					TimeSpan? leftTime = techObj.ConstructionInfo.LeftTime;
					// As with the build panel, one second or less shows as empty text.
					bool showTime = leftTime.HasValue && leftTime.Value.TotalSeconds > 1;
					this.TimeLeft.Set(showTime ? DateFormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short, true, false) : string.Empty);
					this.ResearchProgress.Set(techObj.ConstructionInfo.Progress.HasValue ? (float)techObj.ConstructionInfo.Progress.Value / 100 : 0);
					var instantBoostPrice = user.Shop.GetInstantObjectBoostPrice(techObj);
					// A free boost takes priority. Otherwise owned time-boost items pick the item
					// form, and crystals are the fallback, with the gold price as the cost.
					if (instantBoostPrice == null || (int)instantBoostPrice.GoldMoney == 0)
					{
						this._currentBoostType = BoostTypes.FreeBoost;
						this.BoostType.Set((int)this._currentBoostType);
						this.BoostCost.Set(0);
						this.HasFreeBoost.Set(true);
					}
					else
					{
						this._currentBoostType = BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;
						this.BoostType.Set((int)this._currentBoostType);
						this.HasFreeBoost.Set(false);
						this.BoostCost.Set((int)instantBoostPrice.GoldMoney);
					}
				}
			}
			else
			{
				this.ResearchBadge.Set("0/1");
				this.ResearchProgress.Set(0);
				this.HasFreeBoost.Set(false);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			this._currentTech = new UserRef<Assets.Model.Gameplay.Common.SceneObjects.SceneObject>(user, user.Technologies.ResearchingTechnology);
			// InProgress depends only on whether a technology reference was captured.
			this.InProgress.Set(!this._currentTech.IsNull);
			// This first call sets the badge and progress. When nothing is being researched it is
			// the only update before the early return.
			this.RefreshOnNormalized(user);

			if (!this.InProgress.Value)
			{
				this.TimeLeft.Set(string.Empty);
				return;
			}

			Assets.Model.Gameplay.Common.SceneObjects.SceneObject techObj = this._currentTech.Get(user);
			this.TechId.Set((int)techObj.TypeId);
			this.Name.Set(techObj.Type.Name.Value);
			this.LevelName.Set(Localizer.Instance.Localize("forms-techInfo-level", techObj.Level, techObj.MaxLevel));
			// Level 0 means the technology is not yet learned, so its bonus description is shown.
			// Higher levels show the upgrade description.
			this.Description.Set((string)(techObj.Level == 0 ? techObj.Type.TechnologyInfo.BonusDescription : techObj.Type.TechnologyInfo.UpgradeDescription));
			this.IsUpgrade.Set(!(techObj.Level == 0));

			if (this.IsUpgrade.Value)
			{
				// An upgrade lists up to three dependent troop types.
				IEnumerable<Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType> dependentTroops = StaticData.GetDependentTroops(techObj.Type, techObj.Level);
				this.DependedItems.Set(dependentTroops.Take(3).Select(type => ContextUtils.Make<RelatedObjItemContext, Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType>(type)));
			}
			else
			{
				// A new technology lists up to three required objects instead.
				IEnumerable<RequiredObject> requiredObjects = StaticData.GetDepenedRequireds(techObj.Type);
				var requiredsList = requiredObjects as List<RequiredObject> ?? requiredObjects.ToList();
				IEnumerable<RelatedObjItemContext> dependedItems = this.GetRequiredObjList(requiredsList, techObj.TypeId);
				this.DependedItems.Set(dependedItems.Take(3));
			}

			var items = from item in StaticData.Current.BlackMarketData.Items where item.BoostData != null select item;
			// Picks items when the user owns any black market item with boost data; otherwise
			// crystals.
			this._currentBoostType = items.Any(item => user.BlackMarket.BoughtItems.Exists(bi => item.Id == (int)bi.Id)) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;
			this.BoostType.Set((int)this._currentBoostType);

			// Called again after the item-based choice, so for a running research the price-based
			// choice in RefreshOnNormalized overrides it.
			this.RefreshOnNormalized(user);
		}

		protected override void RefreshFake()
		{
			this.ResearchBadge.Set("0/1");
			this.ResearchProgress.Set(0.4f);
			this.InProgress.Set(true);
			this.HasFreeBoost.Set(true);
			this.TimeLeft.Set("13м. 45с.");
			this.TechId.Set(1091);
			this.Name.Set("Конная кавалерия");
			this.Description.Set("Очень длинное описание");
			this.DependedItems.SetFake(3);
		}

		/// <summary>
		/// Wraps each required object in a RelatedObjItemContext and materializes the list
		/// immediately.
		/// </summary>
		protected IEnumerable<RelatedObjItemContext> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, long sot)
		{
			return requiredObjects.Select((item, i) =>
				{
					var viewObj = new RelatedObjItemContext();
					viewObj.Set(item, false);
					return viewObj;
				}).ToList();
		}

		/// <summary>
		/// The panel's own boost modes; the integer values are published through BoostType.
		/// </summary>
		private enum BoostTypes
		{
			BoostWithItems,

			FreeBoost,

			BoostWithCrystals
		}

		public void ToResearchCenter()
		{
			AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree });
		}

		public void OnTechClick()
		{
			// Opens a fresh read of the user to resolve the captured reference at click time.
			using (UserReadContext user = AppModel.ReadUser())
			{
				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(this._currentTech.Get(user)));
			}
		}

		public void OnBoostButtonClick()
		{
			if (this._currentTech.IsNull)
			{
				return;
			}

			if (this._currentBoostType == BoostTypes.BoostWithItems)
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(this._currentTech));
			}
			else if (this._currentBoostType == BoostTypes.FreeBoost)
			{
				new Assets.Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantTechnology, this._currentTech).Execute();
			}
			else if (this._currentBoostType == BoostTypes.BoostWithCrystals)
			{
				Resources resources;
				// The price is read again at click time instead of reusing BoostCost.
				using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
				{
					resources = user.Shop.GetInstantObjectBoostPrice(this._currentTech.Get(user));
				}

				// The confirmation popup opens only when the bank check passes. The purchase
				// command runs only from its OK handler.
				if (MiniBankHelper.CheckAndOpen(resources))
				{
					AppViewModel.Popups.Open(
						PopupType.PurchaseConfirmationPopup,
						new PurchaseConfirmationContext.State
							{
								Resources = resources,
								OnOkClick = () =>
									{
										new Assets.Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantTechnology, this._currentTech).Execute();
									}
							});
				}
			}
		}
	}
}
