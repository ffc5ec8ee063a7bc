using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;

namespace Assets.Model.Gameplay.SectorScene
{
    /// <summary> Sector data access and update </summary>
    public abstract class SectorWrapperReadOnly
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UserEvent OnUserInfoChanged = new UserEvent("Sector.OnUserInfoChanged");
        public UserEvent OnSkinChanged = new UserEvent("Sector.SkinChanged");

        public UserEvent<SceneObject> OnBuildingsAdded = new UserEvent<SceneObject>("Sector.OnBuildingsAdded");
        public UserEvent<SceneObject> OnBuildingsRemoved = new UserEvent<SceneObject>("Sector.OnBuildingsRemoved");
        public UserEvent<SceneObject> OnBuildingFinished = new UserEvent<SceneObject>("Sector.OnBuildingFinished");

        public IEnumerable<SceneObject> Buildings
        {
            get { return Scene.SceneObjects; }
        }

        public string Name
        {
            get { return Sector.Name; }
        }

        public string Avatar
        {
            get { return Sector.Avatar; }
        }

        public IEnumerable<long> BuildingsDeletedByUserTypeIds
        {
            get { return Sector.BuildingsDeletedByUserTypeIds; }
        }

        protected Dictionary<long, ClickedBuildingInfo> ClickedBuildings = new Dictionary<long, ClickedBuildingInfo>();
        protected Dictionary<int, SceneObject> SlotsForSceneObjects;

        protected readonly Scene Scene;
        protected readonly Sector Sector;
        protected readonly UserGameData GameData;

        protected readonly UserWrapper User;

        /// <summary>
        /// The scene, sector and game data must already be updatable instances, because Update and
        /// CalcHash work on them in place.
        /// </summary>
        protected SectorWrapperReadOnly(User user, UserWrapper wrapper)
        {
            Scene = UpdatableUtils.MustBeUpdatable(user.GameData.Sector.SectorScene);
            Sector = UpdatableUtils.MustBeUpdatable(user.GameData.Sector);
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            User = wrapper;
        }

        #region buildings

        /// <summary>
        /// A building whose own store holds resources that a click can collect.
        /// </summary>
        public bool CanClickResourceBuilding(SceneObject so)
        {
            return so != null && so.IsBuilding && so.BuildingInfo.LocalStorage != null
                   && so.BuildingInfo.LocalStorage.GetAny() > 0;
        }

        public SceneObject GetBuilding(long id)
        {
            return Scene.SceneObjects.FirstOrDefault(o => o.Id == id);
        }

        public SceneObject GetBuildingOnSlot(int slotId)
        {
            // Indexer lookup: a slot id that is not a key throws rather than returning null, so
            // GetTargetSlot needs every slot of the kind to be present.
            return SlotsForSceneObjects[slotId];
        }

        public SceneObject GetBuildingByType(int typeId)
        {
            return Scene.SceneObjects.FirstOrDefault(o => o.TypeId == typeId);
        }

        /// <summary>The first building of the type at minLevel or higher; null when none is.</summary>
        public SceneObject GetBuildingByType(int typeId, int minLevel)
        {
            return GetBuildings(typeId, minLevel).FirstOrDefault();
        }

        public IEnumerable<SceneObject> GetBuildings(int typeId, int minLevel)
        {
            return Scene.SceneObjects.Where(o => o.Type.Id == typeId && o.ConstructionInfo.Level >= minLevel);
        }

        public IEnumerable<SceneObject> GetActiveBuildings()
        {
            return Scene.SceneObjects.Where(o => o.ConstructionInfo.Level > 0);
        }

        public IEnumerable<SceneObject> GetBuildingsByType(int sotId)
        {
            return Scene.SceneObjects.Where(so => so.TypeId == sotId);
        }

        public bool HasAnyBuilding(params int[] typeIds)
        {
            return Scene.SceneObjects.Any(so => typeIds.Contains(so.TypeId));
        }

        public bool HasActiveBuilding(int typeId, int level, int count = 1)
        {
            return Scene.SceneObjects.Count(so => so.TypeId == typeId && so.ConstructionInfo.Level >= level) >= count;
        }

        public bool HasDefensiveBuilding(DefensiveKind kind)
        {
            return Scene.SceneObjects.Any(
                b => b.Type.BuildingInfo.GroupId == BuildingGroupId.Defensive && b.Type.BuildingInfo.DefensiveKind == kind);
        }

        /// <summary>
        /// With the default, buildings under repair (Broken) are left out and only new construction
        /// or upgrades are returned.
        /// </summary>
        public SceneObject[] GetBuildingInConstructionProgress(bool exceptReparing = true)
        {
            return Scene.SceneObjects.Where(so => so.ConstructionInfo.IsInProgress && (!exceptReparing || !so.BuildingInfo.Broken)).ToArray();
        }

        public int GetRadarLevel()
        {
            var radar = GetBuildingsByType(BuildingTypeId.BuildingIdIndustrialRadar).FirstOrDefault();
            return radar == null ? 0 : radar.Level;
        }

        /// <summary>
        /// Starts from the first match at or above minLevel, then moves to any later building of
        /// higher level that is below maxLevel. For levels 2, 5, 4 with maxLevel 5 the result is
        /// the one at 4. The first match is kept even if it is itself at or above maxLevel.
        /// </summary>
        public SceneObject GetBuildingWithMaxLevel(int typeId, int minLevel = 0, int? maxLevel = null)
        {
            var bulidings = GetBuildings(typeId, minLevel).ToList();
            if (!AotFixes.AotAny(bulidings)) return null;
            var result = new[] { bulidings.First() };

            foreach (var building in bulidings.Where(b => b.Level > result[0].Level
                                               && ((maxLevel.HasValue && b.Level < maxLevel.Value) || !maxLevel.HasValue)))
            {
                result[0] = building;
            }

            return result[0];
        }

        public List<DateTime> GetBuildingFinishTimes(bool exceptReparing)
        {
            return GetBuildingInConstructionProgress(exceptReparing).Where(so => so.ConstructionInfo.ConstructionFinishTime.HasValue)
                .Select(so => so.ConstructionInfo.ConstructionFinishTime.Value).ToList();
        }

        public SceneObject GetBuildingOfSameGroupInProgress(SceneObjectType sot)
        {
            // Skips non-buildings, non-functional buildings and type 800, which also never count
            // as a blocker in the query below.
            if (!sot.IsBuilding || sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional || 
                sot.Id == 800)
                return null;

            // Of the functional buildings under construction, picks the one with the least time
            // left; only buildings with a known remaining time are considered.
            return Scene.SceneObjects.Where(so => so.ConstructionInfo.IsInProgress && so.ConstructionInfo.LeftTime.HasValue && so.Type.BuildingInfo.IsFunctional && so.Type.Id != 800)
                .OrderBy(so => so.ConstructionInfo.LeftTime).FirstOrDefault();
        }

        /// <summary>
        /// Without a slot kind the total covers all built buildings plus the city skin bonus; with
        /// one, only buildings of that slot kind count and the skin bonus is left out. Level 0
        /// buildings are skipped.
        /// </summary>
        public int GetSectorDefence(SlotKindId? slotKind = null)
        {
            var rNumber = 0;
            foreach (var building in Buildings)
            {
                if (building.Level == 0) continue;
                if (slotKind != null && building.Type.BuildingInfo.SlotKind != slotKind) continue;
                var type = building.Type;
                var defensePoints = type.BuildingInfo.GetLevelInfo(building.Level).DefenceBonusPoints;
                if (defensePoints != null) rNumber += (int)defensePoints;
            }
            return rNumber + (slotKind == null ? GetCitySkinDefencePower() : 0);
        }

        /// <summary>
        /// Unlike GetSectorDefence this does not skip level 0, so the level 0 level info is read
        /// too; the skin intelligence bonus is always added.
        /// </summary>
        public int GetSectorIntelligenceDefence()
        {
            var rNumber = 0;
            foreach (var building in Buildings)
            {
                var type = building.Type;
                var defensePoints = type.BuildingInfo.GetLevelInfo(building.Level).DefenceIntelligencePoints;
                if (defensePoints != null) rNumber += (int)defensePoints;
            }
            return rNumber + GetCitySkinIntelligenceDefencePower();
        }

        public int? GetTargetSlot(int sotId)
        {
            int? result = null;
            var sot = StaticData.GetObjectType(sotId);
            // The first slot of the building's kind with nothing on it, in static slot order; null
            // when all are taken.
            var slot = StaticData.Current.SlotData.Slots.Where(s => s.KindId == sot.BuildingInfo.SlotKind)
                .FirstOrDefault(s => GetBuildingOnSlot(s.Id) == null);
            if (slot != null) result = slot.Id;
            return result;
        }
        #endregion

        public UserCitySkinData SkinData
        {
            get { return GameData.CitySkinsData; }
        }

        public int GetCitySkinDefencePower()
        {
            if (GameData.CitySkinsData == null || GameData.CitySkinsData.CurrentSkinTypeId == SectorSkinType.DefaultId)
                return 0;
            var sstype = StaticData.GetSectorSkinType(GameData.CitySkinsData.CurrentSkinTypeId);
            var bonusPower = sstype.DefenceBonusPoints;
            return bonusPower.HasValue ? bonusPower.Value : 0;
        }

        public int GetCitySkinIntelligenceDefencePower()
        {
            if (GameData.CitySkinsData == null || GameData.CitySkinsData.CurrentSkinTypeId == SectorSkinType.DefaultId)
                return 0;
            var sstype = StaticData.GetSectorSkinType(GameData.CitySkinsData.CurrentSkinTypeId);
            var bonusPower = sstype.DefenceIntelligencePoints;
            return bonusPower.HasValue ? bonusPower.Value : 0;
        }

        /// <summary>
        /// True when the building's local storage, cut down to the room still left under the user's
        /// resource limits, still holds something. Example: limit 100, held 90, storage 30 gives
        /// room 10, so storage becomes 10 and the result is true.
        /// </summary>
        public bool CheckStorageResourceCapacity(SceneObject so)
        {
            var resLimit = User.Resources.ResourcesLimit.Clone();
            resLimit.Substract(User.Resources.Raw);
            var localStorage = so.BuildingInfo.LocalStorage.Clone();
            localStorage.ThresholdMax(resLimit);
            return localStorage.Capacity() > 0;
        }

        public SceneObject GetQuestRequiredBuildingInProgress(QuestCompletion completion)
        {
            if (completion.ByBuilding == null)
                return null;
            var q = completion.ByBuilding;
            // The building is sought one level below the quest target, i.e. the upgrade that would
            // reach it; a target of 0 stays 0.
            var level = q.Level == 0 ? 0 : q.Level - 1;
            var existing = GetBuildings(q.SotId, level).ToList();
            if (existing.Count == 0)
                return null;
            var building = existing.First();
            // Only single-building quests are tracked here, and only when the first match sits
            // exactly at that level and is still under construction.
            if (building == null || q.CountRequired > 1 || building.Level != level
                || !building.ConstructionInfo.IsInProgress)
                return null;
            return building;
        }

        public void GetBuildingQuestImplProgress(QuestCompletion completion, SceneObject buildingInProgress, out float progress,
            out string description, out double? totalLeftSeconds)
        {
            progress = 0;
            description = string.Empty;
            totalLeftSeconds = null;

            if (completion.ByBuilding == null)
                return;
            var q = completion.ByBuilding;

            if (q.CountRequired > 1)
            {
                // A negative CountBuilt means not counted yet; it is filled in once from the scene
                // and stored back in the quest.
                if (q.CountBuilt < 0)
                    q.CountBuilt = GetBuildings(q.SotId, q.Level).Count();
                // The ratio can go above 1; only the shown text is clamped to 0..required.
                // Example: 5 built of 3 gives 1.67 and "3/3".
                progress = ((float)q.CountBuilt / q.CountRequired);
                var pb = q.CountBuilt > q.CountRequired ? q.CountRequired : (q.CountBuilt < 0 ? 0 : q.CountBuilt);
                description = string.Format("{0}/{1}", pb, q.CountRequired);
            }
            else
            {
                if (buildingInProgress == null || !buildingInProgress.ConstructionInfo.Progress.HasValue
                    || !buildingInProgress.ConstructionInfo.LeftTime.HasValue)
                    return;
                var leftTime = buildingInProgress.ConstructionInfo.LeftTime.Value;
                // Progress is held as a percentage and turned into a 0..1 fraction.
                progress = buildingInProgress.ConstructionInfo.Progress.Value / 100;
                // No time text is shown at one second or less left.
                description = leftTime.TotalSeconds > 1 ? DateFormatHelper.GetDateTimeString(leftTime, DateFormatModes.Full, true, false) : string.Empty;
                totalLeftSeconds = buildingInProgress.ConstructionInfo.LeftTime.Value.TotalSeconds;
            }
        }
    }
}
