/*
 * Fills the units tab of an emitter: a list of troop categories and ally unit groups for one
 * occupied location, plus flags that decide which return and send actions the user may use.
 * Refresh reads the location through the reference given to Set. It caches the negated id, the
 * alliance id, the rank flag, the command center and the alliance's occupied tower ids for the
 * handlers. Returning attacking troops takes four steps: a check that attacking units are present,
 * a confirmation, the return command, and a reload of all occupied towers that marks the tab
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Forms.TowerTroopsPermissionsForm;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Emitters.EmmiterUnits
{
    public class EmitterUnitsTabContext : RefreshableContext
    {

        private UserRef<Location> _locationRef;
        private long _locationId;
        private long _allianceId;
        private bool _isLowRang;
        /// <summary>
        /// Set while the return command runs, so a repeated confirmation does not send a second
        /// request.
        /// </summary>
        private bool _atackUnitsReturnInProcess;
        private UserRef<SceneObject> _commandCenterRef;
        public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();
        private IEnumerable<long> _userEmittersIdList;

        public readonly BoolProperty IsAllianceHead = new BoolProperty();
        public readonly BoolProperty CanBeReturned = new BoolProperty();
        public readonly BoolProperty ReturnRightsExitance = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        
        //////////////////////////////////////////////////////////////////////////

        public void Set(UserRef<Location> location)
        {
            // Only stores the reference; unlike the info tab's Set, it does not call MarkAsDirty.
            _locationRef = location;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_locationRef.IsNull)
                return;
            var location = _locationRef.Get(user);
            // The id is stored negated and used as the TargetId for troop filters;
            // ReturnTowerAttackingUnits takes Math.Abs to recover the plain id.
            _locationId = -location.Id;            
            _isLowRang = user.Alliance.HasLowRang;
            // Returning is possible only when the location holds a nonzero number of allied
            // troops.
            CanBeReturned.Set(user.Units.GetAllyTroopsInEmitterAmount(location, true) != 0);
            IsAllianceHead.Set(user.Alliance.IsAllianceLead);
            ReturnRightsExitance.Set(user.Alliance.Towers.MembersPermittedToReturnTowerTroops.Contains(AppModel.UserId));
            _allianceId = user.Alliance.Id;
            // The general categories come first, followed by the ally unit groups.
            UnitsList.Set(EmitterUnitsHelper.GetGeneralTroopsCategories(user, location, _isLowRang).Concat(CreateAllyUnitsContexts(user, location)));
            // Takes the first building of the hardcoded type in the user's sector;
            // OpenCommandCenter does nothing when none is found.
            var commandCenter = user.Sector.GetBuildingsByType(110).FirstOrDefault();
            _commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
            _userEmittersIdList = user.Alliance.Towers.OccupiedTowerIds;
        }

        /// <summary>
        /// The user's own units in the emitter come first. Low-rank members get only an empty ally
        /// placeholder in place of other allies' units. When there are neither own nor ally units,
        /// a placeholder is added with its first flag set. Otherwise the ally groups follow,
        /// flagged as first only when there were no own groups.
        /// </summary>
        private IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContexts(UserReadContext user, Location location)
        {
            var troopInSectorContextes = new List<TroopInSectorItemContext>();
            var yourUnits = EmitterUnitsHelper.GetYoursAllyUnits(location);
            var allyUnits = EmitterUnitsHelper.GetAllyUnits(location);
            if (yourUnits.AotAny())
            {
                troopInSectorContextes.AddRange(EmitterUnitsHelper.CreateAllyUnitsContext(user, yourUnits, true, _locationId));
            }
            if (_isLowRang == true)
            {
                troopInSectorContextes.Add(EmitterUnitsHelper.CreateEmptyTroopInSectorItem(user, false, true, Model.Gameplay.Troops.TroopsFilterCategories.AllyUnit));
                return troopInSectorContextes;
            }
            var yourUnitsAreNotEmpty = yourUnits.AotAny();
            if (yourUnitsAreNotEmpty == false && allyUnits.AotAny() == false && _isLowRang == false)
            {
                troopInSectorContextes.Add(EmitterUnitsHelper.CreateEmptyTroopInSectorItem(user, true, true, Model.Gameplay.Troops.TroopsFilterCategories.AllyUnit));
                return troopInSectorContextes;
            }
            troopInSectorContextes.AddRange(EmitterUnitsHelper.CreateAllyUnitsContext(user, allyUnits, (yourUnitsAreNotEmpty == false), _locationId));
            return troopInSectorContextes;
        }
        //////////////////////////////////////////////////////////////////////////

        public void OpenCommandCenter()
        {
            if (_commandCenterRef.IsNull == true) return;

            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(_commandCenterRef)
                                                        {
                                                            TabToOpen = CommandCenterContext.Tab.MovingUnits,
                                                        } );
        }

        private void SendUnitAttackingTroopsBack()
        {
            if (_atackUnitsReturnInProcess) return;

            var message = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnAttackingConfirmation");
            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true, result =>
            {
                if (result == DialogResult.Ok)
                    ReturnTowerAttackingUnits();
            });
        }

        private void ReturnTowerAttackingUnits()
        {
            var returnTowerAttackingUnitsCmd = new ReturnTowerAttackingUnitsCmd(Math.Abs(_locationId));
            // The starting and finished callbacks bracket the request with the in-progress flag.
            returnTowerAttackingUnitsCmd.IfStarting(cmd => _atackUnitsReturnInProcess = true)
                            .IfFinished(cmd => _atackUnitsReturnInProcess = false)
                .IfOk(cmd =>
                      {
                          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-unitsTab-attackingTroopsReturned"), DialogResult.Ok);
                          // Reloads the occupied towers so that the units list reflects the
                          // returned troops.
                          LoadLocations();
                      }).Execute();
        }

        private void LoadLocations()
        {
            // Uses the tower ids cached in Refresh, so the tab must have been refreshed at least
            // once before this runs.
            var loadTowersCmd = new GetOwnLocationsCmd(_userEmittersIdList);
            loadTowersCmd.IfStarting(cmd => IsLoading.Set(true))
                .IfFinished(cmd =>
                {
                    IsLoading.Set(false);
                    MarkAsDirty();
                }).Execute();
        }

        public void OnReturnYoursTroops()
        {
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = _locationId },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = Model.Gameplay.Troops.TroopsFilterCategories.ThisUserInOtherSector },
                OrderId = Model.Gameplay.Troops.TroopsOrderId.Return
            });
        }

        public void OnReturnAllAttacking()
        {
            if (_locationRef.IsNull)
                return;

            using (var user = AppModel.ReadUser())
            {
                var location = _locationRef.Get(user);

                // Keeps the units that have a state in the target sector and whose troops include
                // any type of the attacking kind.
                var ownerUnitsStateInLocation = location.GameData.WorldData.Units.Where
                    (
                        u => u.StateInTargetSector != null && u.TroopsPayload.Troops != null &&
                             u.TroopsPayload.Troops.CountByType.Any(p => StaticData.GetObjectType(p.Key).TroopsInfo.KindId == TroopsKindId.Attacking)
                    ).ToList();

                // Without attacking troops a message is shown and no confirmation is asked.
                if (ownerUnitsStateInLocation.AotCount() == 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-unitsTab-noAttackTroopsInEmitter"), DialogResult.Ok);
                    return;
                }
            }
            SendUnitAttackingTroopsBack();
        }

        public void OnOpenReturnBackRights()
        {
            AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm, new TowerTroopsPermissionsContext.State
            {
                AllianceId = _allianceId
            });
        }

        public void OnSendTroops()
        {
            // Opens the sending form filtered to all of the user's troops, with a reinforcement
            // order targeting this emitter.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = _locationId },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = Model.Gameplay.Troops.TroopsFilterCategories.ThisUserAll },
                OrderId = Model.Gameplay.Troops.TroopsOrderId.Reinforcement
            });
        }
    }
}
