/*
 * Shows an alliance city's level and avatar from a location note, and on click offers to jump to
 * that city on the global map. Set ignores notes that are not cities, or any call made while
 * alliance city data is missing, keeping the previous note and values. OnAvatarClick only warns
 * when the note is finalized. Otherwise it asks Yes or No and, on Yes, opens the map at the note's
 * position in the normal state and closes the forms.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class AllianceCityAvatarContext : SimpleContext
	{
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();

		private LocationNote _locationNote;

		public void Set(LocationNote locationNote)
		{
			// On rejection nothing changes, so an earlier city stays displayed.
			if (locationNote == null || !locationNote.IsCity || StaticData.Current.AllianceCityData == null) return;
			_locationNote = locationNote;
			// The avatar index comes from the city state for the current level.
			AvatarIndex.Set(StaticData.Current.AllianceCityData.GetCityStateByLevel(locationNote.CityInfo.Level));
			Level.Set(locationNote.CityInfo.Level);
		}

		public void OnAvatarClick()
		{
			if (_locationNote == null)
			{
				return;
			}

			// A finalized note only gets an OK message and never leads to the map.
			if (_locationNote.Finalized)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMap-warning-allianceDeleted"), DialogResult.Ok, true);
				return;
			}

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
			{
				// Any answer other than Yes does nothing. _locationNote is read when the answer
				// arrives, so a Set made in between changes the target.
				if (result != DialogResult.Yes) return;
				AppViewModel.MainScene.OpenMap(_locationNote.MapPos, GlobalMapContext.GlobalMapStates.Normal);
				AppViewModel.Forms.Close();
			});
		}
	}
}
