/*
 * Shows a teleport portal from a user note: its numbered name, its coordinates, the button label
 * and its map state as an int. In the `InactiveLocked` state, the coordinates are replaced by an
 * unavailable message and the button reads OK. Clicking opens the direct teleport action popup
 * only for `InactiveFree` portals, and only if the user passes both teleport checks. In every
 * other case clicking just closes the popup.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;

namespace Assets.ViewModel.Base.Popups
{
    public class GlobalMapTeleportPopupContext : PopupContext<GlobalMapTeleportPopupContext.State>
    {
        public class State
        {
            public UserNote Note;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty Coordinats = new StringProperty();
        /// <summary>
        /// Holds the note's `MapStateId` enum cast to int.
        /// </summary>
        public readonly IntProperty MapStateId = new IntProperty();

        public GlobalMapTeleportPopupContext()
        {
        }

        protected override void Set()
        {
            // Without a note the properties keep whatever values they already had.
            if(CurrentState.Note == null)
            {
                return;
            }

            // The note id is formatted into the localized portal name template.
            Name.Set(string.Format(Localizer.Instance.Localize("popups-globalMapTeleport-portalNameWithNumber"), CurrentState.Note.Id));
            ButtonText.Set(GetButtonText(CurrentState.Note));
            Coordinats.Set(CurrentState.Note.MapStateId != Assets.Model.Base.Gameplay.Map.MapStateId.InactiveLocked ? LocationsHelper.GetMapPosString(CurrentState.Note.MapPos) : Localizer.Instance.Localize("popups-globalMapTeleport-portalUnavailable-message"));
            MapStateId.Set((int)CurrentState.Note.MapStateId);
        }

        /// <summary>
        /// Returns empty for a null note, the OK label for `InactiveLocked` (where `Click` only
        /// closes), and the jump-here label for every other state.
        /// </summary>
        public static string GetButtonText(UserNote note)
        {
            if(note == null)
            {
                return string.Empty;
            }

            switch (note.MapStateId)
            {
                case Assets.Model.Base.Gameplay.Map.MapStateId.InactiveLocked:
                return Localizer.Instance.Localize("global-app_ok");

                default:
                return Localizer.Instance.Localize("popups-globalMapTeleport-button-jumphHere");
            }
        }

        public void Click()
        {
            if(CurrentState == null || CurrentState.Note == null)
            {
                return;
            }

            // Only `InactiveFree` leads to teleporting. Every other state, including those whose
            // button reads jump-here, falls through to closing.
            if(CurrentState.Note.MapStateId == Assets.Model.Base.Gameplay.Map.MapStateId.InactiveFree)
            {
                using(var user = AppModel.ReadUser())
                {
                    // If either the availability check or the time-limit check fails, the popup
                    // closes and no action popup opens. The user snapshot is released before the
                    // next popup opens.
                    if(!TeleportHelper.CheckTeleportationAvailability(user) || !TeleportHelper.CheckTeleportTimeLimitAvailability(user, true))
                    {
                        ClosePopup();
                        return;
                    }
                }

                // The chosen note is passed on with `IsDirectTeleport` set to true; this popup
                // then closes below.
                AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new TeleportActionPopupContext.State { Note = CurrentState.Note, IsDirectTeleport = true });
            }

            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
