/*
 * Presents a tower location note as a map item and treats it as changed only when its occupant
 * alliance or tower level differs.
 */
using Assets.Model;
using Assets.Model.Gameplay.Locations.Notes;
using Gameplay = Assets.Model.Gameplay;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class GlobalMapTowerLocationAreaContext : GlobalMapItemContext<LocationNote>
    {
        /// <summary>
        /// Read-only access to the note under a name that states its type.
        /// </summary>
        public LocationNote LocationNote
        {
            get{ return Note; }
        }

        /// <summary>
        /// TowerInfo is read on both notes without a null check, so both need it set.
        /// </summary>
        protected override bool CheckEquals(LocationNote value)
        {
            return base.CheckEquals(value) &&
                Note.OccupantAllianceId == value.OccupantAllianceId &&
                Note.TowerInfo.Level == value.TowerInfo.Level;
        }

        protected override void OnRefresh(Gameplay.UserReadContext user)
        {

        }

        public override void OpenMenu()
        {

        }
    }
}
