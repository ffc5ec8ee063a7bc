/*
 * Drives one row in the emitter list, built from either a LocationNote with limited tower info or
 * one of the user's own Locations. ShowHiddenInfo is true whenever a location reference is set,
 * and it selects the fuller display. The title, image, map position and range are computed once
 * after each Set, guarded by _isInit. Upgrade progress, antigen and garrison unit counts are
 * recomputed on every Refresh for location rows. The menu actions open the troop sending form
 * aimed at the note, and clicking a location row opens the emitter info form.
 */
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base;
using Assets.Model;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class EmittersListItemContext : RefreshableContext, ISettableContext<LocationNote>, ISettableContext2<Location>
	{
        /// <summary>
        /// Captured during initialisation and used later by Range and by GoToOnMap.
        /// </summary>
        private MapPos _mapPos;
        private UserRef<Location> _locationRef;
        private LocationNote _note;

		public readonly StringProperty Title = new StringProperty();
		public readonly IntProperty ImageIndex = new IntProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty Range = new StringProperty();
		public readonly IntProperty UpgradesCount = new IntProperty();
		public readonly IntProperty UpgradesTotal = new IntProperty();
		public readonly IntProperty AntigenCount = new IntProperty();
		public readonly IntProperty AntigenTotal = new IntProperty();
		public readonly BoolProperty ShowHiddenInfo = new BoolProperty();
		public readonly BoolProperty ShowMenu = new BoolProperty();
		public readonly BoolProperty IsMenuOpened = new BoolProperty();
		public readonly LongProperty UnitsCount = new LongProperty();
		public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();
		/// <summary>
		/// Each Set turns this back on so the next Refresh rebuilds the header fields for the new
		/// source.
		/// </summary>
		private bool _isInit = true;

        public void Set(UserReadContext user, Location loc)
        {
            this._locationRef = new UserRef<Location>(user, loc);
            this._isInit = true;
            this.MarkAsDirty();
        }

		public void Set(LocationNote note)
		{
			this._note = note;
			this._isInit = true;
			this.MarkAsDirty();
		}
		protected override void Refresh(UserReadContext user)
		{
			ILocalizator localizer = Localizer.Instance;
			string levelFormat = localizer.Localize("forms-techInfo-level");
			// When a location reference is present it decides the display mode, even if a note is
			// also set.
			this.ShowHiddenInfo.Set(!this._locationRef.IsNull);
			// The attack and recon menu is offered only on note rows, and only when the user has a
			// map position.
			bool showMenu = !this.ShowHiddenInfo && user.MapPos != null;
			if (this._note != null && showMenu)
			{
				// Towers listed in BraredexTowerIds never get the attack/scout menu.
				long[] braredexTowerIds = StaticData.Current.BraredexTowerIds;
				if (braredexTowerIds != null && braredexTowerIds.Contains(this._note.Id))
				{
					showMenu = false;
				}
			}
			this.ShowMenu.Set(showMenu);
			if (this._isInit)
			{
				if (this._note != null)
				{
					this.TowerAvatarContext.Set(this._note);
				}
				else
				{
					this.TowerAvatarContext.Set(this._locationRef.Get(user));
				}
				// In this branch the row has no location reference, so _note must be set or these
				// reads fail.
				if (!this.ShowHiddenInfo)
				{
					this.Title.Set(string.Format("{0} ({1})", this._note.Name, string.Format(levelFormat, this._note.TowerInfo.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
					this.ImageIndex.Set(this._note.TowerInfo.Level - 1);
					this._mapPos = this._note.MapPos;
				}
				else
				{
					Location location = this._locationRef.Get(user);
					this.Title.Set(string.Format("{0} ({1})", location.GameData.Name, string.Format(levelFormat, location.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
					this.ImageIndex.Set(location.GameData.TowerData.Level - 1);
					this._mapPos = location.GameData.MapPos;
				}
				string rangeFormat = localizer.Localize("forms-radar-rangeValue");
				this.MapPos.Set(LocationsHelper.GetMapPosString(this._mapPos));
				// Distance from the user's map position, rounded to 2 decimals, for example
				// 12.3456 becomes 12.35. The range is left empty when the user has no position.
				this.Range.Set(user.MapPos != null ? string.Format(rangeFormat, Math.Round(MapHelper.GetDistance(user.MapPos, this._mapPos), 2)) : string.Empty);
				this._isInit = false;
			}
			if (this.ShowHiddenInfo)
			{
				Location location = this._locationRef.Get(user);
				LocationTowerData towerData = location.GameData.TowerData;
				StaticTowerData staticTowerData = StaticData.Current.TowerData;
				// Uses the same max-level rule and 100-step split as the emitter info tab. At max
				// level there is no step price and progress shows 100.
				bool isMaxLevel = towerData.Level - 1 == staticTowerData.UpgradePrice.Length;
				Assets.Model.Gameplay.Common.Resources resources = isMaxLevel ? null : Assets.Model.Gameplay.Common.Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 0.01);
				int upgradeSteps = isMaxLevel ? 100 : ((int)Math.Round(towerData.Resources.Money / resources.Money));
				this.AntigenCount.Set((int)towerData.Antigen);
				this.AntigenTotal.Set((int)staticTowerData.AntigenLimitByLevel[towerData.Level - 1]);
				this.UpgradesCount.Set(upgradeSteps);
				this.UpgradesTotal.Set(100);
				// Adds up troop counts of every type across all units stationed at the location.
				// Any missing part of the chain is skipped, so a location with no units gives 0.
				long unitsCount = 0L;
				if (location.GameData != null && location.GameData.WorldData != null && location.GameData.WorldData.Units != null)
				{
					foreach (Unit unit in location.GameData.WorldData.Units)
					{
						if (unit.TroopsPayload != null && unit.TroopsPayload.Troops != null && unit.TroopsPayload.Troops.CountByType != null)
						{
							foreach (KeyValuePair<int, long> troopEntry in unit.TroopsPayload.Troops.CountByType)
							{
								unitsCount += troopEntry.Value;
							}
						}
					}
				}
				this.UnitsCount.Set(unitsCount);
			}
		}
		/// <summary>
		/// Opens troop sending aimed at the note's location. The target is given as the negated
		/// note id with map object type UserOrLocation, and only this user's troops are listed.
		/// </summary>
		private void Send(TroopsOrderId orderId)
		{
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					TargetId = new long?(-this._note.Id),
					MapObjTypeId = MapObjectTypeId.UserOrLocation,
					OwnerId = new long?(AppModel.UserId)
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}
		/// <summary>
		/// Only location rows open the detailed emitter form. Clicking a note row does nothing.
		/// </summary>
		public void OnClick()
		{
			if (this.ShowHiddenInfo)
			{
				AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State
				{
					LocationRef = this._locationRef
				});
			}
		}
		public void GoToOnMap()
		{
			// Asks for confirmation first. Only Yes opens the global map at the stored position
			// and closes the open form.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-emitterListItem-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
			{
				if (result != DialogResult.Yes)
				{
					return;
				}
				AppViewModel.MainScene.OpenMap(this._mapPos, GlobalMapContext.GlobalMapStates.Normal);
				AppViewModel.Forms.Close();
			}, null, null, false, ButtonColor.Red);
		}
		public void OnShowMenu()
		{
			this.IsMenuOpened.Set(!this.IsMenuOpened);
		}
		public void OnAttack()
		{
			this.Send(TroopsOrderId.Occupation);
		}
		public void OnRecon()
		{
			this.Send(TroopsOrderId.Intelligence);
		}
	}
}
