/*
 * Describes one game object by its type id plus optional info parts, and which parts are non-null
 * decides whether it counts as a building, troops, technology or inventory item. Type and Buyable
 * are resolved from static data on first read and cached. Update drops both caches when the type
 * id changes. Level, MaxLevel, NextLevel, SaleableInfo and RequiredObjects work out upgrade state
 * from the current level and the type's saleable levels. Update merges a newer snapshot of the
 * same object in place, then queues events and notifications for breakage and level changes.
 * CalcHash folds the state into one int.
 */
using InventoryItemInfo = Assets.Model.Base.Gameplay.Inventory.Data.InventoryItemInfo;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Serialization;
using Buyable = Assets.Model.Base.Gameplay.Users.Buyable;
using ConstructionWrapperReadOnly = Assets.Model.Base.Gameplay.Users.ConstructionWrapperReadOnly;

namespace Assets.Model.Gameplay.Common.SceneObjects
{
    public class SceneObject : INConstructible, IUpdatable<SceneObject>
    {
        [Json("i")]
        public long Id;

        [Json("t")]
        public int TypeId;

        [Json("c")]
        public ConstructionObjInfo ConstructionInfo;

        [Json("gi")]
        public GraphicsObjInfo GraphicsInfo;

        [Json("bi")]
        public BuildingObjInfo BuildingInfo;

        [Json("ti")]
        public TroopsObjInfo TroopsInfo;

        [Json("tci")]
        public TechnologyObjInfo TechnologyInfo;

        [Json("d")]
        public DrawingObjInfo DrawingInfo;

        [Json("a")]
        public ArtifactObjInfo ArtifactInfo;

        [Json("ge")]
        public GemObjInfo GemInfo;

        [Json("ii")]
        public InventoryItemInfo InventoryItemInfo;

        /// <summary>
        /// Cache behind Buyable, filled on first read and cleared in Update when the type id
        /// changes.
        /// </summary>
        private Buyable _buyable;
        /// <summary>
        /// Cache behind Type, filled from StaticData by TypeId on first read and cleared in Update
        /// when TypeId changes.
        /// </summary>
        private SceneObjectType _type;

        #region InfusionWrappers

        ConstructionObjInfo INConstructible.ConstructionInfo
        {
            get { return ConstructionInfo; }
            set { ConstructionInfo = value; }
        }

        SceneObjectType INConstructible.Type
        {
            get { return Type; }
        }

        #endregion

        public Buyable Buyable
        {
            get { return _buyable ?? (_buyable = ConstructionWrapperReadOnly.GetBuyable(this)); }
        }

        public SceneObjectType Type
        {
            get { return _type ?? (_type = StaticData.GetObjectType(TypeId)); }
            set
            {
                // Keeps TypeId and the cache in step, then queues a type-changed event on the
                // constructable part if there is one.
                TypeId = value.Id;
                _type = value;

                if (ConstructionInfo != null)
                {
                    ConstructionInfo.Constructable.OnTypeChanged.Enqueue();
                }
            }
        }

        public int Level
        {
            get
            {
                // Order matters: a drawing reports 1 once collected and 0 before, troops always
                // report 0, and only other objects read the construction level.
                if (DrawingInfo != null)
                {
                    return DrawingInfo.IsCollected ? 1 : 0;
                }

                if (TroopsInfo != null)
                {
                    return 0;
                }

                return ConstructionInfo != null ? ConstructionInfo.Level : 0;
            }
        }

        public int MaxLevel
        {
            get
            {
                if (DrawingInfo != null)
                {
                    return 1;
                }

                // Types with no saleable info have a max level of 0.
                var saleableInfo = Type.SaleableInfo;

                return saleableInfo == null ? 0 : saleableInfo.LevelsCount;
            }
        }

        /// <summary>
        /// Reads ConstructionInfo without a null check, so this only holds for objects with a
        /// construction part.
        /// </summary>
        public bool IsBuilt { get { return ConstructionInfo.Level > 0; } }

        public bool InProgress
        {
            get { return ConstructionInfo != null && (ConstructionInfo.IsInProgress || ConstructionInfo.IsStartingProgress); }
        }

        public bool IsTechnology { get { return TechnologyInfo != null; } }

        public bool IsBuilding { get { return BuildingInfo != null; } }

        public bool IsTroops { get { return TroopsInfo != null; } }

        public bool IsInventoryItem { get { return InventoryItemInfo != null; } }

        /// <summary>
        /// True for a built building below its top level, e.g. level 2 of 3; at level 3 of 3 it is
        /// false.
        /// </summary>
        public bool IsUpgradeable { get { return BuildingInfo != null && IsBuilt && Level != MaxLevel; } }

        public BuildingLevelInfo GetBuildingLevelInfo()
        {
            if (!IsBuilding)
            {
                throw new System.InvalidOperationException("isn't building");
            }

            return Type.BuildingInfo.GetLevelInfo(ConstructionInfo.Level);
        }

        public int NextLevel
        {
            get
            {
                // Example: with 3 saleable levels, level 2 gives 3, while level 3 gives 4, which
                // is past the end, so -1; -1 also means the type has no saleable info.
                var next = Level + 1;
                var saleableInfo = Type.SaleableInfo;

                if (saleableInfo == null || next > saleableInfo.LevelsCount)
                {
                    return -1;
                }

                return next;
            }
        }

        public SaleableLevelInfo SaleableInfo
        {
            get
            {
                var nextLevel = NextLevel;

                // Null at max level or for unsaleable types; otherwise the type's level data for
                // the level the next purchase reaches.
                return nextLevel == -1 ? null : Type.SaleableInfo.GetLevelInfo(nextLevel);
            }
        }

        public RequiredObject[] RequiredObjects
        {
            get
            {
                if (Type.SaleableInfo == null) // нельзя построить
                {
                    return null;
                }

                if (Type.SaleableInfo.LevelsCount == Level) // макс левел
                {
                    return null;
                }

                // The entry at the current level holds the requirements for reaching the next one.
                // When it has none and the object is still at level 0, the type-wide list stands
                // in; at higher levels null stays null.
                return Type.SaleableInfo.LevelInfos[Level].RequiredObjects
                       ?? (Level == 0 ? Type.SaleableInfo.RequiredObjects : null); // hack для строений, у которых нет requiredObjects для первого уровня
            }
        }

        public System.TimeSpan GetLocalStorageFullTime()
        {
            if (!IsBuilding)
            {
                throw new System.InvalidOperationException("isn't building");
            }

            // Non-resource buildings get a zero TimeSpan.
            if (!Type.BuildingInfo.IsResource)
            {
                return default(System.TimeSpan);
            }

            // Time left is free space divided by the level's hourly output: a limit of 1000 with
            // 400 stored and 200 per hour gives 600 / 200 = 3 hours.
            var levelInfo = Type.BuildingInfo.GetLevelInfo(Level);
            var limit = levelInfo.LocalStorageLimit.GetAny();
            var left = limit - BuildingInfo.LocalStorage.GetAny();

            return System.TimeSpan.FromHours(left/levelInfo.Resources.GetAny());
        }

        public void Update(UserEditContext user, SceneObject other)
        {
            Id = other.Id;
            // A changed type invalidates both caches so they resolve again from the new TypeId.
            if (TypeId != other.TypeId)
            {
                _type = null;
                _buyable = null;
            }

            TypeId = other.TypeId;

            // Both flags are taken before the merge below, which would make old and new values
            // equal; levelUp is any level change, not only an increase.
            var onBroken = IsBuilding && other.IsBuilding && BuildingInfo.Broken != other.BuildingInfo.Broken;
            var levelUp = ConstructionInfo != null && other.ConstructionInfo != null && ConstructionInfo.Level != other.ConstructionInfo.Level;

            // These parts are merged through UpdatableUtils by reference, so the field itself may
            // be replaced; the parts after them take over the other object's instances.
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
            UpdatableUtils.Update(user, ref BuildingInfo, other.BuildingInfo);
            UpdatableUtils.Update(user, ref TroopsInfo, other.TroopsInfo);
            UpdatableUtils.Update(user, ref DrawingInfo, other.DrawingInfo);
            UpdatableUtils.Update(user, ref ArtifactInfo, other.ArtifactInfo);

            GemInfo = other.GemInfo;
            InventoryItemInfo = other.InventoryItemInfo;
            TechnologyInfo = other.TechnologyInfo;

            GraphicsInfo = other.GraphicsInfo;

            if (onBroken)
            {
                // Listeners of the buyable are told whenever the broken state flips either way.
                Buyable.OnChanged.Enqueue();
            }

            if (levelUp)
            {
                // IsBuilding and IsTechnology are read after the merge, so they reflect the new
                // state.
                if (IsBuilding)
                {
                    // An InstantFinish level change still queues the sector or technology event
                    // but skips the user notification.
                    if (ConstructionInfo == null || !ConstructionInfo.InstantFinish)
                    {
                        user.Notifications.BuildingCompleted(this);
                    }

                    user.Sector.OnBuildingFinished.Enqueue(this);
                }

                if (IsTechnology)
                {
                    if (ConstructionInfo == null || !ConstructionInfo.InstantFinish)
                    {
                        user.Notifications.TechnologyResearchCompleted(this);
                    }
                    
                    user.Technologies.OnChanged.Enqueue(this);
                }

                if (ConstructionInfo != null)
                {
                    // Clearing the flag here limits its effect to this one level change.
                    ConstructionInfo.InstantFinish = false;
                }
            }
        }

        public int CalcHash()
        {
            // Same multiply-by-397-and-XOR folding as GraphicsObjInfo; a missing part adds 0, a
            // technology part counts only by its presence and a gem only by its slot id.
            var hash = Id.GetHashCode();

            hash = (hash * 397) ^ TypeId;           
            hash = (hash * 397) ^ (GraphicsInfo != null ? GraphicsInfo.CalcHash() : 0);
            hash = (hash * 397) ^ (TechnologyInfo != null ? 1 : 0);
            hash = (hash * 397) ^ (GemInfo != null ? GemInfo.SlotId : 0);

            hash = (hash * 397) ^ (ConstructionInfo != null ? ConstructionInfo.CalcHash() : 0);
            hash = (hash * 397) ^ (BuildingInfo != null ? BuildingInfo.CalcHash() : 0);
            hash = (hash * 397) ^ (TroopsInfo != null ? TroopsInfo.CalcHash() : 0);
            hash = (hash * 397) ^ (DrawingInfo != null ? DrawingInfo.CalcHash() : 0);
            hash = (hash * 397) ^ (ArtifactInfo != null ? ArtifactInfo.CalcHash() : 0);

            return hash;
        }
    }
}
