/*
 * Fills name, map coordinates, note type and avatar from a user note, a location note or a raid
 * location. The three Set overloads follow one pattern, and a null argument falls back to Reset's
 * placeholders. SetMorgana and SetFake fill fixed values for a special display and a fake one.
 * OnLocationClick opens the global map at the last stored position and then closes a form.
 */
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Controls
{
    public class NoteContext : SimpleContext, IFakeableContext, ISettableContext<UserNote>, ISettableContext<LocationNote>, ISettableContext<RaidLocation>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPosX = new StringProperty();
        public readonly StringProperty MapPosY = new StringProperty();
        public readonly IntProperty NoteType = new IntProperty();

        /// <summary>
        /// Its values 0, 1 and 2 are written to NoteType; Reset writes -1, which lies outside that
        /// range.
        /// </summary>
        private enum Type
        {
            UserNote,
            LocationNote,
            RaidLocationNote
        }

        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        /// <summary>
        /// User, location and raid notes store a position. A reset leaves the
        /// previous value in place, so OnLocationClick can still open an earlier position.
        /// </summary>
        private MapPos _noteMapPos;

        public void Set(UserNote note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.UserNote);
                Name.Set(note.SectorName);
                _noteMapPos = note.MapPos;
                // A note without a position shows "??" for each coordinate and stores a null
                // position, so OnLocationClick then does nothing.
                MapPosX.Set(note.MapPos != null ? note.MapPos.X.ToString() : "??");
                MapPosY.Set(note.MapPos != null ? note.MapPos.Y.ToString() : "??");
                AvatarContext.Set(note);
            }
            else
            {
                Reset();
            }
        }

        public void Set(LocationNote note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.LocationNote);
                Name.Set(note.Name);
                _noteMapPos = note.MapPos;
                MapPosX.Set(note.MapPos != null ? note.MapPos.X.ToString() : "??");
                MapPosY.Set(note.MapPos != null ? note.MapPos.Y.ToString() : "??");
                AvatarContext.Set(note);
            }
            else
            {
                Reset();
            }
        }

        public void Set(RaidLocation note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.RaidLocationNote);
                // Shows the name of the raid location's type.
                Name.Set(note.Type.Name);
                _noteMapPos = note.MapPos;
                MapPosX.Set(note.MapPos != null ? note.MapPos.X.ToString() : "??");
                MapPosY.Set(note.MapPos != null ? note.MapPos.Y.ToString() : "??");
                AvatarContext.Set(note);
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Like Reset, this leaves _noteMapPos unchanged.
        /// </summary>
        public void SetMorgana()
        {
            NoteType.Set((int)Type.UserNote);
            Name.Set(Model.Common.Localization.Localizer.Instance.Localize("common-morgana"));
            MapPosX.Set("??");
            MapPosY.Set("??");
            AvatarContext.SetMorgana();
        }

        /// <summary>
        /// Hardcoded sample values for the fake state; no position is stored, so a click opens the
        /// map only if an earlier Set stored one.
        /// </summary>
        public void SetFake()
        {
            NoteType.Set((int)Type.UserNote);
            Name.Set("Логово пожирателей мозга");
            MapPosX.Set("123");
            MapPosY.Set("321");
            AvatarContext.SetMorgana();
        }

        public void OnLocationClick()
        {
            if (_noteMapPos != null)
            {
                AppViewModel.MainScene.OpenMap(_noteMapPos, GlobalMapContext.GlobalMapStates.Normal);
                // The map is opened before the form is closed.
                AppViewModel.Forms.Close();
            }
        }

        private void Reset()
        {
            // Single "?" coordinates and the "???" name set a reset note apart from a real note
            // that lacks a position, which shows "??".
            NoteType.Set(-1);
            Name.Set("???");
            MapPosX.Set("?");
            MapPosY.Set("?");
            AvatarContext.SetMorgana();
        }
    }
}
