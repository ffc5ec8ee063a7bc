/*
 * Drives the units tab of an emitter location form. Set stores the location reference and marks
 * the context dirty, and Refresh then reads the location and the user's alliance to fill the flags
 * that the view binds to. User actions send troop orders through LocationsHelper or run commands:
 * returning attacking units asks for confirmation first, then runs ReturnTowerAttackingUnitsCmd
 * and reloads the location with GetOwnLocationsCmd. LocationId is stored negated, and the commands
 * recover the positive id with Math.Abs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.TowerTroopsPermissionsForm;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
    public class EmitterUnitsTabContext : RefreshableContext
    {
        /// <summary>
        /// Refresh, OnReturnAllAttacking and every action that uses LocationId do nothing useful
        /// until Set has supplied this reference.
        /// </summary>
        protected UserRef<Location> LocationRef;
        public readonly BoolProperty IsAllianceHead = new BoolProperty();
        public readonly BoolProperty CanBeReturned = new BoolProperty();
        public readonly BoolProperty ReturnRightsExitance = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        /// <summary>
        /// MarkAsDirty runs after a location reload only while this is true, and that same path
        /// then resets it to false.
        /// </summary>
        protected bool IsFirstResresh;
        /// <summary>
        /// Holds the negation of the location id, set in Refresh. The commands pass Math.Abs of it,
        /// while the LocationsHelper.Send calls pass it as stored.
        /// </summary>
        protected long LocationId;
        protected long AllianceId;
        protected bool IsLowRang;
        /// <summary>
        /// Set true when the return command starts and false when it finishes, so a second
        /// confirmation cannot open while a return is running.
        /// </summary>
        private bool _atackUnitsReturnInProcess;


        public EmitterUnitsTabContext()
        {
        }

        /// <summary>
        /// Nothing is read here. The actual loading is left to the Refresh that the dirty mark
        /// triggers.
        /// </summary>
        public void Set(UserRef<Location> locationRef)
        {
            LocationRef = locationRef;
            MarkAsDirty();
        }

        /// <summary>
        /// Refreshes when the alliance changes, when a unit's state changes, or when the location
        /// list changes.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Locations.LocationsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // With no location set, all four properties keep their previous values.
            if (LocationRef.IsNull)
                return;

            var location = LocationRef.Get(user);

            LocationId = -location.Id;
            IsLowRang = user.Alliance.HasLowRang;
            AllianceId = user.Alliance.Id;

            // Units can be returned only when the ally troop count in the emitter, as computed by
            // the helper, is non-zero.
            CanBeReturned.Set(LocationsHelper.GetAllyTroopsInEmitterAmount(location, true) != 0);

            IsAllianceHead.Set(user.Alliance.IsAllianceLead);

            // Looks for any unit that is in a target sector but carries no troops.
            var anyAttackingTroops = location.GameData.WorldData.Units.FirstOrDefault(u => u.StateInTargetSector != null && u.TroopsPayload.Troops == null);

            var membersPermittedTroopsToReturn = user.Alliance.Towers.MembersPermittedToReturnTowerTroops;

            // Return rights exist only when no unit matched above and the user is either listed
            // among the permitted members or is the alliance lead. A null permission list counts
            // as not listed.
            ReturnRightsExitance.Set(anyAttackingTroops == null &&
                                     ((membersPermittedTroopsToReturn != null && membersPermittedTroopsToReturn.Contains(AppModel.UserId))
                                      || user.Alliance.IsAllianceLead));
        }

        public void OpenCommandCenter()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter,
                new CommandCenterContext.State {TabToOpen = CommandCenterContext.Tab.MovingUnits});
        }

        /// <summary>
        /// Shows a confirmation, and only an Ok result goes on to the server command.
        /// </summary>
        private void SendUnitAttackingTroopsBack()
        {
            if (_atackUnitsReturnInProcess)
                return;

            var message = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnAttackingConfirmation");
            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true,
                result =>
                {
                    if (result != DialogResult.Ok)
                        return;

                    ReturnTowerAttackingUnits();
                });
        }

        private void ReturnTowerAttackingUnits()
        {
            var cmd = new ReturnTowerAttackingUnitsCmd(System.Math.Abs(LocationId));
            // The in-progress flag is tied to the command's lifecycle, so it clears whether the
            // command succeeds or fails.
            cmd.IfStarting(_ => _atackUnitsReturnInProcess = true).IfFinished(_ => _atackUnitsReturnInProcess = false);

            cmd.IfOk(_ =>
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-emitterInfo-unitsTab-attackingTroopsReturned"),
                    DialogResult.Ok);
                // Reloads the location after the troops are returned, so that the tab reflects the
                // new unit state.
                LoadLocations();
            })
                .Execute();
        }

        protected void LoadLocations()
        {
            // The command takes a list, but here it only ever holds this one location id, made
            // positive.
            var locationIds = new List<long> {System.Math.Abs(LocationId), };

            var cmd = new GetOwnLocationsCmd(locationIds);
            cmd.IfStarting(_ => IsLoading.Set(true))
                .IfFinished(_ =>
                {
                    IsLoading.Set(false);
                    // The dirty mark after loading only happens for the first refresh, and the
                    // flag is cleared right after it.
                    if (!IsFirstResresh) return;
                    MarkAsDirty();
                    IsFirstResresh = false;
                }).Execute();
        }

        public void OnReturnYoursTroops()
        {
            LocationsHelper.Send(LocationId, TroopsFilterCategories.ThisUserInOtherSector, TroopsOrderId.Return);
        }

        public  void OnReturnAllAttacking()
        {
            // Does nothing when no location is set or when the global map is not allowed.
            if (LocationRef.IsNull || (!GlobalMapSectorsHelper.CheckIsMapAllowed()))
                return;

            using (var user = AppModel.ReadUser())
            {
                var location = LocationRef.Get(user);
                // Collects the units in a target sector whose troops include at least one type
                // whose static data marks it as an attacking kind.
                var anyAttackingTroops = location.GameData.WorldData.Units
                    .Where(u => (u.StateInTargetSector != null) && u.TroopsPayload.Troops != null &&
                                u.TroopsPayload.Troops.CountByType.Any(
                                    p =>
                                        StaticData.GetObjectType(p.Key).TroopsInfo.KindId == TroopsKindId.Attacking))
                    .ToList();

                // If there are none, the user gets a notice instead of the confirmation dialog.
                if (anyAttackingTroops.Count == 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-unitsTab-noAttackTroopsInEmitter"),DialogResult.Ok);
                    return;
                }
            }

            // Runs after the using block has ended, so the user read context is released before
            // the dialog opens.
            SendUnitAttackingTroopsBack();
        }

        public void OnOpenReturnBackRights()
        {
            AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm,
                new TowerTroopsPermissionsContext.State {AllianceId = AllianceId, IsReturnAttackPermissions = true});
        }

        public void OnSendTroops()
        {
            if (!GlobalMapSectorsHelper.CheckIsMapAllowed())
                return;

            // Sends the user's own troops as reinforcement to this location, and only when the map
            // is allowed.
            LocationsHelper.Send(LocationId, TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
        }
    }
}
