/*
 * Shows a resource building's local storage: current amount, limit, fill ratio, time until full,
 * produced resources, resource and bonus type, and the storage limit of a level and the next one.
 * Set stores the object reference and an optional fixed level, then marks the context dirty.
 * Refresh fills every property, and RefreshOnNormalized updates only the live storage values.
 * Normalized updates are subscribed only when no level is fixed, so a fixed-level display stays a
 * snapshot. OnCollectResources clicks the building through an edit context when the last refresh
 * saw stored resources.
 */
#region

using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Misc;

#endregion

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class ResourcePerfomanceContext : RefreshableContext
    {
        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();

        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();

        public readonly IntProperty BonusTypeId = new IntProperty();

        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();

        public readonly ResourcesContext CurrResAmount = new ResourcesContext();

        public readonly DoubleProperty StoragePercent = new DoubleProperty();

        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();

        public readonly BoolProperty IsStorageFull = new BoolProperty();

        public readonly StringProperty ProducedResources = new StringProperty();

        public readonly IntProperty ResourceId = new IntProperty();

        private UserRef<SceneObject> _sceneObjectRef;

        /// <summary>
        /// Whole-number storage amount from the last RefreshProperties call; a zero here makes
        /// collecting do nothing.
        /// </summary>
        private int _storageValue;

        /// <summary>
        /// Null means follow the object's own current and next level; a value pins the display to
        /// that level.
        /// </summary>
        private int? _level;

        public void Set(UserRef<SceneObject> sceneObjectRef, int? level = null)
        {
            _sceneObjectRef = sceneObjectRef;
            _level = level;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (_level == null)
            {
                // Live normalized updates are only wanted when showing the object's actual level.
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                return;
            }

            BuildingLevelInfo buildingLevelInfo = BuildingInfoHelper.GetBuildingLevelInfo(sceneObject);
            if (buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || buildingLevelInfo.LocalStorageLimit == null)
            {
                // A building without storage data stops its own normalized updates instead of
                // retrying on each one.
                Subscriber.DisableOnNormalized();
                return;
            }

            RefreshProperties(sceneObject, buildingLevelInfo);
        }

        protected override void Refresh(UserReadContext user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                return;
            }

            int level = _level ?? sceneObject.Level;
            // With a fixed level, the next level is that level plus one, or -1 past the maximum.
            // Example: level 3 with MaxLevel 5 gives 4, and level 5 gives -1.
            int nextLevel = _level == null ? sceneObject.NextLevel : ((_level.Value + 1) <= sceneObject.MaxLevel ? _level.Value + 1 : -1);
            BuildingLevelInfo currBuildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
            if (currBuildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || currBuildingLevelInfo.LocalStorageLimit == null)
            {
                return;
            }

            RefreshProperties(sceneObject, currBuildingLevelInfo);
            ResourceId.Set((int)user.Resources.GetResourceTypeId(currBuildingLevelInfo.LocalStorageLimit));
            BonusTypeId.Set((int)BuildingInfoHelper.GetBuildingBonusType(sceneObject));
            CurrLevelStorageLimit.Set(currBuildingLevelInfo.LocalStorageLimit);
            // With no next level, NextLevelStorageLimit is left as it was.
            if (nextLevel < 0)
            {
                return;
            }

            BuildingLevelInfo nextBuildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(nextLevel);
            if (nextBuildingLevelInfo == null)
            {
                return;
            }

            NextLevelStorageLimit.Set(nextBuildingLevelInfo.LocalStorageLimit);
        }

        private void RefreshProperties(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            if (sceneObject == null)
            {
                return;
            }

            ResStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
            ProducedResources.Set(BuildingInfoHelper.GetProducedResourcesString(sceneObject, buildingLevelInfo));
            // A zero time to full is treated as a full storage.
            TimeSpan storageFullTime = sceneObject.GetLocalStorageFullTime();
            LeftTimeToFillStorage.Set(BuildingInfoHelper.GetStorageFillingLeftTimeString(storageFullTime));
            IsStorageFull.Set(storageFullTime == TimeSpan.Zero);
            // Stored amount divided by the limit, both read with GetAny.
            StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / buildingLevelInfo.LocalStorageLimit.GetAny());
            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }

        public void OnCollectResources()
        {
            // Skips the edit context entirely when the last refresh saw an empty storage.
            if (_storageValue == 0) { return; }

            using (UserEditContext user = AppModel.EditUser())
            {
                user.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(user));
            }
        }
    }
}
