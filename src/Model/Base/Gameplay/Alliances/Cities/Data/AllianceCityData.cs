/*
 * Holds the alliance city's state as serialized in short JSON keys, and lets the city's resources
 * be changed with a history entry for each change. Update overwrites every field with the values
 * of another instance. The list and dictionaries are taken by reference, so later changes to the
 * source show up here. The extension methods send both adding and subtracting through one private
 * Add, which creates Resources and ResourcesHistory the first time they are needed.
 */
using System.Collections.Generic;
using Assets.Serialization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityData: IUpdatable<AllianceCityData>
    {
        [JsonAttribute("i")]
        public long? AllianceCityId;
        [JsonAttribute("p")]
        public CityPermissions Permissions;
        [JsonAttribute("s")]
        public AllianceResources Resources;
        [JsonAttribute("t")]
        public AllianceResourcesHistory ResourcesHistory;
        [JsonAttribute("u")]
        public List<long> PermittedUserIds;
        [JsonAttribute("d")]
        public Dictionary<int, int> EnemyDowngrades;
        [JsonAttribute("g")]
        public bool AllianceCityUpgrading;

        /// <summary>
        /// A new instance starts with empty collections and the Rename permission, so those fields
        /// are not null before the first Update.
        /// </summary>
        public AllianceCityData()
        {
            EnemyDowngrades = new Dictionary<int, int>();
            PermittedUserIds = new List<long>();
            Permissions = CityPermissions.Rename;
        }

        public void Update(UserEditContext user, AllianceCityData other)
        {
            // Plain assignment is used, so a null in the other instance replaces the value here,
            // including the collections set up by the constructor.
            AllianceCityId = other.AllianceCityId;
            Permissions = other.Permissions;
            Resources = other.Resources;
            ResourcesHistory = other.ResourcesHistory;
            PermittedUserIds = other.PermittedUserIds;
            EnemyDowngrades = other.EnemyDowngrades;
            AllianceCityUpgrading = other.AllianceCityUpgrading;
        }

        public int CalcHash() { return 0; }
    }

    public static class AllianceCitiesDataExtensions
    {
        public static AllianceResourcesHistory.Item AddResources(this AllianceCityData data, AllianceResources resources)
        {
            return Add(data, resources);
        }

        public static AllianceResourcesHistory.Item SubstractResources(this AllianceCityData data, AllianceResources resources)
        {
            // Subtracting is adding resources.Sign(-1), so both directions go through the same
            // path and are logged alike.
            return Add(data, resources.Sign(-1));
        }

        private static AllianceResourcesHistory.Item Add(this AllianceCityData data, AllianceResources resources)
        {
            // An empty change creates nothing and returns null, so callers must allow for a null
            // history item.
            if (resources.IsEmpty())
                return null;

            if (data.Resources == null)
                data.Resources = new AllianceResources();
            if (data.ResourcesHistory == null)
                data.ResourcesHistory = new AllianceResourcesHistory();

            // The total and the history are updated together. The returned item is the entry just
            // logged for this change.
            data.Resources += resources;
            return data.ResourcesHistory.Add(resources);
        }
    }
}
