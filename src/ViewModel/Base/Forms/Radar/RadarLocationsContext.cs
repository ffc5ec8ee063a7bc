/*
 * Builds the filterable list of mine locations for the radar tab. Initialize finds the sector
 * building of type 138 and fills the type and state drop-downs. OnEnabled restores the last filter
 * indices, which are held in static fields shared by every instance, and requests the location
 * list; Refresh is skipped while that request runs. Refresh shows the search radius, saves the
 * current drop-down indices back to the statics and calls RefreshMines. RefreshMines either
 * fetches data for newly occupied locations and waits for the next pass, or rebuilds Collection
 * from sorted, filtered notes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Radar
{
	/// <summary>
	/// Class RadarLocationsContext.
	/// </summary>
	public class RadarLocationsContext : RefreshableContext
	{

		#region Static

		// Can be changed via separate Radar and Radar screen, but shows the same last filter semantic.
		private static int _currentMenuType;
		/// <summary>
		/// Last chosen state filter index, kept static like the type index above so it outlives
		/// this instance.
		/// </summary>
		private static int _currentMenuState;

		#endregion

		#region Fields

		/// <summary>
		/// Set in Initialize; Refresh returns early while it is null.
		/// </summary>
		private UserRef<SceneObject> _sceneObjectRef;

		/// <summary>
		/// Occupied location ids seen by the previous RefreshMines pass; null before the first
		/// pass, so the first pass always builds the list directly.
		/// </summary>
		private List<long> _prevOccupiedLocations;

		public readonly ContextList<LocationItemContext> Collection = new ContextList<LocationItemContext>();
		public readonly StringProperty SearchRadius = new StringProperty();
		public readonly IntProperty FoundCount = new IntProperty();

		public readonly DropDownContext DropDownMenuState = new DropDownContext();
		public readonly DropDownContext DropDownMenuTypes = new DropDownContext();

		public readonly BoolProperty IsLoading = new BoolProperty();

		#endregion


		#region Constructors

		public RadarLocationsContext()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Key for entry 0 of the type drop-down, which CheckResourceType treats as accepting every
		/// mine with a resource type.
		/// </summary>
		protected virtual string AllTypes { get { return "forms-radar-resourceType-all"; } }

		protected virtual int CurrentMenuType { get { return _currentMenuType; } set { _currentMenuType = value; } }

		protected virtual int CurrentMenuState { get { return _currentMenuState; } set { _currentMenuState = value; } }

		#endregion

		#region Methods of prepearing data from model

		/// <summary>
		/// Throws when the sector has no building of type 138, so the form cannot open without it.
		/// </summary>
		protected override void Initialize(UserReadContext user)
		{
			SceneObject radar = user.Sector.GetBuildingByType(138);
			if (radar == null)
				throw new System.NullReferenceException(
					"Radar building os not present on the sector. Cannot open radar form.");
			_sceneObjectRef = new UserRef<SceneObject>(user, radar);

			// Both shared indices go back to 0, the all-entries items, before the drop-downs are
			// filled, so each initialization starts unfiltered.
			CurrentMenuType = CurrentMenuState = 0;

			DropDownMenuTypes.Set(GetMenuTypes(), CurrentMenuType, true, true);
			// The state list depends on the user: a fourth entry is added only for alliance
			// members.
			DropDownMenuState.Set(GetMenuStates(user), CurrentMenuState, true, true);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Update Label about radar coverage after construction.
			Subscriber.Enable(user.Locations.LocationsChanged);

			// Location indicates, that processing is going on, location has finished
			Subscriber.Enable<Unit>(user.Units.OnUnitAdded);

			// When location is captured, but not started to produce
			Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);

			// Occupation status after attack
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			// While GetLocationsCmd runs, nothing is rebuilt; its finish handler clears IsLoading
			// and marks the context dirty so this runs again.
			if (IsLoading || _sceneObjectRef.IsNull)
				return;

			var radar = _sceneObjectRef.Get(user);

			BuildingLevelInfo info = radar.GetBuildingLevelInfo();
			if (info == null)
				return;

			// Without a radius value the label keeps whatever text it already had.
			if (info.MineRadarRadius.HasValue)
				SearchRadius.SetLocalizedValue("forms-radar-rangeValue", info.MineRadarRadius);

			// Storing the indices in the statics lets the next opening, or another instance, start
			// from the same filters.
			CurrentMenuState = DropDownMenuState.Index;
			CurrentMenuType = DropDownMenuTypes.Index;
			RefreshMines(user);
		}

		/// <summary>
		/// Gets the additional states.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <returns>List of strings.</returns>
		protected virtual IEnumerable<string> GetAdditionalStates(UserReadContext user)
		{
			// This entry becomes state index 3, which CheckState handles as same-alliance
			// occupancy.
			if (user.Alliance.UserAllianceId.HasValue)
				yield return "forms-radar-state-occupiedByAllience";
		}

		#endregion

		#region Methods of subscribing for events

		protected override void OnEnabled()
		{
			// A selection marks the context dirty, and Refresh then reads the new index;
			// OnDisabled removes these same handlers.
			DropDownMenuState.OnItemSelected += MarkAsDirty;
			DropDownMenuTypes.OnItemSelected += MarkAsDirty;
			// Pushes the stored static indices into the drop-downs before any refresh reads them.
			SetFilters();

			// The radar's places are asked for when the tab opens (Refresh waits while loading);
			// a user without a map position has none to ask for.
			bool hasMapPos;
			// The read handle is disposed before the command starts; only the map-position check
			// needs it.
			using (var user = AppModel.ReadUserOrUseCurrent())
				hasMapPos = user.MapPos != null;
			if (hasMapPos)
				new GetLocationsCmd()
					.IfStarting(cmd => IsLoading.Set(true))
					.IfFinished(cmd =>
					{
						IsLoading.Set(false);
						MarkAsDirty();
					})
					.Execute();
		}

		protected override void OnDisabled()
		{
			DropDownMenuState.OnItemSelected -= MarkAsDirty;
			DropDownMenuTypes.OnItemSelected -= MarkAsDirty;
		}

		public void Set()
		{
			SetFilters();
			MarkAsDirty();
		}

		protected void RefreshMines(UserReadContext user)
		{
			var occupiedLocationIds = user.Units.FindOccupatedLocationIds();
			// When LocationsHelper.IsEqual reports a change, the list is not rebuilt yet. Data is
			// requested only for ids that are newly occupied, and the finish handler stores the
			// new set and marks the context dirty, so the next pass finds the sets equal and takes
			// the else branch. Example: previous {1, 2}, now {2, 3}: GetOwnLocationsCmd gets [3].
			if (_prevOccupiedLocations != null && !LocationsHelper.IsEqual(_prevOccupiedLocations, occupiedLocationIds))
			{
				List<long> locationsToUpdate = occupiedLocationIds.Except(_prevOccupiedLocations).ToList();
				new GetOwnLocationsCmd(locationsToUpdate).IfFinished(cmd =>
				{
					_prevOccupiedLocations = occupiedLocationIds;
					MarkAsDirty();
				}).Execute();
			}
			else
			{
				SetCollection(user);
				FoundCount.Set(Collection.Count);
				// The else branch also covers the first pass, when no previous set exists.
				_prevOccupiedLocations = occupiedLocationIds;
			}
		}

		/// <summary>
		/// Sets the collection.
		/// </summary>
		/// <param name="user">The user.</param>
		protected virtual void SetCollection(UserReadContext user)
		{
			Collection.Set(user, GetMines(user));
		}

		/// <summary>
		/// Filters the specified note.
		/// </summary>
		/// <param name="note">The note.</param>
		/// <returns><c>true</c> if the note is a static mine, <c>false</c> otherwise.</returns>
		protected virtual bool Filter(LocationNote note)
		{
			// Only static mines are kept; dynamic mines are excluded.
			return note.IsMine && !note.IsDynamicMine;
		}

		protected IEnumerable<LocationItemContext> GetMines(UserReadContext user)
		{
			var units = user.Units.FindInOccupatedLocationUnits();
			var items = AppModel.LocationNotes.GetAvailableMines();
			// The user's own locations come first; within each group, notes are ordered by
			// distance from the user's map position. Example: with neither owned, a at distance 5
			// and b at distance 2, b comes first. Without a map position, notes in the same group
			// compare equal.
			items.Sort((a, b) =>
			{
				// Own locations first
				var aOwned = a.OccupantUserId.HasValue && a.OccupantUserId.Value == user.Id;
				var bOwned = b.OccupantUserId.HasValue && b.OccupantUserId.Value == user.Id;
				// Both owned or both not owned: ordered by distance alone, when the player has a map position.
				if (aOwned && bOwned || !aOwned && !bOwned)
					return user.MapPos == null ? 0 : user.MapPos.GetDistance(a.MapPos).CompareTo(user.MapPos.GetDistance(b.MapPos));
				return aOwned ? -1 : 1;
			});

			// The query is deferred, so the filters read the drop-down indices when Collection.Set
			// enumerates it.
			return items
				.Where(note => Filter(note) && CheckResourceType(note.MineInfo.TypeId) && CheckState(user, note))
				.Select(note => GetLocationContext(user, note, units));
		}

		#endregion

		#region Methods of initializing menus

		private SmartIEnumerable<string> GetMenuTypes()
		{
			return new[]
			{
				AllTypes,
				"forms-radar-resourceType-uranium",
				"forms-radar-resourceType-titanite",
				"forms-radar-resourceType-money",
				"forms-radar-resourceType-goldMoney",
				"forms-radar-resourceType-biochips"
			};
		}

		private SmartIEnumerable<string> GetMenuStates(UserReadContext user)
		{
			var result = new List<string>
			{
				"forms-radar-state-all",
				"forms-radar-state-free",
				"forms-radar-state-occupied"
			};
			result.AddRange(GetAdditionalStates(user));
			return result;
		}

		#endregion

		#region Auxilary methods

		private void SetFilters()
		{
			DropDownMenuState.Index = CurrentMenuState;
			DropDownMenuTypes.Index = CurrentMenuType;
		}

		private bool CheckResourceType(int typeId)
		{
			// Mine types without a resource type are dropped under every filter, including index
			// 0.
			var type = StaticData.Current.MineData.GetMineType(typeId).ResourceType;
			if (!type.HasValue)
				return false;

			// Cases follow the order of GetMenuTypes; an index past the list matches nothing.
			switch (DropDownMenuTypes.Index)
			{
			case 0:
				return true;
			case 1:
				return type == ResourceTypeId.Uranium;
			case 2:
				return type == ResourceTypeId.Titanite;
			case 3:
				return type == ResourceTypeId.Money;
			case 4:
				return type == ResourceTypeId.GoldMoney;
			case 5:
				return type == ResourceTypeId.Biochips;
			default:
				return false;
			}
		}

		private bool CheckState(UserReadContext user, LocationNote note)
		{
			// Cases follow the order of GetMenuStates, where index 3 exists only for alliance
			// members.
			switch (DropDownMenuState.Index)
			{
			case 0:
				return true;
			case 1:
				return !note.OccupantUserId.HasValue;
			case 2:
				return note.OccupantUserId.HasValue;
			case 3:
				// Occupant and user must both have an alliance id, and the ids must be equal.
				// Example: user in alliance 7, occupant's note in alliance 7 gives true; an
				// occupant with no alliance gives false.
				if (note.OccupantUserId.HasValue && user.Alliance.UserAllianceId.HasValue)
				{
					var userNote = AppModel.UserNotes[note.OccupantUserId.Value];
                    return user.Alliance.UserAllianceId.GetValueOrDefault() == userNote.AllianceId.GetValueOrDefault()
                        && user.Alliance.UserAllianceId.HasValue == userNote.AllianceId.HasValue;
				}
				return false;
			default:
				return false;
			}
		}

		private static LocationItemContext GetLocationContext(UserReadContext user, LocationNote note,
			IDictionary<long, Unit> ocuppedtedUnits)
		{
			var location = user.Locations[note.Id];
			// A note whose location the user lacks, or which no occupying unit holds, is shown
			// from the note alone; otherwise the item is built from the Location and opens the
			// occupying unit.
			if (location == null || !ocuppedtedUnits.ContainsKey(location.Id))
				return ContextUtils.Make<LocationItemContext, LocationNote>(user, note);

			return ContextUtils.Make<LocationItemContext, Location>(user, location).SetUnitIdToOpen(ocuppedtedUnits[location.Id].UnitId);
		}

		#endregion
	}
}
