/*
 * Drives a build-or-upgrade control for one scene object. It tracks either an existing object
 * (upgrade mode) or a type plus slot still to be built (construct mode), derives one of four
 * states from the object's construction info, and fills bindable properties for visibility, button
 * texts, progress and boost cost. Subscribe resolves the object and hooks its change events;
 * Refresh and RefreshOnNormalized always run RefreshState before RefreshFull, because the latter
 * switches on the state. Click handlers check availability, confirm the price through
 * MiniBankHelper, then run a repair, buy, upgrade, robot-upgrade, cancel or boost command. Once a
 * buy command starts, the context switches itself to upgrade mode for the new object.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Notifications;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class UpgradeObjectContext : RefreshableContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Cached by RefreshFull and read by the click handlers and by Refresh's unlock rule, so it
		/// reflects the last refresh rather than the live object.
		/// </summary>
		private bool _isBroken;
		/// <summary>
		/// Copied from Type.IsBuilding in RefreshFull; the upgrade, instant, cancel and boost paths
		/// all bail out while it is false, which includes the time before the first refresh.
		/// </summary>
		private bool _isBuilding;

		/// <summary>
		/// Written only by RefreshState; it starts as Idle, the enum default.
		/// </summary>
		private State _state;

		/// <summary>
		/// Empty in construct mode until Subscribe stores the buying object for _typeToBuild in it.
		/// </summary>
		private UserRef<SceneObject> _sceneObjectRef;
		private SceneObjectType _typeToBuild;
		private int? _slotId;
		/// <summary>
		/// True when a next level exists and it takes a nonzero number of construction seconds.
		/// Refresh computes it after RefreshFull, so RefreshFull sees the value from the previous
		/// pass while RefreshAnimation sees the new one.
		/// </summary>
		private bool _notImmidiateConstruction;

		/// <summary>
		/// The InProgress value last seen by RefreshAnimation; progress numbers are written only
		/// when it flips. Refresh resets it to false, so a full refresh rewrites them whenever the
		/// object is in progress.
		/// </summary>
		private bool _wereInProgress;

		/// <summary>
		/// Set and cleared by the free boost command's starting and finished callbacks; while true,
		/// cancel and boost clicks are ignored.
		/// </summary>
		private bool _isBoostProcessInProgress;
		/// <summary>
		/// Last boost price from RefreshSimple, later used as the price of a forced paid boost. It
		/// is not updated while the state is Idle or non-boostable.
		/// </summary>
		private Resources _boostCost;

		/// <summary>
		/// The robot being replaced; when set, the button reads "replace", the price is reduced by
		/// this robot's level-1 price, and the action becomes UpgradeRobot.
		/// </summary>
		private UserRef<SceneObject> _currentRobotRef;

		/// <summary>
		/// True only in construct mode without a robot to replace; it routes the action and instant
		/// clicks to buy commands and makes RefreshOnNormalized switch off ticks.
		/// </summary>
		private bool _isConstructGoing;

		public readonly Property<bool> ProgressVisibility = new Property<bool>();
		public readonly Property<bool> UpgradeControllVisibility = new Property<bool>();
		public readonly Property<bool> CancelVisibility = new Property<bool>();
		public readonly Property<bool> BoostVisability = new Property<bool>();
		public readonly Property<bool> FreeBoost = new Property<bool>();

		public readonly StringProperty BoostText = new StringProperty();
		public readonly FloatProperty WorkProgress = new FloatProperty();
		public readonly FloatProperty ConstructionLeftSeconds = new FloatProperty();
		public readonly StringProperty ActionButtonText = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly StringProperty DurationText = new StringProperty();

		public readonly BoolProperty ForceBoost = new BoolProperty();
		public readonly BoolProperty IsUpgradable = new BoolProperty();
		public readonly BoolProperty IsEnoughRes = new BoolProperty();
		public readonly BoolProperty ActionButtonVisibility = new BoolProperty();
		public readonly BoolProperty IsUnlocked = new BoolProperty();
		public readonly BoolProperty DurationTextVisibility = new BoolProperty();

		public readonly StringProperty InstantActionButtonText = new StringProperty();

		/// <summary>
		/// Raised from the buy command's starting callback after the context has already switched
		/// to the new object.
		/// </summary>
		public event Action<UserReadContext, SceneObject> OnSceneObjectConstructionStarted;

		public UpgradeObjectContext()
		{
		}

		/// <summary>
		/// Switches to upgrade mode: clears the type to build, the construct flag and the robot,
		/// and resubscribes. The slot id is kept; CallBuyCmd clears it on success.
		/// </summary>
		public void SetSceneObjectForUpgrade(UserRef<SceneObject> sceneObjectRef)
		{
			_typeToBuild = null;
			_isConstructGoing = false;
			_sceneObjectRef = sceneObjectRef;
			_currentRobotRef.Reset();

			MarkAsDirtyAndResubscribe();
			IsUpgradable.Set(true);
		}

		/// <summary>
		/// Switches to construct mode without resubscribing. A non-empty currentSotRef means a
		/// robot replacement, so _isConstructGoing stays false and the action later goes through
		/// UpgradeRobot.
		/// </summary>
		public void SetSceneObjectForContruct(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
		{
			_sceneObjectRef.Reset();
			_isConstructGoing = currentSotRef.IsNull;
			_slotId = slotId;
			_typeToBuild = type;
			_currentRobotRef = currentSotRef;
		}

		protected override void Subscribe(UserReadContext user)
		{
			SceneObject sceneObject;
			// In construct mode the object comes from user.Buying for the chosen type and is
			// stored, so later Get calls return it; with neither a reference nor a type, nothing
			// is subscribed.
			if (_sceneObjectRef.IsNull)
			{
				if (_typeToBuild == null)
					return;
				sceneObject = user.Buying.GetBuyingObject(_typeToBuild);
				_sceneObjectRef.Set(user, sceneObject);
			}
			else
			{
				sceneObject = _sceneObjectRef.Get(user);
			}

			// Refreshes are triggered by buyability changes, building removals, construction
			// start, type changes and normalization ticks.
			Subscriber.Enable(sceneObject.Buyable.OnChanged);
			Subscriber.Enable(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			SceneObject so = _sceneObjectRef.Get(user);
			// If the reference no longer resolves, all subscriptions are dropped and the
			// properties keep their last values.
			if (so == null)
			{
				Subscriber.Unsubscribe();
				return;
			}

			RefreshState(user, so);
			RefreshFull(user, so);
			RefreshObject(so);
			_wereInProgress = false;
			// Example: NextLevel 3 whose level info has 60 construction seconds gives true; a
			// NextLevel of 0 or below gives false without looking up level info.
			_notImmidiateConstruction = so.NextLevel > 0
				&& so.Type.SaleableInfo.GetLevelInfo(so.NextLevel).ConstructionSeconds != 0;
			RefreshAnimation(so);
			bool isBuilding = so.BuildingInfo != null && so.ConstructionInfo.IsInProgress;
			bool hasNextLevel = so.NextLevel > 0;
			bool isBroken = so.BuildingInfo != null && so.BuildingInfo.Broken;

			// Shown when there is a next level, when construction is running, or when a broken
			// object is not a robot.
			UpgradeControllVisibility.Set(hasNextLevel || isBuilding || (isBroken
				&& so.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot));

			// Broken objects are always unlocked so they can be repaired; otherwise an object is
			// unlocked when nothing is missing or every missing requirement is a black market pack
			// item (All on an empty list is true).
			if (_isBroken)
				IsUnlocked.Set(true);
			else
				IsUnlocked.Set(so.Buyable.MissingObjects == null || so.Buyable.MissingObjects.All(o =>
				o.RequiredType == RequiredType.BlackMarketPackItem));
		}

		/// <summary>
		/// Per-tick refresh. In construct mode it turns ticks off. Once construction is neither
		/// starting nor in progress and has no time left, RefreshObject decides whether ticks
		/// continue; otherwise the countdown and animation are updated.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (_isConstructGoing)
			{
				Subscriber.DisableOnNormalized();
				return;
			}
			SceneObject so = _sceneObjectRef.Get(user);
			RefreshState(user, so);
			RefreshFull(user, so);
			if (!so.ConstructionInfo.IsStartingProgress && !so.ConstructionInfo.IsInProgress
					&& so.ConstructionInfo.LeftTime == null)
			{
				RefreshObject(so);
				return;
			}
			// RefreshFull has already called RefreshSimple when the state is not Idle, so on such
			// ticks it runs twice.
			RefreshSimple(so, user);
			RefreshAnimation(_sceneObjectRef.Get(user));
		}

		private void RefreshObject(SceneObject sceneObject)
		{
			// Ticks are kept only while the object reports InProgress.
			if (sceneObject.InProgress)
				Subscriber.EnableOnNormalized();
			else
				Subscriber.DisableOnNormalized();
		}

		private void RefreshFull(UserReadContext user, SceneObject sceneObject)
		{
			// These caches are refreshed here first, because the click handlers rely on them.
			_isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
			_isBuilding = sceneObject.Type.IsBuilding;
			switch (_state)
			{
				case State.Idle:
					ProgressVisibility.Set(false);
					break;
				case State.InProgressCancelable:
					ProgressVisibility.Set(_notImmidiateConstruction);
					BoostVisability.Set(true);
					CancelVisibility.Set(true);
					break;
				case State.InProgressNonCancelable:
					ProgressVisibility.Set(_notImmidiateConstruction);
					BoostVisability.Set(true);
					CancelVisibility.Set(false);
					break;
				case State.InProgressNonCancelableNonBoostable:
					// In the non-boostable state, a broken object shows progress even when its
					// construction would be instant.
					ProgressVisibility.Set(_notImmidiateConstruction || _isBroken);
					BoostVisability.Set(false);
					CancelVisibility.Set(false);
					break;
			}
			bool inProgress = ProgressVisibility.Value || sceneObject.ConstructionInfo.IsInProgress;
			// The action button is hidden while progress is shown or construction is running, and
			// for a built robot unless its type id is 800.
			ActionButtonVisibility.Set(!inProgress
				&& !(sceneObject.Type.BuildingInfo.DefensiveKind == DefensiveKind.Robot
				&& sceneObject.TypeId != 800
				&& sceneObject.IsBuilt));

			bool localStorageOk = user.Construction.CheckLocalStorage(sceneObject);

			// Texts are chosen by first match: repair, upgrade, research, replace, build for type
			// id 800, hire for robots, then build. Because && binds tighter than ||, level 1 with
			// local storage passing is not an upgrade and falls through, while level 1 failing
			// storage or level 2 passing it shows "upgrade". InstantActionButtonText is set only
			// in some branches and otherwise keeps its old value.
			if (_state == State.Idle)
			{
				if (_isBroken)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-repair");
				}
				else if (sceneObject.Level != 0 && !localStorageOk
					|| (sceneObject.Level > 1 && localStorageOk)
					|| sceneObject.TypeId == 110)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-upgrade");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantUpgrade");
				}
				else if (sceneObject.Type.IsTechnology)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-research");
				}
				else if (!_currentRobotRef.IsNull)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-replace");
				}
				else if (sceneObject.TypeId == 800)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
				}
				else if (sceneObject.Type.BuildingInfo.DefensiveKind == DefensiveKind.Robot)
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-hire");
				}
				else
				{
					ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
					InstantActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-instantBuild");
				}
			}
			else
			{
				RefreshSimple(sceneObject, user);
			}
		}

		private void RefreshSimple(SceneObject sceneObject, UserReadContext user)
		{
			if (_state != State.Idle)
			{
				// The "started" text is overwritten below whenever the remaining time is shown.
				if (sceneObject.ConstructionInfo.IsStartingProgress)
					DurationText.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
				TimeSpan? t = sceneObject.ConstructionInfo.LeftTime;
				// Text appears only when more than one second remains in absolute value; with 0.5
				// s left it is hidden and the boost price is not recomputed either.
				bool showText = t != null && Math.Abs(t.Value.TotalSeconds) > 1;
				DurationTextVisibility.Set(showText);
				if (!showText)
					return;
				DurationText.Set(FormatHelper.GetDateTimeString(t.Value, DateFormatModes.Full, true, false, false, false));
				// The non-boostable state needs no boost price.
				if (_state == State.InProgressNonCancelableNonBoostable)
					return;
				_boostCost = user.Shop.GetInstantObjectBoostPrice(sceneObject);
				if (_boostCost == null)
					return;
				// A boost is free when its gold price is zero; the cost is formatted with no
				// decimal places.
				FreeBoost.Set(_boostCost.GoldMoney == 0);
				BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
				BoostText.Set(!FreeBoost ? Localizer.Instance.Localize("forms-techInfo-boost")
					: Localizer.Instance.Localize("forms-techInfo-freeBoost"));

				// Forced means no time-boost items are owned and the boost is not free;
				// OnBoostClick then asks for payment directly instead of opening the boost form.
				ForceBoost.Set(!user.BlackMarket.BoughtItems.HasTimeBoostItems(user.Normalization.Time)
					&& !FreeBoost.Value);
				IsEnoughRes.Set(true);
			}
		}

		private void RefreshState(UserReadContext user, SceneObject sceneObject)
		{
			// Construction counts only when starting or in progress and either the type is
			// defensive or its next level is not instant. Example: a non-defensive object whose
			// next level has 0 construction seconds stays Idle even while in progress.
			var isConstructing = sceneObject.ConstructionInfo != null && (sceneObject.ConstructionInfo.IsStartingProgress
				|| sceneObject.ConstructionInfo.IsInProgress)
				&& (sceneObject.Type.BuildingInfo.IsDefensive || !IsObjectConstructionInstant(sceneObject));
			var isInProgressBroken = isConstructing && sceneObject.IsBuilding && sceneObject.BuildingInfo.Broken;
			var cancelAllowed = !sceneObject.Type.IsBuilding || !sceneObject.Type.BuildingInfo.CancelIsNotAllowed;
			// Despite the name, this only checks that a positive remaining time exists.
			var hasResourcesLeftForCanceling = sceneObject.ConstructionInfo != null
				&& sceneObject.ConstructionInfo.LeftTime != null
				&& sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds > double.Epsilon;
			bool canBeCanceled = false;
			if (!isInProgressBroken && cancelAllowed)
			{
				// Cancel is possible only when the shop reports a cancel time, and never for a
				// broken object under construction or a building type whose cancel is not allowed.
				int? secs = user.Shop.GetCancelTimeLeftSeconds(sceneObject);
				canBeCanceled = isConstructing && secs != null && hasResourcesLeftForCanceling;
			}
			// Non-building types may always be boosted; buildings need boosting allowed and time
			// left, and a broken object under construction never can be.
			bool boostAllowed = !sceneObject.Type.IsBuilding
					|| (sceneObject.Type.IsBuilding && !sceneObject.Type.BuildingInfo.BoostIsNotAllowed
					&& hasResourcesLeftForCanceling);
			boostAllowed = boostAllowed && !isInProgressBroken;

			// Example: a building under construction with 30 s left, boost allowed and a null
			// cancel time from the shop becomes InProgressNonCancelable; without boost permission
			// the result is non-boostable regardless of cancel.
			State newState = State.Idle;
			if (isConstructing && hasResourcesLeftForCanceling)
			{
				if (!boostAllowed)
				{
					newState = State.InProgressNonCancelableNonBoostable;
				}
				else
				{
					newState = !canBeCanceled ? State.InProgressNonCancelable : State.InProgressCancelable;
				}
			}
			// Logged only on a change, so per-tick refreshes do not repeat the message.
			if (_state != newState)
			{
				Log.Info("New State = " + newState);
			}
			_state = newState;
		}

		/// <summary>
		/// The live object is read in a short read scope; clicks are ignored while it is missing or
		/// in progress. Broken objects are repaired; otherwise the availability check runs, gets
		/// ExecuteUpgradeCmd as the callback for its resource popups, and the upgrade runs at once
		/// only if the check passes.
		/// </summary>
		private void OnActionClick()
		{
			if (_sceneObjectRef.IsNull)
				return;
			using (var user = AppModel.ReadUser())
			{
				SceneObject so = _sceneObjectRef.Get(user);
				if (so == null || so.ConstructionInfo.IsInProgress)
					return;
			}
			if (_isBroken)
			{
				new RepairBuildingCmd(_sceneObjectRef).Execute();
			}
			else
			{
				bool objectsChecked = CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef,
					false, ExecuteUpgradeCmd);
				if (!objectsChecked)
					return;

				ExecuteUpgradeCmd();
			}
		}

		private void ExecuteUpgradeCmd()
		{
			if (!_isBuilding)
				return;

			// When a robot is being replaced, the id of the type to build marks the robot path.
			int? robotTypeId = _currentRobotRef.IsNull ? (int?)null : _typeToBuild.Id;
			Action upgradeAction;
			if (_isConstructGoing)
			{
				// Construct mode cannot proceed without both a type and a slot.
				if (_typeToBuild == null || _slotId == null)
					throw new InvalidOperationException("Cannot construct building: missing arguments");
				upgradeAction = ConstructBuilding;
			}
			else
			{
				// A plain upgrade whose status is not CanBeBought opens the availability popup
				// instead of charging.
				if (robotTypeId == null && !CanUpgradeBuilding(_sceneObjectRef))
				{
					AppViewModel.Popups.Open(PopupType.ConstructionAvailability,
						new ConstructionAvailabilityContext.State { CurrentSceneObjectRef = _sceneObjectRef });
					return;
				}
				else
				{
					if (robotTypeId == null)
						upgradeAction = UpgradeBuilding;
					else
						upgradeAction = UpgradeRobot;
				}
			}
			Resources price;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				price = GetPrice(user);
			}
			// The chosen action runs only from the confirmation's OK callback, after the price has
			// been validated.
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				Price = price,
				OnOkCallback = upgradeAction
			});
		}

		/// <summary>
		/// Price of the next level, or null when no object is tracked. For a robot replacement the
		/// result is Resources.Substract of that price and the current robot's level-1 price.
		/// </summary>
		private Resources GetPrice(UserReadContext user)
		{
			if (_sceneObjectRef.IsNull)
				return null;
			SceneObject sceneObject = _sceneObjectRef.Get(user);
			var price = user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel, true);
			if (_currentRobotRef.IsNull)
				return price;
			Resources robotRes = user.Shop.GetPrice(_currentRobotRef.Get(user).Type, 1, true);
			price = Resources.Substract(price, robotRes);
			return price;
		}

		private void ConstructBuilding()
		{
			CallBuyCmd();
		}

		/// <summary>
		/// Prefers the robot reference for the form opened on success; the command itself upgrades
		/// _currentRobotRef to _typeToBuild. On success the building info form is reopened and the
		/// previous form is removed.
		/// </summary>
		private void UpgradeRobot()
		{
			var soRef = !_currentRobotRef.IsNull ? _currentRobotRef : _sceneObjectRef;
			if (soRef.IsNull || _typeToBuild == null)
				return;
			var cmd = new UpgradeRobotCmd(_currentRobotRef, _typeToBuild.Id);
			cmd.IfOk(c =>
			{
				AppViewModel.Forms.Open(FormType.BuildingInfoForm,
					new BuildingInfoContext.State(soRef));
				AppViewModel.Forms.RemovePrevious();
			});
			cmd.Execute();
		}

		private void UpgradeBuilding()
		{
			if (_sceneObjectRef.IsNull)
				return;
			var cmd = new UpgradeBuildingCmd(_sceneObjectRef);
			// After a successful upgrade, the worker popup may be offered.
			cmd.IfOk(c =>
			{
				CallConstructionWorkerPopup();
			});
			cmd.Execute();
		}

		/// <summary>
		/// The instant path needs the availability check (with no callback) to pass and the object
		/// to be a building that is not broken and not a robot replacement. The check runs first,
		/// so its popups can appear even when a later condition fails. The price is the instant
		/// price of the next level.
		/// </summary>
		private void OnInstantClick()
		{
			if (_sceneObjectRef.IsNull)
				return;
			using (var user = AppModel.ReadUser())
			{
				SceneObject so = _sceneObjectRef.Get(user);
				if (so == null || so.ConstructionInfo.IsInProgress)
					return;
			}
			if (CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef, true)
					&& !_isBroken && _isBuilding && _currentRobotRef.IsNull)
			{
				Resources gold;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var so = _sceneObjectRef.Get(user);
					gold = user.Shop.GetInstantPrice(so.Type, so.NextLevel);
				}
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = gold,
					OnOkCallback = ExecuteCommand
				});
			}
		}

		/// <summary>
		/// Confirmed instant action: construct mode buys with the instant flag; otherwise the
		/// instant upgrade runs only while StatusForInstantBuying is CanBeBought, else the
		/// availability popup opens.
		/// </summary>
		private void ExecuteCommand()
		{
			if (_isConstructGoing)
			{
				if (_typeToBuild == null || _slotId == null)
					throw new InvalidOperationException("Cannot construct building: missing arguments");
				CallBuyCmd(true);
			}
			else
			{
				if (CanUpgradeBuilding(_sceneObjectRef, true))
				{
					new UpgradeBuildingCmd(_sceneObjectRef, true).Execute();
				}
				else
				{
					AppViewModel.Popups.Open(PopupType.ConstructionAvailability,
						new ConstructionAvailabilityContext.State { CurrentSceneObjectRef = _sceneObjectRef });
					return;
				}
			}
		}

		private void CallConstructionWorkerPopup()
		{
			using (var user = AppModel.ReadUser())
			{
				var so = _sceneObjectRef.Get(user);
				// Applies only to a building with type id 110 that is now at level 2, and only
				// while fewer than 4 construction workers exist.
				var isConstructionWorker = so.IsBuilding && so.TypeId == 110
					&& so.Level == 2;
				if (!isConstructionWorker)
					return;
				var workers = user.ConstructionData.ConstructionWorkersCount;
				if (workers >= 4)
					return;
				// The first first-deposit quest with a deadline and a positive worker bonus opens
				// the alert; the rest are skipped.
				foreach (var questState in user.Quests.GetFirstDepositStates())
				{
					Quest q = user.Quests[questState.QuestId];
					var bonus = user.Quests.GetBonuses(q, questState);
					if (bonus != null && questState.TimeDeadline != null && bonus.ConstructionWorkers > 0)
					{
						AppViewModel.Alerts.Open(PopupType.ConstructionWorkerPopup,
							new ConstructionWorkerPopupContext.State
							{
								TimeDeadLine = questState.TimeDeadline.Value,
								AggressivePackState = new UserRef<QuestState>(user, questState)
							});
						return;
					}
				}
			}
		}

		/// <summary>
		/// Without a slot nothing is bought. When the command starts, the new object from the
		/// request becomes the upgrade target and the event fires; on success the slot is cleared,
		/// since SetSceneObjectForUpgrade leaves it.
		/// </summary>
		private void CallBuyCmd(bool instant = false)
		{
			if (_slotId == null)
				return;
			var cmd = new BuyBuildingCmd(_typeToBuild, _slotId.Value, instant);
			cmd.IfStarting(c =>
			{
				var bcmd = (BuyBuildingCmd) c;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					SceneObject newSo = bcmd.Request.Value.SceneObject;
					SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, newSo));
					if (OnSceneObjectConstructionStarted != null)
						OnSceneObjectConstructionStarted(user, newSo);
				}
			}).IfOk(c => _slotId = null);
			cmd.Execute();
		}

		/// <summary>
		/// Ignored in construct mode, for non-building types and during a free boost. On success,
		/// an object whose construction level is back to 0 returns to construct mode for its type
		/// and slot, keeping the robot reference; the form is then closed.
		/// </summary>
		public void OnCancelClick()
		{
			if (_isConstructGoing || !_isBuilding || _isBoostProcessInProgress)
				return;
			var cmd = new CancelBuyCmd(_sceneObjectRef);

			cmd.IfOk(c =>
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var so = _sceneObjectRef.Get(user);
					if (so.ConstructionInfo.Level == 0)
					{
						SetSceneObjectForContruct(so.Type, so.GraphicsInfo.SlotId, _currentRobotRef);
					}
				}
				AppViewModel.Forms.Close();
			});
			cmd.Execute();
		}

		public void OnBoostClick()
		{
			if (!_isBuilding || _isBoostProcessInProgress)
				return;
			// A free boost runs at once and marks the context dirty if it is cancelled or fails; a
			// paid, non-forced boost opens the boost form; a forced one goes through price
			// confirmation with the last computed boost cost.
			if (FreeBoost)
			{
				var cmd = new BuyBuildingBoostCmd(_sceneObjectRef);
				cmd.IfCancelledOrError(cmd1 =>
				{
					MarkAsDirty();
				}).IfStarting(cmd1 => _isBoostProcessInProgress = true)
					.IfFinished(cmd1 => _isBoostProcessInProgress = false);
				cmd.Execute();
			}
			else
			{
				if (!ForceBoost)
				{
					AppViewModel.Forms.Open(FormType.BoostForm,
						new Assets.ViewModel.Base.Forms.Boost.BoostContext.State(_sceneObjectRef));
				}
				else
				{
					MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
					{
						Price = _boostCost,
						OnOkCallback = new BuyBuildingBoostCmd(_sceneObjectRef).Execute
					});
				}
			}
		}

		/// <summary>
		/// True only when the relevant status is CanBeBought; instant purchases use
		/// StatusForInstantBuying, and a missing object gives false.
		/// </summary>
		private static bool CanUpgradeBuilding(UserRef<SceneObject> sceneObjectRef, bool instant = false)
		{
			using (var user = AppModel.ReadUser())
			{
				SceneObject so = sceneObjectRef.Get(user);
				if (so == null)
					return false;
				return (!instant ? so.Buyable.Status : so.Buyable.StatusForInstantBuying) == BuyableStatus.CanBeBought;
			}
		}

		/// <summary>
		/// A negative next level, or a missing level info, counts as not instant; unlike Refresh, a
		/// next level of 0 is still looked up.
		/// </summary>
		private static bool IsObjectConstructionInstant(SceneObject so)
		{
			if (so.NextLevel < 0)
				return false;
			SaleableLevelInfo info = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);
			return info != null && info.ConstructionSeconds == 0;
		}

		private void RefreshAnimation(SceneObject sceneObject)
		{
			// Progress shows only while in progress, not Idle, and either construction is not
			// instant or the object is broken.
			ProgressVisibility.Set(sceneObject.InProgress
				&& (_notImmidiateConstruction || _isBroken)
				&& _state != State.Idle);
			if (_wereInProgress == sceneObject.InProgress)
				return;
			// Progress arrives as a percentage: 45 becomes 0.45.
			if (sceneObject.ConstructionInfo.Progress != null)
				WorkProgress.Set(sceneObject.ConstructionInfo.Progress.Value / 100.0f);
			if (sceneObject.ConstructionInfo.LeftTime != null)
				ConstructionLeftSeconds.Set((float) sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds);
			_wereInProgress = sceneObject.InProgress;
		}

		/// <summary>
		/// Returns true only when the action may proceed. All data is gathered in one read scope,
		/// and dialogs open after it closes; onOkCallback is handed to the missing-resources popups
		/// so the action can resume from them.
		/// </summary>
		private static bool CheckConstructionAvailability(UserRef<SceneObject> soRef, int? slotId,
			UserRef<SceneObject> upgradingRobot,
			bool isInstant = false, Action onOkCallback = null)
		{
			bool isTech;
			bool slotIsBusy;
			int missingBlockCount;
			int missingPackItemsCount = 0;
			BuyableStatus status;
			Resources ggz = null;
			bool isInProgress;
			int level;
			Resources price;

			BlackMarketPackType? defaultPack = null;

			using (var user = AppModel.ReadUser())
			{
				SceneObject sceneObject = soRef.Get(user);

				slotIsBusy = slotId != null && user.Sector.GetBuildingOnSlot(slotId.Value) != null;
				// Replacing a robot on an occupied slot: ggz is the new type's level-1 price,
				// Substract-ed by the old robot's price and then by the user's raw resources.
				if (upgradingRobot.IsNull == false
					&& slotIsBusy)
				{
					SceneObject robot = upgradingRobot.Get(user);
					var robotPrice = user.Shop.GetPrice(sceneObject.Type, 1, true);
					var robotRes = user.Shop.GetPrice(robot.Type, 1, true);
					ggz = Resources.Substract(Resources.Substract(robotPrice, robotRes), user.Resources.Raw);
				}

				// Price shown in the missing-resources popups, instant or regular to match the
				// request.
				price = user.Buying.GetSoPrice(sceneObject, isInstant);

				missingBlockCount = sceneObject.Buyable.MissingConstructionBlocks;
				status = !isInstant ? sceneObject.Buyable.Status : sceneObject.Buyable.StatusForInstantBuying;
				isTech = sceneObject.IsTechnology;
				level = sceneObject.Level;
				// Get black market pack
				if (sceneObject.Buyable.MissingObjects != null)
				{
					// Only the first pack-item requirement counts. Example: 3 required and 1 owned
					// gives 2 missing.
					RequiredObject requiredObject = sceneObject.Buyable.MissingObjects
						.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
					if (requiredObject != null)
					{
						missingPackItemsCount = requiredObject.Count
							- user.BlackMarket.GetPackItemsCount((BlackMarketPackType) requiredObject.TypeId);
						defaultPack = (BlackMarketPackType) requiredObject.TypeId;
					}
				}

				// A recorded construction start time marks the object as already in progress.
				isInProgress = false;
				if (sceneObject.ConstructionInfo != null)
					isInProgress = sceneObject.ConstructionInfo.ConstructionStartTime != null;
			}
			// With a robot replacement, a positive gold amount opens the offers popup; otherwise
			// the check passes at once, skipping the status checks.
			if (ggz != null)
			{
				if (ggz.GoldMoney > 0)
				{
					Action okCallback = onOkCallback;
					MiniBankHelper.OpenMissingResourcesPopup(price,
						mode: MissingResourcesMode.ResourcesPacksOffers, okCallback: okCallback);
					return false;
				}
				return true;
			}
			// Each listed status ends with a message or popup and false; any other status falls
			// through to the slot checks.
			switch (status)
			{
				case BuyableStatus.RequiredObjectsMissing:
					if (defaultPack == null)
					{
						AppViewModel.Dialogs.OpenMessageBox(
							Localizer.Instance.Localize("controls-upgradeObjectControll-warning-MissingRequiredObject")
							);
					}
					else
					{
						string description = Localizer.Instance.Localize("forms-formRequirement_buildingUpgrade_description");

						// Force field packs keep the building description; other packs use the
						// technology text, with a higher-level header for UpgradeTechnology2.
						if (defaultPack != BlackMarketPackType.DefenseForceField)
						{
							string techType = "forms-blackMarketItems_technologyUpgradeHeader";
							if (defaultPack == BlackMarketPackType.UpgradeTechnology2)
								techType = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
							description = Localizer.Instance.Localize("forms-formRequirement_technologyUpgrade_description",
								Localizer.Instance.Localize(techType));
						}
						var addRes = AdditionalResources.GetAdditionalResources(defaultPack.Value, missingPackItemsCount);
						MiniBankHelper.OpenMissingResourcesPopup(null, addRes,
							mode: MissingResourcesMode.VariaResourcesInfo, customDescription: description,
							okCallback: onOkCallback);
					}
					return false;
				case BuyableStatus.ObjectsOfSameGroupInProgress:
					// No popup if construction has already started.
					if (isInProgress)
						return false;
					AppViewModel.Popups.Open(PopupType.ConstructionAvailability,
						new ConstructionAvailabilityContext.State {CurrentSceneObjectRef = soRef});
					return false;
				case BuyableStatus.LowUserLevel:
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"));
					return false;
				case BuyableStatus.ObjectsLimitReached:
					AppViewModel.Dialogs.OpenMessageBox(!isTech
						? Localizer.Instance.Localize(
							"controls-upgradeObjectControll-warning-ObjectsLimitReached")
						: Localizer.Instance.Localize(
							"controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched"));
					return false;
				case BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel:
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize(
							"controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"));
					return false;
				case BuyableStatus.NotEnoughResources:
					{
						// The missing construction blocks are passed as the first amount of
						// AdditionalResources.
						var missingRes = new AdditionalResources(missingBlockCount, 0, 0, 0);
						Action okCallback = onOkCallback;
						MiniBankHelper.OpenMissingResourcesPopup(price, missingRes,
							mode: MissingResourcesMode.ResourcesPacksOffers, okCallback: okCallback);
						return false;
					}
			}
			// Existing objects pass here; a new object needs a chosen slot, which must be free
			// unless a robot is being replaced.
			if (level != 0)
				return true;
			if (slotId == null)
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotWasnNotChosen"));
			else if ((slotIsBusy) && upgradingRobot.IsNull)
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotIsNotFree"));
			else
				return true;
			return false;
		}

		/// <summary>
		/// Idle hides progress; the three in-progress values allow cancel and boost, boost only, or
		/// neither.
		/// </summary>
		private enum State
		{
			Idle,
			InProgressCancelable,
			InProgressNonCancelable,
			InProgressNonCancelableNonBoostable
		}
	}
}
