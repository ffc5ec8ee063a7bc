using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Common.Events;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Technologies
{
    /// <summary>
    /// Read-only view over the user's researched technologies. A technology counts as learned at a
    /// level once its construction level has reached it; limits are the sums of the level bonuses
    /// of every learned technology.
    /// </summary>
    public abstract class TechnologyWrapperReadOnly
    {
        protected readonly UserGameData GameData;
        private readonly UserWrapper _wrapper;

        public readonly UserEvent<SceneObject> OnChanged = new UserEvent<SceneObject>("Technologies.OnChanged");

        protected TechnologyWrapperReadOnly(User user, UserWrapper wrapper)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            _wrapper = wrapper;
        }

        /// <summary>
        /// A user without technologies gets an empty center on first use.
        /// </summary>
        protected TechnologyCenter Data
        {
            get { return GameData.TechnologyCenter ?? (GameData.TechnologyCenter = new TechnologyCenter()); }
        }

        public IEnumerable<SceneObject> Get()
        {
            return Data.ReasearchedTechnologies.AsReadOnly();
        }

        /// <summary>
        /// Null when the user has no record of that technology type.
        /// </summary>
        public SceneObject this[int typeId]
        {
            get { return Data.ReasearchedTechnologies.FirstOrDefault(t => t.TypeId == typeId); }
        }

        public bool HasActiveTechnology(int typeId, int level)
        {
            return Data.ReasearchedTechnologies.Any(t => t.TypeId == typeId && t.Level >= level);
        }

        public bool CheckTechnologyInProgress()
        {
            return Data.ReasearchedTechnologies.Any(t => t.InProgress);
        }

        /// <summary>
        /// First research, at level 0, of a technology that needs no drawings.
        /// </summary>
        public SceneObject ResearchingTechnology
        {
            get { return Data.ReasearchedTechnologies.FirstOrDefault(t => t.InProgress && t.Level == 0 && !TechnologyRequiresDrawings(t.Type)); }
        }

        /// <summary>
        /// First research, at level 0, of a technology that is opened by its drawing.
        /// </summary>
        public SceneObject DiscoveringTechnology
        {
            get { return Data.ReasearchedTechnologies.FirstOrDefault(t => t.InProgress && t.Level == 0 && TechnologyRequiresDrawings(t.Type)); }
        }

        public SceneObject UpgradingTechnology
        {
            get { return Data.ReasearchedTechnologies.FirstOrDefault(t => t.InProgress && t.Level > 0); }
        }

        /// <summary>
        /// True only when every static technology type has a record at its maximum level.
        /// </summary>
        public bool AllTechnologiesResearched
        {
            get
            {
                return StaticData.Current.SceneObjectTypes.Where(type => type.IsTechnology)
                    .All(type => HasActiveTechnology(type.Id, type.SaleableInfo == null ? 0 : type.SaleableInfo.LevelsCount));
            }
        }

        public bool TechnologyRequiresDrawings(SceneObjectType type)
        {
            return StaticData.GetDrawingForTechnology(type.Id) != null;
        }

        /// <summary>
        /// Technologies opened by drawings that are not learned yet and whose required objects
        /// the user already has, so they are the next ones to learn.
        /// </summary>
        public IEnumerable<SceneObjectType> GetNearestUnlearnedTechnologiesWithDrawings()
        {
            return StaticData.Current.SceneObjectTypes.Where(type => type.IsTechnology
                && TechnologyRequiresDrawings(type)
                && !HasActiveTechnology(type.Id, 1)
                && (type.SaleableInfo == null || type.SaleableInfo.RequiredObjects == null
                    || type.SaleableInfo.RequiredObjects.All(ro => ro.RequiredType != RequiredType.SceneObject
                        || StaticData.IsDrawingForTechnology(ro.TypeId, type.Id)
                        || HasActiveTechnology(ro.TypeId, ro.Level)
                        || _wrapper.Sector.HasActiveBuilding(ro.TypeId, ro.Level))))
                .ToList();
        }

        public MovingUnitCount GetMovingUnitCountLimit()
        {
            var result = new MovingUnitCount();
            foreach (var levelInfo in GetLearnedLevelInfos())
            {
                var bonus = levelInfo.UnitCountLimitBonus;
                if (bonus == null) continue;
                result.AttackCount += bonus.AttackCount;
                result.CaravansCount += bonus.CaravansCount;
                result.ReconCount += bonus.ReconCount;
            }
            return result;
        }

        public ArmySize GetArmySizeLimit()
        {
            var result = new ArmySize { EmitterLimits = new int[0] };
            foreach (var levelInfo in GetLearnedLevelInfos())
            {
                var bonus = levelInfo.ArmySizeLimitBonus;
                if (bonus == null) continue;
                result.SingleLimit += bonus.SingleLimit;
                result.CooperativeMineLimit += bonus.CooperativeMineLimit;
                result.AllianceCityLimit += bonus.AllianceCityLimit;
                if (bonus.EmitterLimits == null) continue;
                if (bonus.EmitterLimits.Length > result.EmitterLimits.Length)
                    System.Array.Resize(ref result.EmitterLimits, bonus.EmitterLimits.Length);
                for (var i = 0; i < bonus.EmitterLimits.Length; i++)
                    result.EmitterLimits[i] += bonus.EmitterLimits[i];
            }
            return result;
        }

        /// <summary>
        /// The quest's technology in progress: progress as a 0..1 fraction and the time left.
        /// </summary>
        public void GetTechnologyQuestImplProgress(QuestCompletion completion, SceneObject technologyInProgress, out float progress,
            out string description, out double? totalLeftSeconds)
        {
            progress = 0;
            description = string.Empty;
            totalLeftSeconds = null;

            if (completion.ByTechnology == null || technologyInProgress == null
                || !technologyInProgress.ConstructionInfo.Progress.HasValue || !technologyInProgress.ConstructionInfo.LeftTime.HasValue)
                return;
            var leftTime = technologyInProgress.ConstructionInfo.LeftTime.Value;
            progress = technologyInProgress.ConstructionInfo.Progress.Value / 100f;
            description = leftTime.TotalSeconds > 1 ? DateFormatHelper.GetDateTimeString(leftTime, DateFormatModes.Full, true, false) : string.Empty;
            totalLeftSeconds = leftTime.TotalSeconds;
        }

        /// <summary>
        /// How much more dust powdering an item of the tier gives: 1 plus the learned technologies'
        /// dust bonuses for it, in percent.
        /// </summary>
        public double GetDustBonusCoeff(int tier)
        {
            double bonus = 0;
            foreach (var levelInfo in GetLearnedLevelInfos())
            {
                double value;
                if (levelInfo.InventoryDustBonus != null && levelInfo.InventoryDustBonus.TryGetValue(tier, out value))
                    bonus += value;
            }
            return 1 + bonus / 100;
        }

        /// <summary>
        /// What a dynamic mine yields an hour for this user: the learned technologies' mining
        /// speeds for the mine's resource (money when the mine names none).
        /// </summary>
        public double GetDynamicMineMiningSpeed(Assets.Model.Gameplay.Locations.Notes.LocationNote note)
        {
            var typeId = note.MineInfo == null || note.MineInfo.ResourceTypeId == null
                ? ResourceTypeId.Money
                : note.MineInfo.ResourceTypeId.Value;
            double speed = 0;
            foreach (var levelInfo in GetLearnedLevelInfos())
            {
                if (levelInfo.DynamicResourceMiningSpeedPerHour != null)
                    speed += levelInfo.DynamicResourceMiningSpeedPerHour.FromType(typeId);
            }
            return speed;
        }

        private IEnumerable<TechnologyLevelInfo> GetLearnedLevelInfos()
        {
            foreach (var technology in Data.ReasearchedTechnologies)
            {
                var info = technology.Type == null ? null : technology.Type.TechnologyInfo;
                if (info == null || info.LevelInfos == null) continue;
                var level = technology.Level;
                if (level > 0 && level <= info.LevelInfos.Length)
                    yield return info.LevelInfos[level - 1];
            }
        }
    }
}
