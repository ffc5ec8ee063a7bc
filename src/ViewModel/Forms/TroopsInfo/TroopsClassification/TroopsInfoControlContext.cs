/*
 * Drives the troops info panel. Set stores the filter settings and the order, then marks the
 * context dirty so the next Refresh rebuilds everything. Refresh fills the header for the target
 * and fetches the troops that match the category filter. It then totals them, hands them to the
 * Troops child context and raises OnFinishRefresh. Unit and troop change events are enabled on the
 * Subscriber. When a location note is not known yet, a radar locations command is sent, and a
 * successful reply marks the context dirty again.
 */
using System;
using System.Collections.Generic;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using UnitHelper = Assets.ViewModel.Base.Common.Misc.UnitHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoControlContext : RefreshableContext, ISettableContext<TroopsInfoControlContext.Data>
    {
        public int TotalTroopsAmount { get; private set; }

        /// <summary>
        /// Null until the first Refresh. CheckTroopsExistance uses this to report an unknown state,
        /// and RemoveTroops needs it to be set.
        /// </summary>
        private Dictionary<int, long> _filteredTroops;

        public event Action<int> OnFinishRefresh;
        

        public readonly TroopsContext Troops = new TroopsContext();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly BoolProperty IsMineLocation = new BoolProperty();
        public readonly StringProperty OwnerText = new StringProperty();
        public readonly BoolProperty OwnerTextVisibility = new BoolProperty();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
        public readonly IntProperty LocationAvatarId = new IntProperty();
        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        private TroopsFilterHelper.Filter _filter;
        private long? _targetId;
        private long? _unitId;
        private Unit _unit;
        private TroopsOrderId _orderId;
        private MapObjectTypeId _mapObjectTypeId;
        private bool _isEmitter;
        private TroopsUsageType _troopsUsageType;
        private long? _ownerId;
        private TroopsFilterHelper.FilterSettings _filterSettings;

        public void Set(Data data)
        {
            _filterSettings = data.FilterSettings;
            _filter = data.Filter;
            _unitId = data.FilterSettings.UnitId;
            _targetId = data.FilterSettings.TargetId;
            _mapObjectTypeId = data.FilterSettings.MapObjTypeId;
            _orderId = data.OrderId;
            _isEmitter = data.IsEmitter;
            _ownerId = data.FilterSettings.OwnerId;
            _troopsUsageType = data.TroopsUsageType;
            // The kind filter and the usage type go to the Troops child right away. Everything
            // else waits for Refresh.
            Troops.SetFilter(_filter.KindIdfilter, _troopsUsageType);
            MarkAsDirty();
        }

        /// <summary>
        /// Changes only the filter and keeps the settings, target and order from the last
        /// Set(Data).
        /// </summary>
        public void Set(TroopsFilterHelper.Filter filter)
        {
            _filter = filter;
            MarkAsDirty();
        }

	    protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Cleared at the start of every refresh, including the one that follows a successful
            // radar command.
            IsLoading.Set(false);

            // Without a target id, the header keeps whatever it showed before.
            if (_targetId != null)
            {
                // The header shows the owner instead of the target for an emitter, or for an info
                // view filtered to allied units, but only when an owner id is known. Example: an
                // emitter with target 7 and owner 42 gives id 42, and the same emitter without an
                // owner gives 7.
                var realId = (_isEmitter || (_troopsUsageType == TroopsUsageType.Info && _filter.CategoryFilter == TroopsFilterCategories.AllyUnit)) && _ownerId != null ? (long)_ownerId : (long)_targetId;
                // Only the emitter-with-owner case forces UserOrLocation. The allied-unit case
                // uses the owner id but keeps the stored map object type.
                var mapobjtypeId = _isEmitter && _ownerId != null ? MapObjectTypeId.UserOrLocation : _mapObjectTypeId;
                
                SetHeaderInfo(user, mapobjtypeId, realId );
            }
            // The filtered map is kept in the field so that CheckTroopsExistance and RemoveTroops
            // can use it after the refresh.
            _filteredTroops = TroopsFilterHelper.GetFilteredTroops(user, _filter.CategoryFilter, _filterSettings);
            TotalTroopsAmount = user.Troops.GetTroopsAmount(_filteredTroops);
            // Any owner id other than the current user's marks the troops as foreign.
            var ownerType = _ownerId == AppModel.UserId ? TroopsOwnerType.Own : TroopsOwnerType.Foreigh;
            // The last flag is true only when the kind filter is Recon.
            Troops.Set(user, _filteredTroops, _filter.CategoryFilter, ownerType, _filter.KindIdfilter == TroopsKindId.Recon, null);
            // When no unit id is stored or no unit is found, the order index below comes from the
            // stored order id.
            _unit = _unitId != null ? user.Units.GetUnit((long) _unitId) : null;
            TroopsOrderIdIndex.Set((int)(_unit != null
                ? UnitHelper.GetUnitOrderIdIndex(_unit)
                : UnitHelper.GetOrderIdIndex(_orderId)));

            if (OnFinishRefresh != null)
            {
                // Listeners receive the troops total.
                OnFinishRefresh.Invoke(TotalTroopsAmount);
            }
        }

        public void UnselectAllTroops()
        {
        }

        public string GetHeaderTitle(bool isEmitter, Unit unit)
        {
            return TroopsLocalizationHelper.GetTroopsInfoTitle(_filter.CategoryFilter, unit, _targetId, isEmitter);
        }

        public bool? CheckTroopsExistance()
        {
            // Has three states: null before any refresh, otherwise whether the Troops child holds
            // any troops.
            return _filteredTroops == null ? (bool?)null : !Troops.IsEmpty;
        }

        public void RemoveTroops()
        {
            // Requires an earlier Refresh. The next Refresh replaces this map anyway.
            _filteredTroops.Clear();
        }

        protected void LoadLocations()
        {
            // IsLoading stays on while the command runs. A successful result marks the context
            // dirty, so Refresh looks the location up again, and Refresh itself clears IsLoading.
            new GetRadarLocationsCmd()
                .IfStarting(cmd => IsLoading.Set(true))
                .IfOk(cmd => MarkAsDirty())
                .IfFinished(cmd => IsLoading.Set(false))
                .Execute();
        }

        private void SetHeaderInfo(UserReadContext user, MapObjectTypeId mapObjTypeId, long id)
        {
            var name = string.Empty;
            MapPos pos = null;
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    // A negative id stands for a location note keyed by its absolute value. For
                    // example, -15 reads note 15.
                    if (id < 0)
                    {
                        var loc = AppModel.LocationNotes[Math.Abs(id)];
                        if (loc == null)
                        {
                            // Returns before any header field is set, so the header stays
                            // unchanged until a later refresh after a successful load.
                            LoadLocations();
                            return;
                        }
                        name = loc.Name;
                        pos = loc.MapPos;
                        AvatarContext.Set(loc);
                    }
                    else
                    {
                        var userNote = AppModel.UserNotes[id];
                        // An unknown user note leaves the header unchanged and triggers no load.
                        if (userNote == null) return;
                        OwnerText.Set(TroopsInfoHelper.SetOwnerText(_ownerId));
                        name = userNote.SectorName;
                        pos = userNote.MapPos;
                        AvatarContext.Set(userNote);
                    }
                    break;
                case MapObjectTypeId.RaidLocation:
                    var raid = user.Raids[id];
                    if (raid == null) return;
                    name = raid.Type.Name;
                    pos = raid.MapPos;
                    AvatarContext.Set(raid);
                    break;
            }
            // Any other map object type falls through to here with an empty name and an unknown
            // position.
            Name.Set(name);
            // The inner Format builds the text. The outer call has no arguments and the text has
            // no braces, so the text passes through unchanged. A missing position shows question
            // marks.
            MapPos.Set(string.Format(pos != null ? string.Format("x: {0}; y: {1}", pos.X, pos.Y) : "x: ??; y: ??", new object[0]));
            // Negative location ids and raids count as the player's own, and user notes do not.
            IsMineLocation.Set(id < 0 || mapObjTypeId == MapObjectTypeId.RaidLocation);            
            OwnerTextVisibility.Set(_troopsUsageType == TroopsUsageType.Info);
        }

        public struct Data
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            public TroopsUsageType TroopsUsageType;
            public bool IsEmitter;
            public TroopsOrderId OrderId;
        }
    }
}
