using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Controls
{
	/// <summary>
	/// The avatar of a tower location: its level, and a click that offers to show it on the map,
	/// as the mine and raid location avatars do.
	/// </summary>
	public class TowerAvatarContext : SimpleContext
	{
		public readonly IntProperty Level = new IntProperty();

		private LocationNote _locationNote;

		public void Set(LocationNote locationNote)
		{
			if (locationNote == null || locationNote.TowerInfo == null)
				return;
			_locationNote = locationNote;
			Level.Set(locationNote.TowerInfo.Level);
		}

		/// <summary>
		/// From a loaded location: its note is made the way the notes list makes one.
		/// </summary>
		public void Set(Location location)
		{
			if (location == null)
				return;
			var note = new LocationNote();
			note.Update(location);
			Set(note);
		}

		public void OnAvatarClick()
		{
			if (_locationNote == null || _locationNote.MapPos == null)
				return;
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-mineLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
			{
				if (result != DialogResult.Yes)
					return;
				AppViewModel.MainScene.OpenMap(_locationNote.MapPos);
				AppViewModel.Forms.Close();
			});
		}
	}
}
