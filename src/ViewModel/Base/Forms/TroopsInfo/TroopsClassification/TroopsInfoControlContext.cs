/*
 * Drives the troops info panel: it stores the filter settings and rebuilds the header, troop list
 * and parameter summary from one filtered troop set. Both Set overloads only store input and call
 * MarkAsDirty; the actual work is in Refresh. Unit and troop change events are subscribed so that
 * changes in the user's data also reach the panel. LoadLocations runs a radar locations command
 * and marks the panel dirty again when it succeeds.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using TroopsFilterSettings = Assets.Model.Base.Gameplay.Troops.TroopsFilterHelper.FilterSettings;


namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoControlContext : RefreshableContext, ISettableContext<TroopsInfoControlContext.Data>
    {
        public struct Data
        {
            public TroopsFilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            public TroopsUsageType TroopsUsageType;
            public TroopsOrderId OrderId;
        }

        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly TroopsContext Troops = new TroopsContext();
        public readonly TroopsInfoHeaderContext Header = new TroopsInfoHeaderContext();
        public readonly TroopsInfoParametersContext TroopsParameters = new TroopsInfoParametersContext();

        private TroopsFilterHelper.Filter _filter;
        private Data _data;

        public int TotalTroopsAmount { get; private set; }
        public Dictionary<int, long> FilteredTroops { get; private set; }

        public void Set(Data data)
        {
            _data = data;
            _filter = data.Filter;
            MarkAsDirty();
        }

        /// <summary>
        /// Changes only the filter and keeps the settings, usage type and order from the last
        /// Set(Data).
        /// </summary>
        public void Set(TroopsFilterHelper.Filter filter)
        {
            _filter = filter;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Unit additions, removals and state changes, and troop changes, can all alter the
            // filtered troop set.
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The header gets LoadLocations as a callback, so it can start the radar request
            // itself.
            Header.Set(user, new TroopsInfoHeaderContext.Params
            {
                TroopsData = _data.FilterSettings,
                OrderId = _data.OrderId,
                LoadLocations = LoadLocations,
                FilterCategory = _filter.CategoryFilter
            });
            // The troop list and the parameters are both built from this one filtered dictionary,
            // and it is kept in FilteredTroops for callers to read.
            FilteredTroops = TroopsFilterHelper.GetFilteredTroops(user, _filter.CategoryFilter, _data.FilterSettings);
            TotalTroopsAmount = TroopsParametersHelper.GetTotalTroopsAmount(FilteredTroops);
            // The owner type follows from the category filter and the owner in the filter
            // settings; the list and the parameters both use it.
            var ownerType = UnitHelper.GetTroopsOwnerType(_filter.CategoryFilter, _data.FilterSettings.OwnerId);
            Troops.Set(user, FilteredTroops, _filter, ownerType, null, _data.TroopsUsageType);
            TroopsParameters.Set(user, FilteredTroops, _filter.CategoryFilter, ownerType);
        }

        protected void LoadLocations()
        {
            var cmd = new GetRadarLocationsCmd();
            // IsLoading is true while the command runs and is cleared when it finishes. Only a
            // successful result marks the panel dirty, so it rebuilds with the new locations.
            cmd.IfStarting(x => IsLoading.Set(true))
                .IfOk(x => MarkAsDirty())
                .IfFinished(x => IsLoading.Set(false))
                .Execute();
        }
    }
}
