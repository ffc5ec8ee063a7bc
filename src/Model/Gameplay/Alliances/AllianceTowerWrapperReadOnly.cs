/*
 * Read-only view of an alliance's tower data, rebound to the alliance's game data by each
 * UpdateImpl call. Every getter tolerates missing tower data and yields zero or an empty
 * collection. All of them read GameData, so UpdateImpl must have run first. Rebinding also tells
 * the location notes which towers this alliance now owns.
 */
using System.Linq;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Gameplay.Alliances
{
    public abstract class AllianceTowerWrapperReadOnly : IAllianceWrapper
    {
        /// <summary>
        /// Bound by UpdateImpl and null before the first call.
        /// </summary>
        protected AllianceGameData GameData;

        public void UpdateImpl([NotNull] Data.Alliance alliance)
        {
            GameData = UpdatableUtils.MustBeUpdatable<AllianceGameData>(alliance.GameData);
            // Must follow the line above, since OccupiedTowerIds reads GameData.
            AppModel.LocationNotes.UpdateAllianceOwner(OccupiedTowerIds, alliance.Id);
        }

        public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats
        {
            get
            {
                // When stats are present the live dictionary is returned, so edits to it change
                // the stored data; the empty fallback is a new object on each call.
                return GameData.TowerData == null || GameData.TowerData.TowerUserTroopsStats == null
                    ? new Dictionary<long, Dictionary<long, AllianceUserTroopsStats>>()
                    : GameData.TowerData.TowerUserTroopsStats;
            }
        }

        public double OccupiedTeritory
        {
            get { return GameData.TowerData == null ? 0 : GameData.TowerData.OccupiedTeritory; }
        }

        public double OccupiedTeritoryPure
        {
            get { return GameData.TowerData == null ? 0 : GameData.TowerData.OccupiedTeritoryPure; }
        }

        public IEnumerable<long> MembersPermittedToReturnTowerTroops
        {
            get
            {
                return GameData.TowerData == null
                    ? Enumerable.Empty<long>()
                    : GetCollection(GameData.TowerData.MembersPermittedToReturnTowerTroops);
            }
        }

        /// <summary>
        /// A read-only list, empty when there is no tower data.
        /// </summary>
        public ReadOnlyCollection<long> OccupiedTowerIds
        {
            get
            {
                return GameData.TowerData == null || GameData.TowerData.OccupiedTowerIds == null
                    ? new List<long>().AsReadOnly()
                    : GameData.TowerData.OccupiedTowerIds.AsReadOnly();
            }
        }

        /// <summary>
        /// AsReadOnly keeps callers from casting the result back to List and changing it; a null
        /// list reads as empty.
        /// </summary>
        private IEnumerable<T> GetCollection<T>(List<T> collection)
        {
            return collection == null ? Enumerable.Empty<T>() : collection.AsReadOnly();
        }
    }
}
