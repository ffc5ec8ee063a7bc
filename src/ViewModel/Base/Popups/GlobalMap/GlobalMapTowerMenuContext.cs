/*
 * Drives the popup menu for a tower on the global map. On refresh it looks up the occupying
 * alliance's note and shows that alliance's name and emblem, or clears the owner name when the
 * tower is unoccupied. It builds the header view from the tower note and picks the button set by
 * comparing the occupant with the user's alliance and with `BraredexAllianceId`. It chooses which
 * embassy tab to open. `OnInTowerClicked` requests the tower's location data from the server and,
 * on success, opens the emitter info form for that location.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Emitters;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
    public class GlobalMapTowerMenuContext : GlobalMapAllianceSectorMenuContext
    {
        /// <summary>
        /// True only when the tower has an occupant alliance id and that alliance's note has a
        /// non-null name.
        /// </summary>
        public readonly BoolProperty HasOwner = new BoolProperty();

        public GlobalMapTowerMenuContext()
        {
        }

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void OnRefresh(UserReadContext user)
        {
            AllianceNote allianceNote = null;

            // `allianceNote` stays null for an unoccupied tower, which makes `hasOwner` false
            // below.
            if(Note.OccupantAllianceId != null)
            {
                allianceNote = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
            }

            var hasOwner = allianceNote != null && allianceNote.Name != null;

            HasOwner.Set(hasOwner);
            // The name is reset to an empty string on every refresh without an owner, so the
            // previous tower's owner name is not left on screen.
            OwnerName.Set(hasOwner ? allianceNote.Name : string.Empty);

            // Without an owner the method returns before touching the emblem; only the flag and
            // the name are updated.
            if(!hasOwner)
            {
                return;
            }

            // The emblem data is built from the alliance's logo and id, and the alliance name is
            // passed along with it.
            var allianceEmblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(allianceEmblemData, allianceNote.Name);
        }

        /// <summary>
        /// Returns true when nothing is shown yet or the shown view belongs to a different tower
        /// id.
        /// </summary>
        protected override bool IsViewChanged()
        {
            return View.Value == null || View.Value.TowerId != Note.Id;
        }

        protected override LocationView GetView()
        {
            // `TowerId` on this view is what `IsViewChanged` compares against `Note.Id`. The name
            // is the tower name followed by its localized level label, joined by a space.
            return new LocationView
                {
                    TowerId = Note.Id,
                    Name = string.Format("{0} {1}", Note.Name, Localizer.Instance.Localize("forms-emitterInfo-header-level", Note.TowerInfo.Level)),
                    MapPos = LocationsHelper.GetMapPosString(Note.MapPos)
                };
        }

        protected override EmbassyContext.State GetStateToOpenEmbassy()
        {
            bool isInTower;

            using(var user = AppModel.ReadUserOrUseCurrent())
            {
                var towerIds = user.Alliance.Towers.OccupiedTowerIds;
                // The alliance's own tab opens only when the user's alliance occupies this tower.
                // In every other case the list of alliances opens.
                isInTower = user.Alliance != null && user.Alliance.HasAlliance && towerIds != null && towerIds.Any() && towerIds.Contains(Note.Id);
            }

            return new EmbassyContext.State { TabToOpen = isInTower ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.Alliances };
        }

        protected override bool IsNoteAvailable()
        {
            // `GetView` reads `Note.TowerInfo.Level`, so a note without `TowerInfo` is reported as
            // unavailable.
            return Note.TowerInfo != null;
        }

        protected override ButtonStates GetButtonsState(UserReadContext user)
        {
            // Unoccupied towers return here and keep the default `Foreigh` buttons.
            var buttonStates = ButtonStates.Foreigh;

            if(Note.OccupantAllianceId == null)
            {
                return buttonStates;
            }

            // If the occupant id equals the user's alliance id, the buttons are `Own`. If it
            // equals `BraredexAllianceId`, they are `HideAll`. Any other occupant keeps `Foreigh`.
            if((user.Alliance != null) && (Note.OccupantAllianceId == user.Alliance.UserAllianceId))
            {
                buttonStates = ButtonStates.Own;
            }
            else if((StaticData.Current.BraredexAllianceId != null) && (Note.OccupantAllianceId == StaticData.Current.BraredexAllianceId))
            {
                buttonStates = ButtonStates.HideAll;
            }

            return buttonStates;
        }

        public void OnInTowerClicked()
        {
            // Nothing is sent unless `IsPreparationSucces` returns true.
            if(!IsPreparationSucces())
            {
                return;
            }

            // The command asks for this single tower's location. User edits are blocked from the
            // moment the command starts until it finishes, whatever the result.
            var locations = new List<long> { Note.Id };
            var cmd = new GetOwnLocationsCmd(locations);
            cmd
                .IfStarting(_ =>
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)
                )
                .IfOk(
                    cmdd =>
                    {
                        Assets.Model.Gameplay.UserRef<Location> locRef;
                        // The location is read from a fresh user snapshot only inside `IfOk`,
                        // after the command has completed. The reference is then handed to the
                        // emitter info form.
                        using(var user = AppModel.ReadUserOrUseCurrent())
                        {
                            locRef = new Assets.Model.Gameplay.UserRef<Location>(user, user.Locations[Note.Id]);
                        }
                        AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State { LocationRef = locRef });
                    }
                )
                .IfFinished(
                    _ =>
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)
                )
                .Execute();
        }
    }
}
