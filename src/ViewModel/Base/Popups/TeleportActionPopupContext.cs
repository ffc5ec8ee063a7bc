/*
 * Confirms a teleport, either to the note's sector or to a random place. Set fills the caption and
 * info texts from TeleportHelper according to the mode. Click checks availability, the time limit
 * and owned items inside one read-user scope, then closes the popup. It then either moves the map
 * position or opens the unavailable popup in item-info mode.
 */
using Assets.Model;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Confirms a teleport, directed to the note's sector or random. Confirming uses an owned
    /// teleport item; without one the item info popup opens to buy it.
    /// </summary>
    public class TeleportActionPopupContext : PopupContext<TeleportActionPopupContext.State>
    {
        public class State
        {
            public UserNote Note;
            public bool IsDirectTeleport;
        }

        public readonly StringProperty Caption = new StringProperty();
        public readonly StringProperty GeneralInfo = new StringProperty();
        public readonly StringProperty ImportantInfo = new StringProperty();
        public readonly StringProperty SectorName = new StringProperty();
        public readonly StringProperty Coordinats = new StringProperty();
        public readonly BoolProperty IsDirectTeleport = new BoolProperty();

        protected override void Set()
        {
            var isDirect = CurrentState.IsDirectTeleport;
            IsDirectTeleport.Set(isDirect);
            Caption.Set(TeleportHelper.GetActionPopupCaption(isDirect));
            GeneralInfo.Set(TeleportHelper.GetGeneralTeleportInfo(isDirect));
            ImportantInfo.Set(TeleportHelper.GetImportantTeleportInfo(isDirect));
            SectorName.Set(TeleportHelper.GetSectorName(CurrentState.Note));
            // Coordinates are shown only for a direct teleport whose note has a map position;
            // otherwise the text is empty.
            Coordinats.Set(isDirect && CurrentState.Note != null && CurrentState.Note.MapPos != null
                ? LocationsHelper.GetMapPosString(CurrentState.Note.MapPos)
                : string.Empty);
        }

        public void Click()
        {
            var isDirect = CurrentState.IsDirectTeleport;
            bool hasItem;
            // The read-user scope ends before any popup or map change, so only the item result is
            // carried out of it.
            using (var user = AppModel.ReadUser())
            {
                // If either check fails, the popup only closes and nothing else happens.
                if (!TeleportHelper.CheckTeleportationAvailability(user) || !TeleportHelper.CheckTeleportTimeLimitAvailability(user, isDirect))
                {
                    ClosePopup();
                    return;
                }

                // The helper is given the negated mode flag to choose which teleport item to look
                // for.
                hasItem = TeleportHelper.CheckTeleportItemExistance(user, !isDirect);
            }

            // The popup is closed before the teleport or the follow-up popup, in both cases.
            ClosePopup();
            if (hasItem)
            {
                TeleportHelper.ChangeMapPosition(CurrentState.Note, isDirect);
            }
            else
            {
                // Without the item, the unavailable popup opens in item-info mode for the same
                // note.
                AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
                    new TeleportationUnavailablePopupContext.State(TeleportInfoType.ItemInfo, CurrentState.Note));
            }
        }
    }
}
