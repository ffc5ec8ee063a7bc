/*
 * Builds the view state for the emitter screens: an info tab for one occupied tower, and a list
 * item that shows either an own tower or a noted foreign one. Both contexts take their source
 * through Set, mark themselves dirty, and fill their bound properties in Refresh. They read the
 * tower's game data and the static tower tables, which are indexed by level minus one. The info
 * tab opens confirmation popups that run contribution commands and then reload the tower with
 * GetOwnLocationsCmd, which marks the tab dirty again. The list item opens the info form, the map,
 * or the troops sending form for attack and reconnaissance orders.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Forms.TowerTroopsPermissionsForm;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using LocationsHelper = Assets.ViewModel.Base.Common.Misc.LocationsHelper;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Forms.Emitters
{
    //////////////////////////////////////////////////////////////////////////
    
    public class EmitterInfoTabContext : RefreshableContext
    {        

        /// <summary>
        /// The cost of one contribution step and the gold-only price of the whole upgrade, computed
        /// in Refresh and reused by the send handlers. Refresh does not reassign them while the
        /// tower is at max level.
        /// </summary>
        private Resources _upgradeCost, _fullUpgradeCost;
        private UserRef<Location> _locationRef;
        /// <summary>
        /// The location id is cached on each Refresh so that the popup callbacks and
        /// RefreshTowerData can build commands without a user read context.
        /// </summary>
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
        
        //////////////////////////////////////////////////////////////////////////

        public void Set(UserRef<Location> locationRef)
        {
            // Ignores a null reference and the reference already shown, so repeated Set calls with
            // the same location do not trigger another refresh.
            if (locationRef.IsNull || _locationRef == locationRef) return;
            _locationRef = locationRef;

            MarkAsDirty();
        }

        //////////////////////////////////////////////////////////////////////////

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh reruns when locations or the alliance change; the alliance rank decides
            // ShowSendAntigenButton.
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var location = _locationRef.Get(user);
            _id = location.Id;            
            var towerData = location.GameData.TowerData;

            var staticTowerData = StaticData.Current.TowerData;
                        
            var localizedLevel = Localizer.Instance.Localize("forms-techInfo-level");
            // Images and the per-level tables are zero-based, so a level 1 tower maps to index 0.
            ImageIndex.Set(towerData.Level - 1);
            Level.Set(string.Format(localizedLevel, towerData.Level, staticTowerData.MaximumTowerLevel));
            Description.SetLocalizedValue("forms-emitterInfo-description");
            InfluenceRadius.Set(Localizer.Instance.Localize("forms-radar-rangeValue", LocationsHelper.GetTowerInfluenceRadius(towerData.Level)));
            DefenceBonus.Set(string.Format("{0}%", LocationsHelper.GetTowerDefenceBonus(towerData.Level)));
            // UpgradePrice holds one entry per upgradable level, so with five entries a tower at
            // level 6 is at max level and has no next price to show.
            IsMaxLevel.Set(location.GameData.TowerData.Level - 1 == staticTowerData.UpgradePrice.Length);

            if (IsMaxLevel == false)
            {
                // The value 100 passed to the text matches the 1/100 scaling of the step cost
                // below.
                FullUpdatePriceDescription.Set(Localizer.Instance.Localize("forms-emitterInfo-fullUpgradeCost", 100));
                // One contribution is a hundredth of the current level's upgrade price. Its gold
                // part is zeroed because gold is offered separately as the full-price option.
                // Example: a money price of 50000 gives a step of 500.
                _upgradeCost = Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 1d/100);
                _upgradeCost.GoldMoney = 0;
                UpgradeCost.Set(_upgradeCost, string.Empty, null, user);
                // The full upgrade is priced with the level's whole gold amount alone, without
                // scaling.
                _fullUpgradeCost = Resources.FromGoldMoney(staticTowerData.UpgradePrice[towerData.Level - 1].GoldMoney);
                FullUpgradeCost.Set(_fullUpgradeCost, string.Empty, null, user);
            }

            // Counts the steps already contributed as the tower's money divided by one step's
            // money, rounded. Example: 12000 deposited with a 500 step gives 24, shown as 24/100
            // with an occupancy of 0.24. At max level the progress shows full.
            var totalTemp = IsMaxLevel ? 100 : (int)Math.Round(towerData.Resources.Money / _upgradeCost.Money);
            SentResourcesString.Set(Localizer.Instance.Localize("forms-emitterInfo-sentResources", string.Format("[{2}]({0}/{1})[-]", IsMaxLevel ? 100 : totalTemp, 100, "FFFFFF")));
            UpgradesOccupancy.Set(IsMaxLevel ? 1 : (float)totalTemp/100);
            // Antigen is shown against the current level's limit, with the count wrapped in an
            // inline color tag.
            AntigenCount.Set(string.Format("[{2}]{0}[-]/{1}", towerData.Antigen, staticTowerData.AntigenLimitByLevel[towerData.Level - 1], "FF0000"));
            AntigenOccupancy.Set((float)(towerData.Antigen / staticTowerData.AntigenLimitByLevel[towerData.Level - 1]));
            // Only alliance leaders and deputies see the antigen send button.
            ShowSendAntigenButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader ||
                                      user.Alliance.UserRankId == AllianceMemberRankId.Deputy);
        }

        public void OnSendResources()
        {
            // The contribution command runs only after the user confirms the popup. On success the
            // tower is reloaded so that the progress reflects the new amount.
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
            {
                OnOkClick = () =>
                {
                    var contributeResourcesCmd = new ContributeResourcesCmd(_id, _upgradeCost);
                    contributeResourcesCmd.IfOk(cmd =>
                    {
                        RefreshTowerData();
                    }).Execute();
                },
                Resources = _upgradeCost,
                Text = Localizer.Instance.Localize("popup-purchaseConformation-emitterUpgradeDescription"),
            });
        }

        /// <summary>
        /// Follows the same flow as OnSendResources, but pays the gold price of the whole upgrade.
        /// </summary>
        public void OnSendGoldMoney()
        {
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
            {
                OnOkClick = () =>
                {
                    var contributeResourcesCmd = new ContributeResourcesCmd(_id, _fullUpgradeCost);
                    contributeResourcesCmd.IfOk(cmd =>
                    {
                        RefreshTowerData();
                    }).Execute();
                },
                Resources = _fullUpgradeCost,
            });
        }

        public void OnSendAntigen()
        {
            // A zero antigen ratio means there is nothing to send, so a message is shown and the
            // form is not opened.
            if ((float)AntigenOccupancy == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok);
                return;
            }

            // The read context is disposed before the send form opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Counts the cached locations whose id is among the alliance's occupied towers.
                // Sending is refused when fewer than two such emitters exist.
                var emitters = user.Locations.CachedLocations.Where(location => user.Alliance.Towers.OccupiedTowerIds.Where(l => l == location.Id).AotAny());

                if (emitters.AotCount() < 2)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-notEnoughEmitters"), DialogResult.Ok);
                    return;
                }
            }
            
            AppViewModel.Forms.Open(FormType.SendAntigenForm, new SendAntigenContext.State{ LocationRef = _locationRef});
        }

        private void RefreshTowerData()
        {
            // Requests only this tower's data; on success MarkAsDirty makes Refresh read the
            // updated values.
            var cmd = new GetOwnLocationsCmd(new[]{_id});
            cmd.IfOk(loc => MarkAsDirty());
            cmd.Execute();
        }
    }

    //////////////////////////////////////////////////////////////////////////

    public class EmittersListItemContext : RefreshableContext, ISettableContext<LocationNote>, ISettableContext2<Location>
    {
        /// <summary>
        /// _locationRef is set for own towers and _note for noted foreign ones. ShowHiddenInfo
        /// depends on whether a location reference is present, and _mapPos comes from whichever
        /// source is in use.
        /// </summary>
        private MapPos _mapPos;
        private UserRef<Location> _locationRef;
        private LocationNote _note;

        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty ImageIndex = new IntProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty Range = new StringProperty();
        public readonly StringProperty UpgradesCount = new StringProperty();
        public readonly StringProperty AntigenCount = new StringProperty();
        public readonly BoolProperty ShowHiddenInfo = new BoolProperty();
        public readonly BoolProperty ShowMenu = new BoolProperty();
        public readonly BoolProperty IsMenuOpened = new BoolProperty();
        public readonly LongProperty UnitsCount = new LongProperty();
        
        /// <summary>
        /// Makes the title, image, position and range get computed once after each Set, while the
        /// counts are updated on every Refresh.
        /// </summary>
        private bool _isInit = true;
        
        //////////////////////////////////////////////////////////////////////////

        public void Set(UserReadContext user, Location loc)
        {
            _locationRef = new UserRef<Location>(user, loc);            
            _isInit = true;
            MarkAsDirty();
        }

        public void Set(LocationNote note)
        {
            _note = note;            
            _isInit = true;
            MarkAsDirty();
        }

        //////////////////////////////////////////////////////////////////////////
        
        protected override void Refresh(UserReadContext user)
        {
            var localizator = Localizer.Instance;
            var localizedLevel = localizator.Localize("forms-techInfo-level");
            
            ShowHiddenInfo.Set(_locationRef.IsNull == false);
            // The attack and recon menu is offered only for foreign towers, and only when the user
            // has a map position of their own.
            ShowMenu.Set(ShowHiddenInfo == false && user.MapPos != null);

            if(_isInit)
            {
                if (ShowHiddenInfo == false)
                {
                    Title.Set(string.Format("{0} ({1})", _note.Name, string.Format(localizedLevel, _note.TowerInfo.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
                    ImageIndex.Set(_note.TowerInfo.Level - 1);
                    _mapPos = _note.MapPos;
                }
                else
                {
                    var location = _locationRef.Get(user);
                    Title.Set(string.Format("{0} ({1})", location.GameData.Name, string.Format(localizedLevel, location.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)));
                    ImageIndex.Set(location.GameData.TowerData.Level - 1);
                    _mapPos = location.GameData.MapPos;        
                }

                var localizedRange = localizator.Localize("forms-radar-rangeValue");                
                MapPos.Set(LocationsHelper.GetMapPosString(_mapPos));
                // Shows the distance from the user's position, rounded to two decimals, or an
                // empty string when the user has no position.
                Range.Set(user.MapPos != null ? string.Format(localizedRange, Math.Round(UnitWrapperReadOnly.GetDistance(user.MapPos, _mapPos), 2)) : string.Empty);
                _isInit = false;
            }

            if (ShowHiddenInfo)
            {
                var location = _locationRef.Get(user);
                var towerData = location.GameData.TowerData;

                var staticTowerData = StaticData.Current.TowerData;
                // Uses the same max-level check and step math as the info tab. upgradeCost stays
                // null at max level, where the division is skipped.
                var isMaxLevel = towerData.Level - 1 == staticTowerData.UpgradePrice.Length;
                var upgradeCost = isMaxLevel ? null : Resources.Scale(staticTowerData.UpgradePrice[towerData.Level - 1].Clone(), 1d / 100);

                var totalTemp = isMaxLevel ? 100 : (int)Math.Round(towerData.Resources.Money / upgradeCost.Money);
                AntigenCount.Set(string.Format("[{2}]{0}[-]/{1}", towerData.Antigen, staticTowerData.AntigenLimitByLevel[towerData.Level - 1], "FF3300"));
                UpgradesCount.Set(string.Format("{0}/{1}", totalTemp, 100));

                // Sums the troop counts of every type across all units present in the location.
                // Units without a troop payload add nothing.
                long totalUnitsCount = 0;
                foreach (var unit in location.GameData.WorldData.Units)
                {
                    if (unit.TroopsPayload != null)
                    {
                        foreach (var pair in unit.TroopsPayload.Troops.CountByType)
                        {
                            totalUnitsCount += pair.Value;
                        }
                    }
                }
                UnitsCount.Set(totalUnitsCount);
            }
        }

        public void OnClick()
        {
            if (ShowHiddenInfo)
            {
                // Only own towers open the info form; noted foreign towers ignore the click.
                AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State { LocationRef = _locationRef });
            }
        }

        public void GoToOnMap()
        {
            AppViewModel.MainScene.OpenMap(_mapPos, GlobalMapContext.GlobalMapStates.Normal);
            // The open forms are closed so that the map is visible.
            AppViewModel.Forms.Close();
        }

        public void OnShowMenu()
        {
            IsMenuOpened.Set(IsMenuOpened == false);
        }

        #region Menu

        public void OnAttack()
        {
            // The target id is the negated note id, the same negative form the units tab uses for
            // location targets.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = -_note.Id },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
                OrderId = TroopsOrderId.Occupation
            });
        }

        public void OnRecon()
        {
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = -_note.Id },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
                OrderId = TroopsOrderId.Intelligence
            });
        }
        #endregion
    }

    //////////////////////////////////////////////////////////////////////////
}
