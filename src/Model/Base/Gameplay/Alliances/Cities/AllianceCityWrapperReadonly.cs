/*
 * Gives a read-only view of the user's alliance city, covering its name, level, position, upgrade
 * timing, resources, permissions and units. This data comes from the user's alliance data, the
 * alliance game data stored by UpdateImpl and the city location. Most getters check
 * HasAllianceCity first, which needs an alliance id, alliance data with a city id and a location
 * marked as an alliance city; when it fails they return zero, null or a new empty collection. The
 * constructor creates the technology wrapper, and UpdateImpl passes each alliance to it before
 * queuing OnChanged.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities {
    public abstract class AllianceCityWrapperReadonly : IAllianceWrapper {
        public AllianceObjBuyable Buyable = new AllianceObjBuyable();
        
        protected UserWrapper User;
        protected Location AllianceCity;
        
        protected AllianceGameData Alliance;
        protected UserAllianceData UserAllianceData;
        protected Dictionary<long, AllianceUserTroopsStats> CityUserTroopsStats;
        public readonly UserEvent OnChanged = new UserEvent("AllianceCity.OnChanged");
        
        protected AllianceCityWrapperReadonly(User user, UserWrapper userWrapper) {
            User = userWrapper;
            UserAllianceData = user.GameData.AllianceData.MustBeUpdatable();
            // Technology is typed as the read-only base but holds an AllianceCityTechnologyWrapper
            // built from the same user data.
            Technology = new AllianceCityTechnologyWrapper(user, userWrapper);
        }

        public void UpdateImpl(Alliance alliance) {
            this.Alliance = alliance.GameData.MustBeUpdatable();
            ((IAllianceWrapper)Technology).UpdateImpl(alliance);
            // OnChanged is queued only after the technology wrapper has the new alliance, so
            // handlers read bonuses against it.
            OnChanged.Enqueue();
        }
        
        public bool HasPermission(CityPermissions permissions) {
            if(!HasAllianceCity) return false;
            // Every requested flag must be set: asking for two flags when the city grants only one
            // returns false.
            return (Alliance.AllianceCityData.Permissions & permissions) == permissions;
        }

        public bool HasCityPermissions() {
            if(!HasAllianceCity) return false;
            if(User.Alliance.IsAllianceLead) return true;
            
            // Uses the alliance's own rank table when it has permission data, otherwise the static
            // default table; the alliance lead skips this lookup and passes whenever a city
            // exists.
            var permissions = Alliance.PermissionData == null ? StaticData.Current.AllianceData.PermissionByRank : Alliance.PermissionData.PermissionByRank;
            if(permissions == null) return false;
            
            var rank = User.Alliance.UserRankId;
            if(rank == null) return false;
            
            AlliancePermissionType rankPermission;
            var hasPermissions = permissions.TryGetValue(rank.Value, out rankPermission);
            if(!hasPermissions) return false;
            
            // Passes when the user's rank entry has the AllianceCity bit set; a rank missing from
            // the table fails.
            return (rankPermission & AlliancePermissionType.AllianceCity) > 0;
        }
        
        public List<Unit> GetUnits() {
            if(!HasAllianceCity) return new List<Unit>();
            // Returns the city's own unit list, not a copy.
            return AllianceCity.GameData.WorldData.Units;
        }
        
        public AllianceCityTechnologyWrapperReadonly Technology { get; private set; }
        
        protected bool HasAlliance { get {
            return UserAllianceData != null && UserAllianceData.AllianceId != null && Alliance != null;
        }}
        
        public bool HasAllianceCity { get {
            if(!HasAlliance) return false;
            
            if(Alliance.AllianceCityData == null || Alliance.AllianceCityData.AllianceCityId == null) return false;
            if(AllianceCity == null || !AllianceCity.IsAllianceCity) return false;
            
            return true;
        }}
        
        public long? Id { get {
            // Unlike most getters, this does not need HasAllianceCity: it returns the id whenever
            // the alliance has city data, even before the city location is set.
            return Alliance != null && Alliance.AllianceCityData != null ? Alliance.AllianceCityData.AllianceCityId : null;
        }}
        
        public string Name { get {
            return HasAllianceCity ? AllianceCity.GameData.Name : null;
        }}
        
        public int Level { get {
            if(!HasAllianceCity) return 0;
            
            return AllianceCity.GameData.AllianceCityData.Level;
        }}
        
        public int HighestLevel { get {
            if(!HasAllianceCity) return 0;
            
            return AllianceCity.GameData.AllianceCityData.HighestLevel;
        }}
        
        public long Revision { get {
            return !HasAllianceCity ? 0 : AllianceCity.GameData.Revision;
        }}
        
        public MapPos MapPos { get {
            return !HasAllianceCity ? null : AllianceCity.GameData.MapPos;
        }}
        
        public DateTime? TimeCreated { get {
            return !HasAllianceCity ? (DateTime?)null : AllianceCity.GameData.AllianceCityData.TimeCreated;
        }}
        
        public DateTime? LastDowngradeTime { get {
            return !HasAllianceCity ? (DateTime?)null : AllianceCity.GameData.AllianceCityData.LastDowngradeTime;
        }}
        
        public DateTime? LastTeleportationTime { get {
            return HasAllianceCity ? AllianceCity.GameData.AllianceCityData.LastTeleportationTime : (DateTime?)null;
        }}
        
        public DateTime? UpgradeStartTime { get {
            return !HasAllianceCity ? (DateTime?)null : AllianceCity.GameData.AllianceCityData.UpgradeStartTime;
        }}
        
        public DateTime? UpgradeFinishTime { get {
            return !HasAllianceCity ? (DateTime?)null : AllianceCity.GameData.AllianceCityData.UpgradeFinishTime;
        }}
        
        public bool IsAllianceCityUpgrading { get {
            // Needs the alliance's upgrading flag and both upgrade times, not just the flag.
            return HasAllianceCity 
                && Alliance.AllianceCityData.AllianceCityUpgrading
                && UpgradeStartTime != null
                && UpgradeFinishTime != null;
        }}
        
        public AllianceResources Resources { get {
            var techPoint = 0.0;
            var cash = 0.0;
            
            if(HasAllianceCity && Alliance.AllianceCityData.Resources != null) {
                techPoint = Alliance.AllianceCityData.Resources.TechPoints;
                cash = Alliance.AllianceCityData.Resources.Cash;
            }
            
            // Builds a new object on each read, with zero cash and tech points when there is no
            // city or no resource data.
            return new AllianceResources(cash, techPoint);
        }}
        
        public AllianceResourcesHistory ResourcesHistory { get {
            return !HasAllianceCity ? new AllianceResourcesHistory() : Alliance.AllianceCityData.ResourcesHistory;
        }}
        
        public Dictionary<int, int> EnemyDowngrades { get {
            // Returns a copy, so changes to the result do not reach the city data.
            return !HasAllianceCity || Alliance.AllianceCityData.EnemyDowngrades == null ? new Dictionary<int, int>() : new Dictionary<int, int>(Alliance.AllianceCityData.EnemyDowngrades);
        }}
        
        public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats { get {
            // Falls back to a new empty dictionary on each read while no stats are stored.
            return CityUserTroopsStats == null ? new Dictionary<long, AllianceUserTroopsStats>() : CityUserTroopsStats;
        }}	
		
        public double Progress { get {
            // Gives the fraction of upgrade time already elapsed: for a start at 10:00, a finish
            // at 10:10 and a normalized time of 10:04, 360 s of 600 s remain, giving (600 - 360) /
            // 600 = 0.4. The value is not clamped, so it exceeds 1 after the finish time, and it
            // is 0 without a city because both times are then null.
            if(UpgradeStartTime == null || UpgradeFinishTime == null) return 0;
            
            var remainingTime = UpgradeFinishTime.Value - User.Normalization.Time;
            var totalTime = UpgradeFinishTime.Value - UpgradeStartTime.Value;
            return (totalTime.TotalSeconds - remainingTime.TotalSeconds) / totalTime.TotalSeconds;
        }}
        
        public int GetCityInfluenceBonus() {
            if(!HasAllianceCity) return 0;
            
            // CityLevelInfos is indexed by level minus one, so a level-3 city reads entry 2; level
            // 0 gives no info and a bonus of 0.
            var cityInfo = Level != 0 ? StaticData.Current.AllianceCityData.CityLevelInfos[Level-1] : null;
            return cityInfo != null ? cityInfo.StaticInfluenceBonus : 0;
        }
    }
}
