/*
 * Fills one emitter's info tab from the tower data of a referenced location and starts the actions
 * for contributing to its upgrade and sending antigen. Set stores the location reference and calls
 * MarkAsDirty. Refresh reads the tower's level and the static tower tables into the bound
 * properties. It also writes _id and _upgradeCost, which OnSendResources then reads, so Refresh
 * must run before that handler. Each upgrade level is split into 100 steps, and one step costs 1%
 * of the level's price with gold removed. The send handlers open a purchase confirmation popup,
 * and its confirm action runs a ContributeResourcesCmd and marks the context dirty once the
 * command succeeds.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System;
using System.Linq;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Emitters
{
	public class EmitterInfoTabContext : RefreshableContext
	{
		/// <summary>
		/// Price of one upgrade step. Refresh writes it only when the tower is below max level, so
		/// at max level it keeps whatever an earlier refresh stored, which may be none.
		/// </summary>
		private Resources _upgradeCost;
		private UserRef<Location> _locationRef;
		private long _id;
		public readonly IntProperty ImageIndex = new IntProperty();
		public readonly StringProperty Level = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StringProperty InfluenceRadius = new StringProperty();
		public readonly StringProperty DefenceBonus = new StringProperty();
		public readonly FloatProperty UpgradesOccupancy = new FloatProperty();
		public readonly StringProperty AntigenCount = new StringProperty();
		public readonly FloatProperty AntigenOccupancy = new FloatProperty();
		public readonly StringProperty SentResourcesString = new StringProperty();
		public readonly StringProperty FullUpdatePriceDescription = new StringProperty();
		public readonly BoolProperty IsMaxLevel = new BoolProperty();
		public readonly BoolProperty ShowSendAntigenButton = new BoolProperty();
		public readonly ResourcesContext UpgradeCost = new ResourcesContext();
		public readonly ResourcesContext FullUpgradeCost = new ResourcesContext();

		public void Set(UserRef<Location> locationRef)
		{
			// A null reference is ignored, and so is the same reference set again, so repeated Set
			// calls with one location don't trigger extra refreshes.
			if (locationRef.IsNull || this._locationRef == locationRef)
			{
				return;
			}
			this._locationRef = locationRef;
			this.MarkAsDirty();
		}

		/// <summary>
		/// Location changes alter the tower data, and alliance changes alter the user's rank, which
		/// decides ShowSendAntigenButton.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.Enable(user.Locations.LocationsChanged);
			this.Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (this._locationRef.IsNull)
			{
				return;
			}
			Location location = this._locationRef.Get(user);
			this._id = location.Id;
			LocationTowerData towerData = location.GameData.TowerData;
			StaticTowerData staticTowerData = StaticData.Current.TowerData;
			// Tower levels start at 1 while image indexes and the static arrays start at 0, so
			// level 3 reads index 2.
			this.ImageIndex.Set(towerData.Level - 1);
			this.Level.SetLocalizedValue("forms-techInfo-level", new object[]
			{
				towerData.Level,
				staticTowerData.MaximumTowerLevel
			});
			this.Description.SetLocalizedValue("forms-emitterInfo-description");
			this.InfluenceRadius.SetLocalizedValue("forms-radar-rangeValue", new object[]
			{
				LocationsHelper.GetTowerInfluenceRadius(towerData.Level)
			});
			this.DefenceBonus.Set(string.Format("{0}%", LocationsHelper.GetTowerDefenceBonus(towerData.Level)));
			// The tower is at max level when there is no upgrade price for its level. For example,
			// with 4 prices, levels 1 to 4 can still upgrade and level 5 is max.
			this.IsMaxLevel.Set(towerData.Level - 1 == staticTowerData.UpgradePrice.Length);
			if (!this.IsMaxLevel)
			{
				this.FullUpdatePriceDescription.SetLocalizedValue("forms-emitterInfo-fullUpgradeCost", new object[]
				{
					100
				});
				// One step costs 1% of the price for the current level. For example, a price with
				// Money 5000 gives a step Money of 50.
				this._upgradeCost = Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 0.01);
				// Gold is zeroed so a step contributes only the regular resources. Gold goes
				// through OnSendGoldMoney instead.
				this._upgradeCost.GoldMoney = 0.0;
				this.UpgradeCost.Set(this._upgradeCost, string.Empty, null);
				this.FullUpgradeCost.Set(Resources.FromGoldMoney(ContributeResourcesCmd.GetGoldUpgradePrice(towerData)), string.Empty, null);
			}
			// Progress counts how many steps' worth of Money the tower already holds, rounded. For
			// example, 1230 held with a step of 50 gives 24.6, which rounds to 25.
			int upgradeSteps = this.IsMaxLevel ? 100 : ((int)Math.Round(towerData.Resources.Money / this._upgradeCost.Money));
			this.SentResourcesString.SetLocalizedValue("forms-emitterInfo-sentResources", new object[]
			{
				string.Format("({0}/{1})", this.IsMaxLevel ? 100 : upgradeSteps, 100)
			});
			// Progress as a fraction of 100 steps, so 25 steps gives 0.25. At max level the bar is
			// shown full.
			this.UpgradesOccupancy.Set(this.IsMaxLevel ? 1f : ((float)upgradeSteps / 100f));
			this.AntigenCount.Set(string.Format("{0}[-]/{1}", towerData.Antigen, staticTowerData.AntigenLimitByLevel[towerData.Level - 1]));
			// Fill fraction of antigen against the limit for the current level. OnSendAntigen
			// reads this value later.
			this.AntigenOccupancy.Set((float)towerData.Antigen / (float)staticTowerData.AntigenLimitByLevel[towerData.Level - 1]);
			// Only alliance leaders and deputies get the send-antigen button.
			bool canSendAntigen = user.Alliance.UserRankId == AllianceMemberRankId.Leader || user.Alliance.UserRankId == AllianceMemberRankId.Deputy;
			this.ShowSendAntigenButton.Set(canSendAntigen);
		}

		public void OnSendResources()
		{
			// Sends exactly one step, using the location id and step price stored by the last
			// Refresh.
			ContributeResourcesCmd contributeResourcesCmd = new ContributeResourcesCmd(this._id, this._upgradeCost);
			// The command's Execute is only bound here, not called. It runs when the popup is
			// confirmed, and a successful result marks the tab dirty so the progress values are
			// read again.
			Action actionOnConfirm = contributeResourcesCmd.BlockUi().IfOk(delegate(IGameCmd cmd)
			{
				this.MarkAsDirty();
			}).Execute;
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(this._upgradeCost, actionOnConfirm, Localizer.Instance.Localize("popup-purchaseConformation-emitterUpgradeDescription"), Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm"), null, null));
		}

		public void OnSendGoldMoney()
		{
			if (this._locationRef.IsNull)
			{
				return;
			}
			LocationTowerData locationTowerData;
			// Tower data is read again, inside a read context that is disposed right away, so the
			// gold price is based on the tower's current state rather than on the last Refresh.
			using (UserReadContext userReadContext = AppModel.ReadUserOrUseCurrent())
			{
				locationTowerData = this._locationRef.Get(userReadContext).GameData.TowerData;
			}
			if (locationTowerData == null)
			{
				return;
			}
			// The full remaining upgrade is bought with gold only, at the price
			// ContributeResourcesCmd computes from the tower data.
			Resources resources = Resources.FromGoldMoney(ContributeResourcesCmd.GetGoldUpgradePrice(locationTowerData));
			ContributeResourcesCmd contributeResourcesCmd = new ContributeResourcesCmd(this._id, resources);
			Action actionOnConfirm = contributeResourcesCmd.BlockUi().IfOk(delegate(IGameCmd cmd)
			{
				this.MarkAsDirty();
			}).Execute;
			AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(resources, actionOnConfirm, null, null, null, null));
		}

		public void OnSendAntigen()
		{
			// Uses the occupancy from the last Refresh. Zero antigen shows a message instead of
			// opening the form.
			if (this.AntigenOccupancy == 0f)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}
			using (UserReadContext userReadContext = AppModel.ReadUserOrUseCurrent())
			{
				System.Collections.Generic.IEnumerable<long> occupiedTowerIds = userReadContext.Alliance.Towers.OccupiedTowerIds;
				// Keeps only the cached locations whose id appears in the alliance's occupied
				// tower ids. If that list is null, the result stays null.
				var enumerable = (occupiedTowerIds == null) ? null : from location in userReadContext.Locations.CachedLocations
				where occupiedTowerIds.Any((long l) => l == location.Id)
				select location;
				// At least two occupied emitters are needed before the send form opens. Fewer than
				// two, or no list at all, shows a message instead.
				if (enumerable == null || enumerable.Count<Location>() < 2)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-notEnoughEmitters"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
					return;
				}
			}
			AppViewModel.Forms.Open(FormType.SendAntigenForm, new SendAntigenContext.State
			{
				LocationRef = this._locationRef
			});
		}
	}
}
