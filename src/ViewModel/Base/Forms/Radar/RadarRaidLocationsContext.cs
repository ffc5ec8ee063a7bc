/*
 * Builds the radar's raid location list with a level sort-order drop-down and a kind filter of
 * all, attack or defence. Initialize finds the sector building of type 138, fills both drop-downs
 * with decreasing order preselected, and hooks their selections to MarkAsDirty. Refresh reads the
 * indices, flips ResetVloc when a filter changed, rebuilds Collection, and updates the counts and
 * the black market extra-location flags. While no raid location exists, normalized ticks update
 * the time text until locations appear, then trigger a rebuild. ClickAddMoreLocations opens a
 * buy-and-use popup listing every additional raid location item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Raids;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.ViewModel.Forms.Radar;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;

namespace Assets.ViewModel.Base.Forms.Radar
{
	/// <summary>
	/// Class RadarRaidLocationsContext.
	/// </summary>
	public class RadarRaidLocationsContext : RefreshableContext
	{
		#region Nested Types

		/// <summary>
		/// Enum States
		/// </summary>
		private enum States
		{
			/// <summary>
			/// Compared with the state drop-down index, so these values must follow the order of
			/// _states.
			/// </summary>
			Increase = 0,
			Decrease = 1
		}

		/// <summary>
		/// Enum Types
		/// </summary>
		private enum Types
		{
			/// <summary>
			/// The type drop-down index is cast to this enum, so the order must match _types.
			/// </summary>
			All,
			Attack,
			Deffence
		}

		#endregion

		#region Fields

		private UserRef<SceneObject> _sceneObjectRef;

		public readonly ContextList<RaidLocationContext> Collection = new ContextList<RaidLocationContext>();

		public readonly StringProperty SearchRadius = new StringProperty();
		public readonly IntProperty FoundCount = new IntProperty();
		public readonly IntProperty FilteredCount = new IntProperty();

		public readonly BoolProperty UpdateLocationsTimeVisibility = new BoolProperty();
		public readonly BoolProperty AdditionalRaidLocationsEnabled = new BoolProperty();
		/// <summary>
		/// Inverted rather than set, so each filter change or ResetCamera call changes its value.
		/// </summary>
		public readonly BoolProperty ResetVloc = new BoolProperty();
        public readonly BoolProperty HasAnyLocations = new BoolProperty();
		public readonly BoolProperty HasAdditionalRaidLocationItems = new BoolProperty();

		public readonly DropDownContext DropDownMenuState = new DropDownContext();
		public readonly DropDownContext DropDownMenuTypes = new DropDownContext();
		public readonly StringProperty Time = new StringProperty();

        private readonly string[] _states =
	    {
	        "forms-radarForm-raidLocations-filters-increase",
	        "forms-radarForm-raidLocations-filters-decrease",
	    };

        private readonly string[] _types =
	    {
	        "forms-radarForm-raidLocations-filters-all",
	        "forms-radarForm-raidLocations-filters-attack",
	        "forms-radarForm-raidLocations-filters-deffence",
	    };

        /// <summary>
        /// Indices seen by the last Refresh; comparing them with the drop-downs detects a filter
        /// change.
        /// </summary>
        private int _menuTypesIndex;
        private int _menuStatesIndex;

        #endregion

        #region Methods of prepearing data from model

        public RadarRaidLocationsContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			var radar = user.Sector.GetBuildingByType(138);
			if (radar == null)
				throw new NullReferenceException(
					"Radar building os not present on the sector. Cannot open radar form.");
			_sceneObjectRef = new UserRef<SceneObject>(user, radar);

			_menuTypesIndex = 0;
			// Index 1 is Decrease, so the highest levels are listed first by default.
			_menuStatesIndex = 1;

            DropDownMenuState.Set(_states, _menuStatesIndex, true, false);
            DropDownMenuTypes.Set(_types, _menuTypesIndex, true, false);
            
            // Any selection marks the context dirty, so Refresh re-reads both indices.
            DropDownMenuTypes.OnItemSelected += MarkAsDirty;
			DropDownMenuState.OnItemSelected += MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Raids.LocationsChanged);
			Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged);

		    // Black market item changes are followed only when the feature is on.
		    if (AppModel.Settings.Features.AdditionalRaidLocationsEnabled)
		        Subscriber.Enable(user.BlackMarket.ItemsChanged);

		    // When raid locations already exist, no normalized tick is needed.
		    if (LocationsHelper.CheckRaidLocationExistance(user))
				return;

			Subscriber.EnableOnNormalized();
		}

	    #endregion

		#region Methods of subscribing for events

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// The time text is refreshed on every tick while the subscription is active.
			Time.Set(FormatHelper.GetDateTimeString(LocationsHelper.GetTimeLeftToNextday(user), DateFormatModes.Full,
				false, false, false, false));

			// Once locations exist, the tick stops and the list is rebuilt.
			if (!LocationsHelper.CheckRaidLocationExistance(user)) return;
			Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		/// <summary>
		/// Refreshes the specified user.
		/// </summary>
		/// <param name="user">The user.</param>
		protected override void Refresh(UserReadContext user)
		{
			if (_sceneObjectRef.IsNull) return;

		    // The old indices are compared before being overwritten.
		    if (_menuTypesIndex != DropDownMenuTypes.Index || _menuStatesIndex != DropDownMenuState.Index)
		        ResetVloc.Set(!ResetVloc.Value);
			_menuTypesIndex = DropDownMenuTypes.Index;
			_menuStatesIndex = DropDownMenuState.Index;

			var radar = _sceneObjectRef.Get(user);

			var info = radar.GetBuildingLevelInfo();
			if (info == null)
				return;

			// A missing radius is shown as 0.
			SearchRadius.SetLocalizedValue("forms-radar-rangeValue", info.MineRadarRadius ?? 0);
			int foundCount;
			// foundCount is already set when GetLocations returns, because the count is taken
			// eagerly.
			Collection.Set(GetLocations(user, out foundCount), l => new RaidLocationContext().Set(user, l));

			// FoundCount counts every available location, FilteredCount only those passing the
			// kind filter. Example: 10 available, 4 attacking, Attack chosen: 10 and 4.
			FoundCount.Set(foundCount);
			FilteredCount.Set(Collection.Count);

			HasAnyLocations.Set(user.Raids.Locations != null && user.Raids.Locations.Any(l => LocationsHelper.IsAvailable(l)));
			// Shown only when no location is available and the user has a map position.
			UpdateLocationsTimeVisibility.Set(!HasAnyLocations && user.MapPos != null);
            AdditionalRaidLocationsEnabled.Set(AppModel.Settings.Features.AdditionalRaidLocationsEnabled && BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user));

            var hasItems = false;
		    // Only the user's own items count toward HasAdditionalRaidLocationItems.
		    if (AdditionalRaidLocationsEnabled)
		    {
                var items = BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
		        hasItems = items != null && items.Any();
		    }
		    HasAdditionalRaidLocationItems.Set(hasItems);
		}

		private IEnumerable<RaidLocation> GetLocations(UserReadContext user, out int foundCount)
		{
			foundCount = 0;

			if (user.Raids.Locations == null)
				return Enumerable.Empty<RaidLocation>();

			// check if actual
			var available = user.Raids.Locations.Where(LocationsHelper.IsAvailable);

			// filters
			var type = (Types) DropDownMenuTypes.Index;

			// Count enumerates the available locations once; the returned query enumerates them
			// again later.
			foundCount = available.Count();
			return
				GetSortedLocations(available)
					.Where(l => IsAvailableByType(l, type));
		}

		#endregion

		#region Extra methods

		private IEnumerable<RaidLocation> GetSortedLocations(IEnumerable<RaidLocation> locations)
		{
			if (locations == null) return Enumerable.Empty<RaidLocation>();
			// Locations with story info come first, then by signed level. Example: levels 3 and 7
			// under Decrease give keys -3 and -7, so 7 comes first.
			return locations.OrderBy(l => SortByStoryInfo(l)).ThenBy(l => SortByLevel(l));
		}

		private static int SortByStoryInfo(RaidLocation location)
		{
			return location != null && location.StoryInfo != null
				? 0
				: 1;
		}

		private int SortByLevel(RaidLocation location)
		{
			// Reads the drop-down when the sort runs, not when the query is built.
			return location.Level * (DropDownMenuState.Index == (int) States.Increase ? 1 : -1);
		}

		private static bool IsAvailableByType(RaidLocation location, Types raidLocationaType)
		{
			if (location == null)
				return false;

			// All, or any other value, lets the location through.
			switch (raidLocationaType)
			{
				case Types.Attack:
					return location.KindId == RaidLocationKindId.Attacking;
				case Types.Deffence:
					return location.KindId == RaidLocationKindId.Defensive;
			}
			return true;
		}

		public void ResetCamera()
		{
			ResetVloc.Set(!ResetVloc);
		}

		public void ClickAddMoreLocations()
		{
			IEnumerable<BlackMarketItemBaseContext.Parameters> allItems;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
					return;

				// All items, not only owned ones, are offered in the popup.
				allItems = BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.AllItems);
			}

            var state = new BuyAndUseItemContext.BlackMarketItemState<BlackMarketAdditionalRobberyItemContext>()
            {
                Items = allItems,
                Header = Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-title"),
                Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-description")
            };

			AppViewModel.Popups.Open(PopupType.BlackMarketAdditionalRobberyItemBuyAndUse, state);
		}
		#endregion
	}
}
