/*
 * Shows a resource building's local storage: the amount against the current level's limit, the
 * fill fraction, the time until full, the next level's limit and the resource kind. Refresh does a
 * full pass. The subscriber's normalized callback recomputes only the changing storage values,
 * through RefreshProperties, and OnDisabled turns that callback off. OnCollectResources sends the
 * collect action for the stored object.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using System;
using Resources = Assets.Model.Gameplay.Common.Resources;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingResPerfomanceContext : RefreshableContext
    {
        public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
        public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
        public readonly BoolProperty NextLevelStorageLimitVisibility = new BoolProperty();
        public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
        public readonly ResourcesContext CurrResAmount = new ResourcesContext();
        public readonly DoubleProperty StoragePercent = new DoubleProperty();
        public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
        public readonly BoolProperty IsStorageFull = new BoolProperty();

        #region BuildingResInfo

        public readonly StringProperty ProducedResources = new StringProperty();
        public readonly BoolProperty IsSteelResource = new BoolProperty();
        public readonly IntProperty ResourceId = new IntProperty();
        #endregion

        private UserRef<SceneObject> _sceneObjectRef;
        /// <summary>
        /// Stored amount, truncated to int, as of the last refresh.
        /// </summary>
        private int _storageValue;
        /// <summary>
        /// True once a refresh has seen the storage at or above the limit.
        /// </summary>
        private bool _storageFullShown;
        /// <summary>
        /// Level info chosen by the last RefreshProperties call. Refresh reads it afterwards.
        /// </summary>
        private BuildingLevelInfo _buildingLevelInfo;
        
        public void Set(UserRef<SceneObject> sceneObjectRef)
        {
            _sceneObjectRef = sceneObjectRef;
            // Stores the reference and marks the context dirty; the values are computed on the
            // next Refresh.
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var so = _sceneObjectRef.Get(user);
            RefreshProperties(user, so, false);
        }

        protected override void Refresh(UserReadContext user)
        {
            var so = _sceneObjectRef.Get(user);
            // Passing true makes RefreshProperties fill the values even when the storage is
            // already full.
            RefreshProperties(user, so, true);

            if (so == null || _buildingLevelInfo == null || _buildingLevelInfo.LocalStorageLimit == null || _buildingLevelInfo.Resources == null)
                return;

            // A positive Titanite limit marks the building as a steel producer.
            IsSteelResource.Set(_buildingLevelInfo.LocalStorageLimit.Titanite > 0);
            ResourceId.Set((int)user.Resources.GetResourceTypeId(_buildingLevelInfo.LocalStorageLimit));
            NextLevelStorageLimitVisibility.Set(so.NextLevel > 0);

            if (_buildingLevelInfo == null)
                return;

            CurrLevelStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
            // A negative NextLevel means there is no next level, so the next-level limit is not
            // set.
            if (so.NextLevel < 0)
                return;
            var newLvlInfo = so.Type.BuildingInfo.GetLevelInfo(so.NextLevel);
            if (newLvlInfo == null)
                return;
            NextLevelStorageLimit.Set(newLvlInfo.LocalStorageLimit);
        }

        private void RefreshProperties(UserReadContext user, SceneObject sceneObject, bool firstSet)
        {
            if (sceneObject == null)
                return;

            // A built object uses its current level; an unbuilt one uses the level it will be
            // built at.
            var level = sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;
            // A level past the number of level infos leaves every value unchanged.
            if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length)
                return;

            _buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);

            // On periodic updates, nothing is recomputed once storage has reached the limit and
            // that full state has been shown. The first call always fills the values.
            if (_buildingLevelInfo == null || sceneObject.BuildingInfo.LocalStorage == null || _buildingLevelInfo.LocalStorageLimit == null
            || sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit) && !firstSet && _storageFullShown)
                return;

            // Recording this lets later normalized refreshes skip work while the storage stays
            // full. Once collecting drops the storage below the limit, updates resume.
            _storageFullShown = sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit);

            ResStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
            CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);

            // For example, storage 600 with a limit of 1000 gives "600 / 1000".
            ProducedResources.Set(string.Format("{0} / {1}", (long)sceneObject.BuildingInfo.LocalStorage.GetAny(), _buildingLevelInfo.LocalStorageLimit.GetAny()));

            var localStorageTime = sceneObject.GetLocalStorageFullTime();
            var time = DateFormatHelper.GetDateTimeString(localStorageTime, DateFormatModes.Full, false, false);
            var full = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");
            // A zero time until full shows the localized "full" text instead of a duration.
            LeftTimeToFillStorage.Set(localStorageTime == TimeSpan.Zero ? full : time);

            IsStorageFull.Set(localStorageTime == TimeSpan.Zero);
            // Filled amount divided by the limit.
            StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / _buildingLevelInfo.LocalStorageLimit.GetAny());

            _storageValue = (int)sceneObject.BuildingInfo.LocalStorage.GetAny();
        }
        public void OnCollectResources()
        {
            // Nothing is sent when the last refresh saw an empty storage.
            if (_storageValue == 0)
                return;

            // Collecting changes user data, so it runs in an edit context rather than a read
            // context.
            using (var user = AppModel.EditUser())
            {
                var sceneObject = _sceneObjectRef.Get(user);
                user.Sector.ClickResourceBuilding(sceneObject);
            }
        }
    }

}
