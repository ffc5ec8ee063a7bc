using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Per-type building settings. LevelInfos is indexed from level 1, and GetLevelInfo maps level
    /// n to element n - 1.
    /// </summary>
    public class BuildingTypeInfo : ILeveledTypeInfo<BuildingLevelInfo>
    {
        [Json("g")]
        public BuildingGroupId GroupId;

        [Json("k")]
        public DefensiveKind? DefensiveKind;

        [Json("s")]
        public SlotKindId? SlotKind;

        [Json("h")]
        public int Height;

        [Json("b")]
        public bool CanBeBroken;

        [Json("r")]
        public bool CanRepair;

        [Json("o")]
        public bool CanRepairedByOwnerOnly;

        [Json("d")]
        public bool CanBeDeleted;

        [Json("n")]
        public bool BoostIsNotAllowed;

        [Json("c")]
        public bool CancelIsNotAllowed;

        [Json("l")]
        public bool NotApplyBonusForBuilding;

        [Json("lc")]
        public BuildingLevelInfo[] LevelInfos { get; set; }

        /// <summary>
        /// Fake and BlackMarket count as functional together with Military and Resource.
        /// Administrative, Defensive and decor groups do not.
        /// </summary>
        public bool IsFunctional
        {
            get { return GroupId == BuildingGroupId.Fake || GroupId == BuildingGroupId.Military || GroupId == BuildingGroupId.Resource || GroupId == BuildingGroupId.BlackMarket; }
        }

        public bool IsMilitary
        {
            get { return GroupId == BuildingGroupId.Military; }
        }

        public bool IsResource
        {
            get { return GroupId == BuildingGroupId.Resource; }
        }

        /// <summary>
        /// A resource building that keeps what it mines in its own store until collected.
        /// </summary>
        public bool IsMine
        {
            get
            {
                return IsResource && LevelInfos != null
                    && LevelInfos.Any(l => l.LocalStorageLimit != null && l.LocalStorageLimit.GetAny() > 0);
            }
        }

        public bool IsAdministrative
        {
            get { return GroupId == BuildingGroupId.Administrative; }
        }

        public bool IsDefensive
        {
            get { return GroupId == BuildingGroupId.Defensive; }
        }

        /// <summary>
        /// Four separate group ids mean decor, and a new decor group has to be added here as well.
        /// </summary>
        public bool IsDecor
        {
            get
            {
                return GroupId == BuildingGroupId.DecorForLand
                    || GroupId == BuildingGroupId.DecorForSector
                    || GroupId == BuildingGroupId.DecorForSectorAndWalls
                    || GroupId == BuildingGroupId.DecorForWalls;
            }
        }
    }

    /// <summary>
    /// Settings for one building level. Nullable fields are null when that level does not provide
    /// the parameter.
    /// </summary>
    public class BuildingLevelInfo
    {
        //Общие для всех типов зданий параметры 
        [Json("r")]
        public Resources Resources;

        [Json("p")]
        public Resources ProtectedResources;

        [Json("s")]
        public Resources StorageLimit;

        [Json("l")]
        public Resources LocalStorageLimit;


        //Бонусы к производству ресурсов
        [Json("a")]
        public Resources MiningAcceleration;

        [Json("k")]
        public double ConsumptionBonusPercent;


        // Бонусы к параметрам юнитов 
        [Json("b")]
        public Dictionary<int, int> TroopsAcceleration;


        // Бонусы к скорости наращивания технологий и построек
        [Json("c")]
        public int? BuildingAcceleration;

        [Json("d")]
        public int? ResearchAcceleration;


        // Бонус к количеству дружественных юнитов оказывающих помощь в бою
        [Json("e")]
        public int? NumberOfAllies;


        // Бонус к грузоподъемности транспортной линии
        // CaravanQuantity - от 0 и более (при 0 транспортировка не возможна)
        [Json("f")]
        public int? CaravanQuantity;

        // CaravanCapacityPercent - в процентах (At least 100% */
        [Json("g")]
        public int? CaravanCapacityPercent;

        // CaravanSpeed - в процентах (At most 100% */
        [Json("h")]
        public int? CaravanSpeed;

        //дальность разведки в шахтах (при 0 - не видно ничего)
        [Json("rr")]
        public int? MineRadarRadius;

        // типы производимых в здании юнитов. Используется только Academy.
        [Json("w")]
        public int? TroopsTypeId;

        // Бонус для бронетанковых юнитов 
        [Json("x")]
        public int? DefenceBonusPoints;

        // Бонус для крилатых и разведывательных юнитов
        [Json("y")]
        public int? DefenceIntelligencePoints;

        // Кол-во киборгов в день
        [Json("z")]
        public int? CyborgsPerDay;

        // Ускорение лечения
        [Json("t")]
        public long? RepairSeconds;

        // Максимальный уровень камня, который можно вставить на полок
        [Json("i")]
        public int? GemCraftLevelLimit;

        // Какой процент юнитов будет возрожден при атаке на хомяка
        [Json("u")]
        public double? FreeLossesResurrectionPercent;

        // The later client names the percent above for attacks, beside one for defence.
        public double? FreeLossesResurrectionPercentAttack { get { return FreeLossesResurrectionPercent; } }

        // The keys "ud" and "mb" are this build's choice (no copy holds them).
        [Json("ud")]
        public double? FreeLossesResurrectionPercentDefence;

        /// <summary>
        /// Troop type ids that go to the bunker once this level finishes producing them.
        /// </summary>
        [Json("mb")]
        public List<int> TroopsMovedToBunkerAfterFinished;

        // Бонус к количеству ограблений
        [Json("m")]
        public int RobberyCountBonus;

        /// <summary>
        /// Queue length cap in hours for each troop group. Groups with no entry have no value here.
        /// </summary>
        [Json("j")]
        public Dictionary<TroopsGroupId, double> TroopsQueueHoursLimit;
    }
}
