/*
 * Shows a resource building's local storage: amount against limit, fill percentage, time until
 * full, and the current and next level limits. Set stores the object and marks the context dirty.
 * A full Refresh updates everything, while normalization ticks, enabled in Subscribe and disabled
 * in OnDisabled, update only the storage figures. Once storage reaches its limit and that full
 * state has been shown, ticks stop updating until the next full Refresh. OnCollectResources asks
 * the sector to collect from the building when the last shown amount is non-zero.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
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
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
	public class BuildingResPerfomanceContext : RefreshableContext
	{
		#region Fields
		private UserRef<SceneObject> _sceneObjectRef;

		private int _storageValue;
		/// <summary>
		/// True once the last update saw storage at or above the limit. RefreshProperties uses it
		/// to skip further tick updates.
		/// </summary>
		private bool _storageFullShown;
		/// <summary>
		/// Level info cached by RefreshProperties. Refresh then reads it for the limit and resource
		/// type.
		/// </summary>
		private BuildingLevelInfo _buildingLevelInfo;

		public readonly ResourcesContext CurrLevelStorageLimit = new ResourcesContext();
		public readonly ResourcesContext NextLevelStorageLimit = new ResourcesContext();
		public readonly BoolProperty NextLevelStorageLimitVisibility = new BoolProperty();
		public readonly ResourcesContext ResStorageLimit = new ResourcesContext();
		public readonly ResourcesContext CurrResAmount = new ResourcesContext();
		public readonly DoubleProperty StoragePercent = new DoubleProperty();
		public readonly StringProperty LeftTimeToFillStorage = new StringProperty();
		public readonly BoolProperty IsStorageFull = new BoolProperty();
		public readonly StringProperty ProducedResources = new StringProperty();
		public readonly BoolProperty IsSteelResource = new BoolProperty();

		// For icon tag
		public readonly IntProperty ResourceId = new IntProperty();

		#endregion

		#region Ctor

		public BuildingResPerfomanceContext()
		{}

		#endregion

		#region Public methods
		public void Set(UserRef<SceneObject> sceneObjectRef)
		{
			_sceneObjectRef = sceneObjectRef;
			MarkAsDirty();
		}
		#endregion

		#region Context impl

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		protected override void OnDisabled()
		{
			Subscriber.DisableOnNormalized();
		}

		#endregion

		#region RefreshableContext impl

		/// <summary>
		/// Runs on each normalization tick. Passing false skips the update once storage has reached
		/// the limit and that full state has been shown.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			var sceneObject = _sceneObjectRef.Get(user);

			RefreshProperties(sceneObject, false);
		}

		protected override void Refresh(UserReadContext user)
		{
			var sceneObject = _sceneObjectRef.Get(user);

			RefreshProperties(sceneObject, true);

			if (sceneObject == null || _buildingLevelInfo == null || _buildingLevelInfo.LocalStorageLimit == null || _buildingLevelInfo.Resources == null) { return; }

			IsSteelResource.Set(_buildingLevelInfo.LocalStorageLimit.Titanite > 0);
			ResourceId.Set((int)user.Resources.GetResourceTypeId(_buildingLevelInfo.LocalStorageLimit));

			// The next level limit is shown only for a positive next level. A negative next level
			// also stops the update before that limit is read.
			NextLevelStorageLimitVisibility.Set(sceneObject.NextLevel > 0);
			if (_buildingLevelInfo == null) { return; }
			CurrLevelStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);

			if (sceneObject.NextLevel < 0) { return; }

			var nextLvlInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.NextLevel);
			if (nextLvlInfo == null) { return; }
			NextLevelStorageLimit.Set(nextLvlInfo.LocalStorageLimit);
		}

		private void RefreshProperties(SceneObject sceneObject, bool firstSet)
		{
			if (sceneObject == null) { return; }

			// An unbuilt object shows the figures of the level it would be built at.
			var level = sceneObject.IsBuilt ? sceneObject.Level : sceneObject.NextLevel;

			if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length) { return; } // in case of decorations

			_buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);

			// The skip applies only on ticks: a full refresh always rewrites the values, even when
			// storage is already full.
			if (_buildingLevelInfo == null ||
				sceneObject.BuildingInfo.LocalStorage == null ||
				_buildingLevelInfo.LocalStorageLimit == null ||
				sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit) && !firstSet && _storageFullShown) { return; }

			_storageFullShown = sceneObject.BuildingInfo.LocalStorage.GreaterOrEquals(_buildingLevelInfo.LocalStorageLimit);

			ResStorageLimit.Set(_buildingLevelInfo.LocalStorageLimit);
			CurrResAmount.Set(sceneObject.BuildingInfo.LocalStorage);

			ProducedResources.Set(string.Format("{0} / {1}",
						(long)sceneObject.BuildingInfo.LocalStorage.GetAny(),
						_buildingLevelInfo.LocalStorageLimit.GetAny()));

			var timeToFill = sceneObject.GetLocalStorageFullTime();
			var dateTimeString = FormatHelper.GetDateTimeString(timeToFill, DateFormatModes.Full, false, false, false, false);
			var fullCapacityString = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");
			// A zero fill time shows the localized storage-full text instead of a duration and
			// also sets IsStorageFull.
			LeftTimeToFillStorage.Set(timeToFill != TimeSpan.Zero ? dateTimeString : fullCapacityString);
			IsStorageFull.Set(timeToFill == TimeSpan.Zero);

			// The fraction of storage used, for example 250 of 1000 gives 0.25.
			StoragePercent.Set(sceneObject.BuildingInfo.LocalStorage.GetAny() / _buildingLevelInfo.LocalStorageLimit.GetAny());
			// The amount is truncated to an int, so any amount below 1 counts as zero and blocks
			// collection.
			_storageValue = (int) sceneObject.BuildingInfo.LocalStorage.GetAny();
		}

		public void OnCollectResources()
		{
			// Collecting is skipped when the last shown amount was zero. The building is then
			// fetched again through an edit context.
			if (_storageValue == 0)
			{
				return;
			}

			using (var context = AppModel.EditUser())
			{
				context.Sector.TryClickResourceBuilding(_sceneObjectRef.Get(context));
			}
		}
		#endregion
	}
}
