/*
 * Shows one tower on the global map: a level-based image and, when an alliance holds it, that
 * alliance's emblem and bracketed short name. Between enable and disable it follows the map mode,
 * so in Towers mode it shows either the tower icon or the alliance logo, never both. It refreshes
 * when its own location note changes. OnRefresh gets the occupant from the alliance notes and
 * fills the emblem, or clears it when no named alliance is found. OpenMenu opens the tower menu
 * popup with the note.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Gameplay = Assets.Model.Gameplay;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class GlobalMapTowerLocationContext : GlobalMapItemContext<LocationNote>
    {
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly IntProperty GlobalMapImageProperty = new IntProperty();
        public readonly IntProperty AllianceEmblemScaleIndex = new IntProperty();
        public readonly StringProperty AvatarAbr = new StringProperty();
        public readonly BoolProperty IsTowersMode = new BoolProperty();
        public readonly BoolProperty HasPlayerOwner = new BoolProperty();
        public readonly BoolProperty ShowTowerIcon = new BoolProperty();
        public readonly BoolProperty ShowAllianceLogo = new BoolProperty();

        protected override bool CheckEquals(LocationNote value)
        {
            return base.CheckEquals(value) &&
                Note.OccupantAllianceId == value.OccupantAllianceId &&
                Note.Name == value.Name &&
                Note.TowerInfo.Level == value.TowerInfo.Level;
        }

        protected override void OnEnabled()
        {
            // The handler pairs with the removal in OnDisabled, so a disabled tower no longer
            // reacts to mode changes.
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
        }

        protected override void OnDisabled()
        {
            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
        }

        /// <summary>
        /// Uses HasPlayerOwner as last set by OnRefresh; outside Towers mode both the icon and the
        /// logo are hidden.
        /// </summary>
        void GlobalMapStateOnChange ()
        {
            IsTowersMode.Set(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers);
            ShowTowerIcon.Set (IsTowersMode.Value && !HasPlayerOwner.Value);
            ShowAllianceLogo.Set(IsTowersMode.Value && HasPlayerOwner.Value);
        }

        protected override void Subscribe(Gameplay.UserReadContext user)
        {
            // Without a note there is no id to filter note changes by.
            if (Note == null)
                return;

            Subscriber.Enable<long>(AppModel.LocationNotes.OnNoteChanged, id => NoteId == id);
        }

        protected override void OnRefresh (Gameplay.UserReadContext user)
        {
            var towerData = Note.TowerInfo;

            // A note with no tower info leaves every property as it was.
            if (towerData == null)
                return;

            // Runs first so that IsTowersMode is current for the visibility checks below.
            GlobalMapStateOnChange();

            Position.Set(Note.MapPos);
            // Levels start at 1 and image indices at 0, so a level 3 tower uses image 2.
            GlobalMapImageProperty.Set(towerData.Level - 1);

            AllianceNote allianceNote = null;

            if (Note.OccupantAllianceId != null)
            {
                allianceNote = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
                // Owner is marked as soon as an occupant id exists, even if the alliance note
                // turns out unnamed below.
                HasPlayerOwner.Set (true);
            }
            else
            {
                HasPlayerOwner.Set (false);
            }

            // Recomputed because HasPlayerOwner may have just changed.
            ShowTowerIcon.Set (IsTowersMode.Value && !HasPlayerOwner.Value);
            ShowAllianceLogo.Set (IsTowersMode.Value && HasPlayerOwner.Value );

            // A missing or unnamed alliance clears the emblem and text and hides the logo,
            // whatever the mode.
            if (allianceNote == null || allianceNote.Name == null)
            {
                AllianceEmblem.Clear();
                AllianceEmblemScaleIndex.Set(0);
                AvatarAbr.Set(string.Empty);
                ShowAllianceLogo.Set (false);
                return;
            }

            var data = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(data, allianceNote.Name);
            // The emblem scale follows the same 0-based level index as the image.
            AllianceEmblemScaleIndex.Set(towerData.Level - 1);
            // A short name of ABC shows as "[ABC]".
            AvatarAbr.Set("["+allianceNote.ShortName+"]");
        }

        public override void OpenMenu()
        {
            AppViewModel.Popups.Open(PopupType.GlobalMapTowerMenuPopup, Note);
        }

        public class TowerLocationView
        {
            public long TowerId;
            public string Name;
            public string MapPos;
        }
    }
}
