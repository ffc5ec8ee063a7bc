/*
 * Shows a building's local resource storage to the view: the amount stored, the storage limit, the
 * fill ratio, the time left until full and the produced resources, plus the storage limits for
 * this level and the next. Set stores a user reference to the scene object and marks the context
 * dirty. Refresh fills every property, while the normalized refresh, enabled in Subscribe,
 * rebuilds only the storage part shared through RefreshProperties. OnCollectResources uses the
 * amount cached by the last refresh to decide whether to collect.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class ResourcePerfomanceContext : RefreshableContext
    {
        #region Child objects

        /// <summary>
        /// Storage limit of the building's current level, set only by the full Refresh.
        /// </summary>
        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
        /// <summary>
        /// Storage limit of the next level; it is set only when NextLevel is not negative and that
        /// level has level info, and otherwise keeps its previous value.
        /// </summary>
        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
        public readonly IntProperty BonusTypeId = new IntProperty();

        /// <summary>
        /// These values are rebuilt on every full or normalized refresh by RefreshProperties.
        /// </summary>
        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
        public readonly ResourcesContext CurrResAmount = new ResourcesContext();
        public readonly DoubleProperty StoragePercent = new DoubleProperty();
        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
        public readonly BoolProperty IsStorageFull = new BoolProperty();
        public readonly StringProperty ProducedResources = new StringProperty();
        public readonly IntProperty ResourceId = new IntProperty();

        #endregion

        #region Fields

        private UserRef<SceneObject> _sceneObjectRef;
        /// <summary>
        /// Amount in local storage at the last refresh, truncated to int; OnCollectResources skips
        /// collecting when it is zero.
        /// </summary>
        private int _storageValue;

        #endregion

        public ResourcePerfomanceContext()
        {
            
        }

        public void Set(UserRef<SceneObject> sceneObjectRef)
        {
            _sceneObjectRef = sceneObjectRef;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Only the normalized callback is registered, so RefreshOnNormalized keeps the storage
            // values moving between full refreshes.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
                return;

            BuildingLevelInfo buildingLevelInfo = sceneObject.GetBuildingLevelInfo();
            // With no level info, local storage or storage limit there is nothing to show, so the
            // normalized updates are switched off instead of failing the same check again on each
            // call.
            if (buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || buildingLevelInfo.LocalStorageLimit == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            RefreshProperties(sceneObject, buildingLevelInfo);
        }

        protected override void Refresh(UserReadContext user)
        {
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
                return;

            BuildingLevelInfo buildingLevelInfo = sceneObject.GetBuildingLevelInfo();
            if (buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || buildingLevelInfo.LocalStorageLimit == null)
                return;

            RefreshProperties(sceneObject, buildingLevelInfo);

            // The resource id comes from the storage limit's resources, so it follows whichever
            // resource this building stores.
            ResourceId.Set((int)user.Resources.GetResourceTypeId(buildingLevelInfo.LocalStorageLimit));
            BonusTypeId.Set((int)BuildingInfoHelper.GetBuildingBonusType(sceneObject));
            CurrLevelStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);
            // A negative NextLevel means there is no next level to show.
            if (sceneObject.NextLevel < 0)
                return;

            BuildingLevelInfo nextLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.NextLevel);
            if (nextLevelInfo == null)
                return;

            NextLevelStorageLimit.Set(nextLevelInfo.LocalStorageLimit);
        }

        private void RefreshProperties(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            if (sceneObject == null)
                return;

            ResStorageLimit.Set(buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);
            ProducedResources.Set(BuildingInfoHelper.GetProducedResourcesString(sceneObject, buildingLevelInfo));

            var sceneObjLocalStorageFullTime = sceneObject.GetLocalStorageFullTime();
            LeftTimeToFillStorage.Set(BuildingInfoHelper.GetStorageFillingLeftTimeString(sceneObjLocalStorageFullTime));
            // A zero time span until full is read as the storage already being full.
            IsStorageFull.Set(sceneObjLocalStorageFullTime == TimeSpan.Zero);
            // Fill ratio from GetAny on both sets, for example 150 stored against a limit of 600
            // gives 0.25.
            StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / buildingLevelInfo.LocalStorageLimit.GetAny());
            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }

        public void OnCollectResources()
        {
            if (_storageValue == 0)
                return;

            // Collecting needs a write context, and the scene object is resolved again through
            // that context rather than reused from the last refresh.
            using (var cont = AppModel.EditUser())
                cont.Sector.ClickResourceBuilding(_sceneObjectRef.Get(cont));

        }
    }
}
