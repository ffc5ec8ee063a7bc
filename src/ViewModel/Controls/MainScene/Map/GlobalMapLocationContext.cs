/*
 * Shows a location note from the map answer as a mine on the global map. Each refresh moves it to
 * the note's position, and after a note change it rebuilds the display data from the mine type in
 * static data. OpenMenu hands the note to the location menu popup.
 */
using System.Globalization;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	public class GlobalMapLocationContext : GlobalMapItemContext<LocationNote>
	{
		public readonly Property<LocationView> View = new Property<LocationView>();
		public readonly IntProperty MineTypeIndex = new IntProperty();

        public GlobalMapLocationContext()
        {

        }

        public bool IsDynamicMine
        {
            get { return Note != null && Note.IsDynamicMine; }
        }

        protected override void OnRefresh(UserReadContext user)
        {
            Position.Set(Note.MapPos);

            if (!NoteChanged)
                return;

            // If the mine type is unknown, the earlier View and MineTypeIndex stay as they are.
            MineType mineType = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);

            if (mineType == null)
                return;

            View.Set(new LocationView
            {
                Kind = mineType.Kind,
                LocationName = Note.Name,
                Level = mineType.Level.ToString(CultureInfo.InvariantCulture),
                MapPos = string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), Note.MapPos.X, Localizer.Instance.Localize("forms-common-mapPosY"), Note.MapPos.Y)
            });

            // Biochips mines leave MineTypeIndex at its previous value.
            if (mineType.Kind != MineKindId.Biochips)
            {
                MineTypeIndex.Set((int)mineType.Kind);
            }
		}

		public override void OpenMenu()
		{
			AppViewModel.Popups.Open(PopupType.GlobalMapLocationMenuPopup, Note);
		}

		public class LocationView
		{
			public MineKindId Kind;
			public string LocationName;
			public string Level;
			public string MapPos;
		}
	}
}
