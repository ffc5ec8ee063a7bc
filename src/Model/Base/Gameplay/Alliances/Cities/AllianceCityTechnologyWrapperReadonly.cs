/*
 * Exposes an alliance city's technologies and the troop, speed, consumption and influence bonuses
 * they give the current user, read from the user's alliance data, the alliance game data and the
 * city location. UpdateImpl stores the alliance, and InitImpl stores the city, caches its
 * effective-level history and queues OnChanged. Until both are set, HasAllianceCity is false, the
 * list getters return new empty lists and the bonus getters return zero. The troop, speed and
 * influence bonuses walk the city's technology list and cap each technology's level at the city
 * level, while the consumption bonus reads the cached history instead.
 */
using Assets.Model.Gameplay;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Alliances.Cities {
    public abstract class AllianceCityTechnologyWrapperReadonly : IAllianceWrapper, IAllianceCityWrapper {
        protected Location AllianceCity;
        protected AllianceGameData Alliance;
        protected UserAllianceData UserAllianceData;
        protected readonly UserWrapper User;

        /// <summary>
        /// Holds the list last passed to UpdateEffectiveTechnologies; GetEffectiveLevels reads this
        /// field, not LevelsHistory, so it stays null until InitImpl or a direct call sets it.
        /// </summary>
        protected List<EffectiveTechnologyLevelHistoryItem> EffectiveLevelsHistory;
        public readonly UserEvent OnChanged = new UserEvent("AllianceCity.Technologies.OnChanged");
        
        public AllianceCityTechnologyWrapperReadonly(User user, UserWrapper userWrapper) {
            this.UserAllianceData = user.GameData.AllianceData.MustBeUpdatable();
            this.User = userWrapper;
        }
        
        /// <summary>
        /// True only after UpdateImpl(Alliance) has run and the user still has an alliance id; it
        /// says nothing about whether a city exists.
        /// </summary>
        protected bool HasAlliance { get {
            return UserAllianceData.AllianceId != null && Alliance != null;
        }}
        
        protected bool HasAllianceCity { get {
            if(!HasAlliance) return false;
            
            if(Alliance.AllianceCityData == null || Alliance.AllianceCityData.AllianceCityId == null) return false;
            if(AllianceCity == null || !AllianceCity.IsAllianceCity) return false;
            
            return true;
        }}
        
        /// <summary>
        /// Reads AllianceCity without a null check, so it needs HasAllianceCity to be true; each
        /// caller in this class checks that first.
        /// </summary>
        protected int Level { get {
            if(!HasAlliance) return 0;
            
            return AllianceCity.GameData.AllianceCityData.Level;
        }}

        public DateTime? LastHistoryProcessedDate { get {
            if(!HasAlliance) return null;
            
            return UserAllianceData.LastHistoryProcessedDate;
        }}

        /// <summary>
        /// Looks up the city's technology with this type id; when the city has none and User.Buying
        /// exists, it returns GetAllianceTechBuying's result for the static technology type
        /// instead, so a non-null result does not mean the city owns that technology.
        /// </summary>
        public AllianceCityTechnology this[int typeId] { get {
            if(!HasAllianceCity) return null;
            var technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
            if(technologyData == null || technologyData.Technologies == null) return null;
            
            var existingTechnology = technologyData.Technologies.FirstOrDefault(t => t.TypeId == typeId);
            if(existingTechnology == null && User.Buying != null) {
                return User.Buying.GetAllianceTechBuying(StaticData.Current.AllianceCityData.GetTechnologyType(typeId));
            }
            return existingTechnology;
        }}
        
        public List<AllianceCityTechnology> Technologies { get {
            if(!HasAllianceCity) return new List<AllianceCityTechnology>();
            
            var technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
            if(technologyData == null || technologyData.Technologies == null) return new List<AllianceCityTechnology>();
            
            // Returns the city data's own list, not a copy, so changes to it change the city data;
            // the empty cases build a new list on each read.
            return technologyData.Technologies;
        }}
        
        public List<AllianceCityTechnology> ResearchingTechnologies { get {
            if(!HasAllianceCity) return new List<AllianceCityTechnology>();
            
            var technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
            if(technologyData == null || technologyData.Technologies == null) return new List<AllianceCityTechnology>();
            
            return technologyData.Technologies.Where(t => t.ConstructionObjInfo.IsInProgress).ToList();
        }}

        public List<EffectiveTechnologyLevelHistoryItem> LevelsHistory { get {
            if(!HasAllianceCity) return new List<EffectiveTechnologyLevelHistoryItem>();
            
            var technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
            if(technologyData == null || technologyData.EffectiveTechnologyLevelsHistory == null) return new List<EffectiveTechnologyLevelHistoryItem>();
            
            return technologyData.EffectiveTechnologyLevelsHistory;
        }}
        
        public void UpdateImpl(Alliance alliance) {
            this.Alliance = alliance.GameData.MustBeUpdatable();
        }
        
        /// <summary>
        /// Caches the city and its effective-level history, then queues OnChanged; UpdateImpl
        /// queues nothing, because the city wrapper queues its own event after calling it.
        /// </summary>
        public void InitImpl(Location city) {
            this.AllianceCity = city.MustBeUpdatable();
            UpdateEffectiveTechnologies(this.AllianceCity);
            OnChanged.Enqueue();
        }
        
        public void UpdateEffectiveTechnologies(Location city) {
            // A null city, a non-alliance city or missing history returns early and keeps the
            // previous EffectiveLevelsHistory rather than clearing it.
            if(city == null) return;
            if(!city.IsAllianceCity) return;
            
            var technologyData = city.GameData.AllianceCityData.TechnologyData;
            if(technologyData == null || technologyData.EffectiveTechnologyLevelsHistory == null) return;
            
            UpdateEffectiveTechnologies(city.GameData.AllianceCityData.TechnologyData.EffectiveTechnologyLevelsHistory);
        }
        
        public void UpdateEffectiveTechnologies(List<EffectiveTechnologyLevelHistoryItem> historyItems) {
            EffectiveLevelsHistory = historyItems;
        }

        /// <summary>
        /// True when the technology's level is at least level: with the default of 1, a level-0
        /// technology counts as inactive, and a level-2 one passes for levels 1 and 2 but not 3.
        /// </summary>
        public bool HasActiveTechnology(int typeId, int level = 1) {
            var technology = this[typeId];
            if(technology == null || technology.ConstructionObjInfo.Level < level) return false;
            
            return true;
        }
        
        protected EffectiveTechnologyLevelHistoryItem GetEffectiveLevels(DateTime? lastProcessedDate) {
            // Returns the first item, in list order, dated on or after lastProcessedDate; a null
            // date matches nothing and yields null, as does a null history.
            return EffectiveLevelsHistory != null ? EffectiveLevelsHistory.FirstOrDefault(l => lastProcessedDate != null && l.Date >= lastProcessedDate.Value) : null;
        }

        /// <summary>
        /// Sums bonusFunc over the technology levels that list the troop group of troopsType,
        /// adding across technologies; non-troop types, users for whom User.Alliance.UserIsTrial is
        /// set and cities without technology data get 0.
        /// </summary>
        protected double GetTroopsBonusBase(SceneObjectType troopsType, Func<AllianceCityTechnologyLevelInfo, double> bonusFunc) {
            if(!HasAllianceCity) return 0;
            if(!troopsType.IsTroop) return 0;
            if(User.Alliance.UserIsTrial) return 0;
            if(AllianceCity.GameData.AllianceCityData.TechnologyData == null || AllianceCity.GameData.AllianceCityData.TechnologyData.Technologies == null) return 0;
            if(this.Technologies.Count == 0) return 0;
            
            var result = 0.0;
            var troopGroupId = (int)troopsType.TroopsInfo.GroupId;
            foreach(var technology in this.Technologies) {
                // The technology's level is capped by the city level: a level-2 city with a
                // level-4 technology gives index 1, the level-2 entry; a level-0 technology or
                // city gives -1 and is skipped, as is an index past LevelInfos.
                var levelIndex = Math.Min(this.Level-1, technology.ConstructionObjInfo.Level-1);
                if(levelIndex < 0 || levelIndex >= technology.Type.LevelInfos.Count) continue;
                
                var levelInfo = technology.Type.LevelInfos[levelIndex];
                if(levelInfo.AffectedTroopsGroupIds == null) continue;
                if(!levelInfo.AffectedTroopsGroupIds.Contains(troopGroupId)) continue;
                
                result += bonusFunc(levelInfo);
            }
            
            return result;
        }

        public double GetAttackBonuses(SceneObjectType troopsType) {
            return GetTroopsBonusBase(troopsType, (levelInfo) => levelInfo.TroopsAttackBonusPercent);
        }

        public double GetDefenceBonus(SceneObjectType troopsType) {
            return GetTroopsBonusBase(troopsType, (levelInfo) => levelInfo.TroopsDefenceBonusPercent);
        }
        
        public double GetSpeedBonusPercent() {
            if(!HasAllianceCity) return 0;
            if(User.Alliance.UserIsTrial) return 0;
            if(this.Technologies.Count == 0) return 0;
            
            var result = 0.0;
            foreach(var technology in this.Technologies) {
                var levelIndex = Math.Min(this.Level-1, technology.ConstructionObjInfo.Level-1);
                if(levelIndex < 0 || levelIndex >= technology.Type.LevelInfos.Count) continue;
                
                var levelInfo = technology.Type.LevelInfos[levelIndex];
                // Only positive speed bonuses are added, and there is no troop-type filter, so
                // every technology with a positive value counts.
                if(levelInfo.TroopsMovementSpeedBonusPercent > 0) {
                    result += levelInfo.TroopsMovementSpeedBonusPercent;
                }
            }
            
            return result;
        }
        
        public double GetResourcesConsumptionBonusPercent() {
            // Needs an active alliance membership besides the city, and reads the cached history
            // item for the user's last processed date rather than the current technology levels.
            if(!HasAlliance || !User.Alliance.IsActive) return 0;
            if(!HasAllianceCity) return 0;
            if(User.Alliance.UserIsTrial) return 0;
            
            var effectiveLevels = GetEffectiveLevels(this.LastHistoryProcessedDate);
            return effectiveLevels != null ? effectiveLevels.GetConsumptionBonus() : 0;
        }

        /// <summary>
        /// Sums every technology's InfluenceBonus at its capped level, negative values included;
        /// unlike the troop and speed bonuses, trial membership does not zero it.
        /// </summary>
        public double GetTechnInfluencePercents() {
            if(!HasAllianceCity) return 0;
            if(this.Technologies.Count == 0) return 0;
            
            var result = 0.0;
            foreach(var technology in this.Technologies) {
                var levelIndex = Math.Min(technology.ConstructionObjInfo.Level-1, this.Level-1);
                if(levelIndex < 0 || levelIndex >= technology.Type.LevelInfos.Count) continue;
                
                var levelInfo = technology.Type.LevelInfos[levelIndex];
                result += levelInfo.InfluenceBonus;
            }
            
            return result;
        }
    }
}
