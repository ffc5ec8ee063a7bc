/*
 * Builds the building info tab for one scene object: which sections show, what state and
 * construction info applies, sale and upgrade controls, defence battle parameters and decor
 * achievement progress. Set stores the object reference, title and slot and marks the context for
 * resubscription. Subscribe then listens to the object's construction, type, purchase and removal
 * events and configures the upgrade control. Each Refresh reads the current object and recomputes
 * every property. When the upgrade control starts construction, the handler repoints the tab at
 * the new object, raises the tab's own event and resubscribes.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.Settings;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Base.Forms.BuildingLevelsInfo;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
	public class BuildingInfoTabContext : RefreshableContext
	{
		#region Enums

		/// <summary>
		/// Shortened is 0 and Full is 1; Refresh casts this value straight to
		/// BuildingInfoContext.BuildingInfoMode, so only the numeric values carry over.
		/// </summary>
		public enum Mode
		{
			Shortened,
			Full
		}

		#endregion

		#region Fields

		private UserRef<SceneObject> _sceneObjectRef;
		private UserRef<SceneObject> _currentRobotRef;
		private int? _slotId;
		private bool _isUpgradeObjectControlDirty;
		/// <summary>
		/// Set raises this flag so that the next Refresh records the level the tab was opened at in
		/// _lastFixedLevel.
		/// </summary>
		private bool _firstRefresh;
		private int? _missingAchievementId;
		/// <summary>
		/// With auto-close on, a change from this level closes or replaces the form. For example, a
		/// tab opened at level 3 reacts once an upgrade finishes at level 4.
		/// </summary>
		private int _lastFixedLevel;

		private readonly bool _autoClose;
		private string _formTitle;

		public readonly BoolProperty DefenceButtonsVisibility = new BoolProperty();
		public readonly BoolProperty ConstructionInfoVisibility = new BoolProperty();
		public readonly BoolProperty BattleParametersVisibility = new BoolProperty();
		public readonly BoolProperty AchievementProgressVisibility = new BoolProperty();
		public readonly BoolProperty ShowServerInfo = new BoolProperty();
		public readonly BoolProperty IsCanShowInformation = new BoolProperty();
		public readonly IntProperty DescriptionTypeId = new IntProperty();
		public readonly IntProperty ConstructionInfoTypeId = new IntProperty();
		public readonly IntProperty BuildingStateTypeId = new IntProperty();
		public readonly IntProperty BuildingModeId = new IntProperty();
		public readonly BoolProperty IsBroken = new BoolProperty();
		
		public readonly BuildingDescriptionContext Description = new BuildingDescriptionContext();
		public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
		public readonly BuildingCharacteristicsContext Characteristics = new BuildingCharacteristicsContext();
		public readonly RequiredObjectsContext RequiredObjects = new RequiredObjectsContext();
		public readonly BuildingSaleInfoContext SaleInfo = new BuildingSaleInfoContext();
		public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();
		public readonly DefenceBuildingControlsContext DefenseBuildingControlls = new DefenceBuildingControlsContext();
		public readonly UnitParametersContext BattleParameters = new UnitParametersContext();
		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
		public readonly BoolProperty ShowConstructionInfoControl = new BoolProperty();
		public readonly BoolProperty ShowInstantConstructionInfoControl = new BoolProperty();
		

		#endregion

		#region Ctor

		public BuildingInfoTabContext(bool autoClose = false)
		{
			_autoClose = autoClose;
		}
		#endregion

		#region Events

		public event Action<UserReadContext, SceneObject> OnSceneObjectConstructionStarted;

		#endregion

		#region Public methods

		/// <summary>
		/// Starts from a clean state for the new object: the robot reference is cleared, the mode
		/// is forced to Full and the upgrade control is flagged for reconfiguring before
		/// resubscription.
		/// </summary>
		public void Set(UserRef<SceneObject> objectRef,
					  string formTitle, int? slotId = null)
		{
			_sceneObjectRef = objectRef;
			_slotId = slotId;
			_isUpgradeObjectControlDirty = true;
			_currentRobotRef.Reset();
			_firstRefresh = true;
			_formTitle = formTitle;

			BuildingModeId.Set((int)Mode.Full);

			MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// Delegates to the three-argument Set and then overrides the Full mode with the given one.
		/// A null robot reference leaves the robot cleared by that call.
		/// </summary>
		public void Set(UserRef<SceneObject> objectRef,
						string formTitle, int? slotId, UserRef<SceneObject> currentRobotRef, Mode mode)
		{
			_formTitle = formTitle;
			Set(objectRef, formTitle, slotId);
			BuildingModeId.Set((int)mode);
			if (!currentRobotRef.IsNull)
			{
				_currentRobotRef = currentRobotRef;
			}
		}
		#endregion

		#region Context impl

		/// <summary>
		/// Nothing is subscribed while no object is set, so Refresh also returns early in that
		/// state.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			if (_sceneObjectRef.IsNull)
			{
				return;
			}

			var so = _sceneObjectRef.Get(user);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(so.Buyable.OnChanged);
			Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionFinished);

			// The construction-started handler is detached before SetUpgradeObject may attach it
			// again, so repeated resubscriptions do not stack the handler.
			if (_isUpgradeObjectControlDirty)
			{
				UpgradeObject.OnSceneObjectConstructionStarted -= UpgradeObject_OnSceneObjectChanged;
			}
			SetUpgradeObject(so);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_sceneObjectRef.IsNull)
			{
				return;
			}

			var so = _sceneObjectRef.Get(user);
			if (_firstRefresh)
			{
				_lastFixedLevel = so.Level;
				_firstRefresh = false;
			}

			// Auto-close waits until the object is no longer in progress and its level differs
			// from the recorded one. Types with a custom form reopen in that form, and the
			// previous form is then removed from the stack. Other types just close the current
			// form.
			if (_autoClose && !so.InProgress && so.Level != _lastFixedLevel)
			{
				if (AppViewModel.Forms.HasCustomForm(so.TypeId))
				{
					AppViewModel.Forms.OpenBuilding(_sceneObjectRef);
					AppViewModel.Forms.RemovePrevious();
				}
				else
				{
					AppViewModel.Forms.Close();
				}

				return;
			}

			var bInfo = so.Type.BuildingInfo;
			if (bInfo == null) { return; }

			// The missing achievement is kept in a field because SetStatueProgress, called from
			// SetStateDependentInfo below, reads it. It must be set before that call.
			var buildingState = BuildingInfoHelper.GetBuildingStateType(user, so, out _missingAchievementId);
			var buildingFunction = BuildingInfoHelper.GetBuildingFunctionalType(so);
			var mode = (Mode)BuildingModeId.Value;
			var bLevel = BuildingInfoHelper.GetBuildingLevel(so);
			var bLevelInfo = bInfo.GetLevelInfo(bLevel);
			// The tab's Mode is passed on by numeric value as
			// BuildingInfoContext.BuildingInfoMode.
			var constructionInfoType = BuildingInfoHelper.GetConstructionInfoType(so, buildingState, (BuildingInfoContext.BuildingInfoMode)mode);

			SetStateDependentInfo(user, so, buildingState);
			Characteristics.Set(user, _sceneObjectRef, buildingState);

			ConstructionInfoTypeId.Set((int)constructionInfoType);
			BuildingStateTypeId.Set((int)buildingState);

			DefenceButtonsVisibility.Set(BuildingInfoHelper.GetDefenceButtonsVisibility(so, bInfo, buildingState));
			Description.SetDescriptionInfo(user, so);

			var clusters = AppModel.Auth.GetClusters();
			// Server info appears only for objects whose TypeId is 850, and only when the auth
			// model reports more than one cluster. A null cluster list hides it.
			var showServerInfo = so.TypeId == 850 && clusters != null && clusters.Count > 1;

			ShowServerInfo.Set(showServerInfo);
			if (showServerInfo) { ServerInfo.Set(); }

			var instantUpgradeAvailable = BuildingInfoHelper.IsInstantUpgradeAvailable(user, so);

			ShowInstantConstructionInfoControl.Set(instantUpgradeAvailable);
			// The instant-construction and regular construction controls never show together. The
			// regular one also stays hidden when the construction info type is None.
			ShowConstructionInfoControl.Set(!instantUpgradeAvailable && constructionInfoType != BuildingInfoHelper.BuildingConstructionInfoType.None);

			// A broken building is shown as broken only while no construction is running on it.
			// Construction info is hidden whenever it is broken.
			IsBroken.Set(so.BuildingInfo.Broken && !so.ConstructionInfo.IsInProgress);
			ConstructionInfoVisibility.Set(!so.BuildingInfo.Broken);

			if (buildingFunction == BuildingInfoHelper.BuildingFunctionType.Defense)
			{
				DefenseBuildingControlls.Set(user, so);
			}

			// Battle parameters need a defence building, defence bonus points for the current
			// level and a troop type resolved for the object. SetDefenseBonusPoint resolves that
			// troop type again itself.
			var battleParamsVisibility = buildingFunction == BuildingInfoHelper.BuildingFunctionType.Defense &&
										 bLevelInfo.DefenceBonusPoints != null &&
										 BuildingInfoHelper.GetTroopTypeId(so, bInfo) != null;

			BattleParametersVisibility.Set(battleParamsVisibility);

			if (battleParamsVisibility)
			{
				SetDefenseBonusPoint(user, bInfo, so, bLevelInfo);
			}

			// The more-information button needs a building that is functional or defensive, has
			// more than one level and has the ShowBuildingLevelDetails feature enabled.
			IsCanShowInformation.Set(so.IsBuilding && (so.Type.BuildingInfo.IsFunctional ||
										 so.Type.BuildingInfo.IsDefensive) &&
										 so.MaxLevel > 1 && AppModel.Settings.Features.ShowBuildingLevelDetails);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Locked states show only the required objects. Achievement-locked and unlocked states
		/// show statue progress and sale info. Built objects show sale info with achievement
		/// progress hidden. Any other state leaves these sections unchanged.
		/// </summary>
		private void SetStateDependentInfo(UserReadContext user, SceneObject sceneObject, BuildingInfoHelper.BuildingStateType buildingStateType)
		{
			var buildingState = buildingStateType;
			switch (buildingState)
			{
				case BuildingInfoHelper.BuildingStateType.Locked:
					{
						RequiredObjects.Set(sceneObject);
						break;
					}
				case BuildingInfoHelper.BuildingStateType.LockedRequireAchievement:
					{
						SetStatueProgress(user, sceneObject, buildingStateType);
						SaleInfo.Set(user, sceneObject, _currentRobotRef);
						break;
					}
				case BuildingInfoHelper.BuildingStateType.Unlocked:
					{
						SetStatueProgress(user, sceneObject, buildingStateType);
						SaleInfo.Set(user, sceneObject, _currentRobotRef);
						break;
					}
				case BuildingInfoHelper.BuildingStateType.Build:
					{
						SaleInfo.Set(user, sceneObject, _currentRobotRef);
						AchievementProgressVisibility.Set(false);
						break;
					}
			}
		}

		private void SetDefenseBonusPoint(UserReadContext user, BuildingTypeInfo buildingInfo, SceneObject sceneObject, BuildingLevelInfo levelInfo)
		{
			var troopTypeId = BuildingInfoHelper.GetTroopTypeId(sceneObject, buildingInfo);
			if (!troopTypeId.HasValue) { return; }

			var troopType = StaticData.GetObjectType(troopTypeId.Value);

			// Parameters are shown for the building's troop type at zero, with default source and
			// own ownership, and with this level's info supplying the defence bonus.
			BattleParameters.Set(user, troopType, 0, UnitInfoContext.UnitSource.Default, TroopsOwnerType.Own, levelInfo);
		}

		private void SetStatueProgress(UserReadContext user, SceneObject sceneObject, BuildingInfoHelper.BuildingStateType buildingState)
		{
			// Progress is hidden first and is shown again only by the decor branches below.
			// Non-decor objects, or any early return, keep it hidden.
			AchievementProgressVisibility.Set(false);

			var isDecor = sceneObject.Type.BuildingInfo.GroupId == BuildingGroupId.DecorForLand ||
						  sceneObject.Type.BuildingInfo.GroupId == BuildingGroupId.DecorForSector;

			var isAchievementLocked = buildingState == BuildingInfoHelper.BuildingStateType.LockedRequireAchievement;

			if (isDecor)
			{
				// When the achievement is missing, progress comes from the user's quest state for
				// that prototype. It stays visible only while that quest is not completed.
				if (isAchievementLocked && _missingAchievementId != null)
				{
					var achievementState = user.Quests.GetStateByPrototype(_missingAchievementId.Value);
					if (achievementState == null)
					{
						return;
					}

					StatueProgress.Set(user, achievementState);

					AchievementProgressVisibility.Set(achievementState.StateId != QuestStateId.Completed);
				}
				else
				{
					// Otherwise the first achievement-type requirement is matched against the
					// static stats quest levels.
					var requirements = sceneObject.SaleableInfo.RequiredObjects;
					if (requirements == null)
					{
						return;
					}

					var requiredAchievement = requirements.FirstOrDefault(obj => obj.RequiredType == RequiredType.Achievement);
					if (requiredAchievement == null)
					{
						return;
					}

					foreach (var type in StaticData.Current.QuestData.StatsQuestTypes)
					{
						foreach (var level in type.Levels)
						{
							// A level matches when its PrototypeId plus 200000 equals the
							// requirement's TypeId. For example, PrototypeId 12 matches TypeId
							// 200012. Its RequiredValue is then shown as full progress.
							if ((level.PrototypeId + 200000) != requiredAchievement.TypeId)
							{
								continue;
							}

							StatueProgress.SetFullProgress(level.RequiredValue);
							AchievementProgressVisibility.Set(true);
							break;
						}
					}
				}
			}
		}

		private void SetUpgradeObject(SceneObject so)
		{
			// An object that is neither built nor under construction puts the control in construct
			// mode for its type, slot and robot, and hooks construction-started. Otherwise the
			// control upgrades the existing object. Both paths run only while the dirty flag is
			// set.
			if (!so.IsBuilt && !so.InProgress)
			{
				if (!_isUpgradeObjectControlDirty) { return; }

				UpgradeObject.OnSceneObjectConstructionStarted += UpgradeObject_OnSceneObjectChanged;
				UpgradeObject.SetSceneObjectForContruct(so.Type, _slotId, _currentRobotRef);
			}
			else if (_isUpgradeObjectControlDirty)
			{
				UpgradeObject.SetSceneObjectForUpgrade(_sceneObjectRef);
			}
		}

		/// <summary>
		/// After construction starts, the tab's reference is pointed at the newly created object so
		/// that later refreshes and subscriptions follow it instead of the old one.
		/// </summary>
		private void UpgradeObject_OnSceneObjectChanged(UserReadContext user, SceneObject so)
		{
			_sceneObjectRef.Set(user, so);

			SetUpgradeObject(so);

			if (OnSceneObjectConstructionStarted != null)
			{
				OnSceneObjectConstructionStarted(user, so);
			}
			MarkAsDirtyAndResubscribe();
		}

		#endregion

		/// <summary>
		/// Opens the levels info form with the same object reference and the title passed to Set.
		/// </summary>
		public void OnMoreInformationClick()
		{
			AppViewModel.Forms.Open(FormType.BuildingLevelsInfo, new BuildingLevelsInfoContext.State { SceneObjectRef = _sceneObjectRef, TitleText = _formTitle });
		}
	}
}
