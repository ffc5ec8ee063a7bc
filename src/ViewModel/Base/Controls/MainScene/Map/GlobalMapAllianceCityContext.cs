/*
 * Map marker for an alliance city location note. It reacts to changes of its own note and of the
 * user's alliance and alliance city. On refresh it reloads the note and, if it is a city, pushes
 * its fire, novice dome, image index, position and level to the bound properties. While enabled it
 * also follows the global map mode to flag towers mode. The mode handler is added in OnEnabled and
 * removed in OnDisabled, and the removal is guarded by the main scene's initialization.
 */
using Assets.ViewModel.Controls.MainScene.Map;
namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Locations.Notes;
	using Assets.Model.Gameplay.Locations.Notes;
	using Assets.ViewModel.Base.Common;
	using Assets.ViewModel.Common;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

	/// <summary>
	/// The global map alliance city context.
	/// </summary>
	public class GlobalMapAllianceCityContext : GlobalMapItemContext<LocationNote>
	{
		/// <summary>
		/// The global map image property.
		/// </summary>
		public readonly IntProperty GlobalMapImageProperty = new IntProperty();

		public readonly BoolProperty IsTowersMode = new BoolProperty();

		/// <summary>
		/// The level.
		/// </summary>
		public readonly IntProperty Level = new IntProperty();

		public readonly BoolProperty ShowNoviceDome = new BoolProperty();

		public readonly BoolProperty FireEnabled = new BoolProperty();

		public readonly BoolProperty IsEnabled = new BoolProperty();

		#region overrides

		public override void OpenMenu()
		{
			AppViewModel.Popups.Open(PopupType.GlobalMapAllianceCityMenuPopup, this.Note);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// The predicate ignores change events for other notes, so only this marker's note
			// triggers an update here.
			Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => this.NoteId == id);
			Subscriber.Enable(user.Alliance.OnChanged);
			Subscriber.Enable(user.Alliance.City.OnChanged);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			// Towers mode is updated before the note checks, so it stays current even when the
			// early return below skips the rest.
			this.GlobalMapStateOnChange();
			this.Note = AppModel.LocationNotes[this.NoteId];
			// A missing or non-city note returns early and leaves the previously set values in
			// place.
			if (Note == null || !Note.IsCity) return;

			this.FireEnabled.Set(AppModel.LocationNotes.IsAllianceCityInDowngradeBlockingPeriod(Note));
			this.ShowNoviceDome.Set(AppModel.LocationNotes.IsAllianceCityUnderNoviceProtection(Note));
			// Index into the map images, chosen by AllianceCityHelper from the city's state.
			this.GlobalMapImageProperty.Set(AllianceCityHelper.GetCityStateIndex(Note));
			this.Position.Set(Note.MapPos);
			this.Level.Set(Note.CityInfo.Level);
		}

		protected override void OnEnabled()
		{
			this.IsEnabled.Set(true);
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += this.GlobalMapStateOnChange;
		}

		protected override void OnDisabled()
		{
			// Fire is cleared on disable, but the other properties keep their last values.
			this.FireEnabled.Set(false);
			this.IsEnabled.Set(false);

			// Unsubscribing reaches into the main scene's context, so it is skipped when the main
			// scene is not initialized.
			if (AppViewModel.MainScene.IsInitialized)
				AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= this.GlobalMapStateOnChange;
		}

		private void GlobalMapStateOnChange()
		{
			this.IsTowersMode.Set(AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode == GlobalMapContext.GlobalMapStates.Towers);
		}

		#endregion
	}
}
