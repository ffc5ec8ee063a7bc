/*
 * A form view model for picking troops and sending them as a unit to a target. Refresh builds
 * troop counts from the sector and, when shown, the bunker, fills TroopsList, restores the saved
 * selection or applies a default one, and then runs RefreshParameters. RefreshParameters
 * recomputes the selected payloads and their consumption, then re-derives the per-kind checkbox
 * flags. The kind handlers clear a kind, check the consumption limit and select what fits in the
 * remaining room. OnClickSendTroops validates the selection and issues UnitSendCmd. After a
 * successful send, Refresh and the public handlers do nothing until OnEnabled clears the sent
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.TroopsSending
{
	public class TroopsSendingContext : Common.Contextes.FormContext<TroopsSendingContext.State>
	{
		/// <summary>
		/// Input for the form. SelectedSectorTroops and SelectedBunkerTroops carry the selection
		/// across refreshes: GetSelectedTroops writes them and a successful send clears them.
		/// </summary>
		public class State
		{
			/// <summary>
			/// Defaults to the current user. Any other owner makes the troops foreign and turns
			/// bunker consideration off in Refresh.
			/// </summary>
			public long OwnerId = AppModel.UserId;
			public long? UnitId;
			public long TargetId;
			public TroopsFilterCategories FilterCategory = TroopsFilterCategories.ThisUserAll;
			public TroopsOrderId OrderId;
			public MapObjectTypeId MapObjectType;
			/// <summary>
			/// When this and SelectedBunkerTroops are both null, RefreshTroopsSelection treats the
			/// form as freshly opened and applies the default selection.
			/// </summary>
			public TroopsPayload SelectedSectorTroops;
			public TroopsPayload SelectedBunkerTroops;
			public bool IsEmitter;
			public bool FromGlobalMap;
		}

		public readonly Common.Contextes.Core.Collection<TroopItemContext> TroopsList =
			new Common.Contextes.Core.Collection<TroopItemContext>();

		public readonly Forms.TroopsInfo.TroopsClassification.TroopsInfoHeaderContext Header = new Forms.TroopsInfo.TroopsClassification.TroopsInfoHeaderContext();
		public readonly TroopsContext TroopsInfo = new TroopsContext();
		public readonly TroopsBattlePrametersContext BattlesParameters = new TroopsBattlePrametersContext();
		public readonly StringProperty ButtonText = new StringProperty();

		public readonly BoolProperty BunkerTroopsVisibility = new BoolProperty();
		
		public readonly BoolProperty SectorTroopsHeaderVisibility = new BoolProperty();

		public readonly BoolProperty DefenseTroopsExistance = new BoolProperty();
		public readonly BoolProperty AttackTroopsExistance = new BoolProperty();
		public readonly BoolProperty ReconTroopsExistance = new BoolProperty();
		public readonly BoolProperty TroopsExistance = new BoolProperty();

		public readonly BoolProperty ConsiderBunkerTroopsOn = new BoolProperty();
		public readonly BoolProperty LockSendButton = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();

		/// <summary>
		/// Checkbox states are stored as ints through Convert.ToInt32, so 1 means checked and 0
		/// means unchecked.
		/// </summary>
		public readonly IntProperty IsDefensiveSelected = new IntProperty();
		public readonly IntProperty IsAttackSelected = new IntProperty();
		public readonly IntProperty IsReconSelected = new IntProperty();
		public readonly IntProperty IsAllTypesSelected = new IntProperty();

		public readonly IntProperty TroopsOrderIdIndex = new IntProperty();

		/// <summary>
		/// Troop counts keyed by troop type id. _allTroops is either the combined sector and bunker
		/// counts or the very same instance as _sectorTroops when bunker troops are hidden;
		/// _bunkerTroops is null in that case.
		/// </summary>
		private Dictionary<int, long> _allTroops = new Dictionary<int, long>();
		private Dictionary<int, long> _sectorTroops = new Dictionary<int, long>();
		private Dictionary<int, long> _bunkerTroops = new Dictionary<int, long>();

		private TroopsPayload _selectedSectorTroopsPayload;
		private TroopsPayload _selectedBunkerTroopsPayload;

		/// <summary>
		/// Set just before UnitSendCmd runs and cleared in its IfFinished callback. While it is
		/// true, Refresh and OnClickSendTroops return early.
		/// </summary>
		private bool _isSendingInProgress;
		private bool _unitSuccessfullySent;
		/// <summary>
		/// Whether bunker troops take part in the consumption-based selection. Refresh recomputes
		/// it and OnCheckBoxClick toggles it.
		/// </summary>
		private bool _considerBunkerOn;
		/// <summary>
		/// These four flags mirror the checkboxes. CheckKindIdTroopsSelection recomputes them after
		/// every parameter refresh.
		/// </summary>
		private bool _isDefensiveSelected;
		private bool _isAttackSelected;
		private bool _isReconSelected;
		private bool _isAllTypesSelected;
		private TroopsSendingHelper.TroopsDirectionType _directionType;

		/// <summary>
		/// Sum for the current sector and bunker selection, compared against _consumptionLimit
		/// unless _ignoreConsumptionLimit is set.
		/// </summary>
		private double _selectedTroopsConsumption;
		private int _consumptionLimit;
		private bool _ignoreConsumptionLimit;
		private bool _bunkerTroopsVisiblity;

		/// <summary>
		/// FirstOrDefault gives null when the sector has no building of type 110, and that null is
		/// wrapped as is.
		/// </summary>
		private UserRef<SceneObject> _commandCenterRef;

		protected override void Initialize(UserReadContext user)
		{
			base.Initialize(user);

			// A form opened without a State cannot work, because every method reads CurrentState.
			if (CurrentState == null)
			{
				throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
			}

			SetCommandCenterRef(user);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
			Subscriber.Enable(user.Troops.OnTroopsChanged);
		}

		/// <summary>
		/// Clearing TroopsList forces SetTroopsInfo to build a fresh list instead of updating items
		/// in place. Clearing the sent flag and unlocking the button let the reopened form send
		/// again.
		/// </summary>
		protected override void OnEnabled()
		{
			TroopsList.Set(null);
			_unitSuccessfullySent = false;
			LockSendButton.Set(false);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (CurrentState == null)
			{
				throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
			}

			// After a send, or while one is in flight, the rebuild is skipped so the cleared
			// selection and the locked button stay as they are.
			if (_unitSuccessfullySent || _isSendingInProgress)
			{
				return;
			}
			_directionType = TroopsSendingHelper.GetDirectionType(CurrentState.FilterCategory);
			// Bunker functionality means the limit is ignored. Bunker troops are considered only
			// when the limit applies and the troops belong to the current user.
			_ignoreConsumptionLimit = TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, CurrentState.FilterCategory);
			_considerBunkerOn = !_ignoreConsumptionLimit && CurrentState.OwnerId == AppModel.UserId;
			_bunkerTroopsVisiblity = TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(CurrentState.FilterCategory, CurrentState.TargetId);

			// Reset before rebuilding, so stale payloads from the last refresh do not leak in.
			// RefreshTroopsSelection may put them back from CurrentState.
			_selectedSectorTroopsPayload = null;
			_selectedBunkerTroopsPayload = null;
			_selectedTroopsConsumption = 0;

			BattlesParameters.Set(CurrentState.OrderId, CurrentState.MapObjectType, CurrentState.TargetId, _ignoreConsumptionLimit);
			ConsiderBunkerTroopsOn.Set(_considerBunkerOn);
			BunkerTroopsVisibility.Set(_bunkerTroopsVisiblity);
			TroopsOrderIdIndex.Set((int)CurrentState.OrderId);
			TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetOrderIdTitle(CurrentState.OrderId));
			ButtonText.SetLocalizedValue(TroopsSendingHelper.GetSendButtonText(_directionType));
			SectorTroopsHeaderVisibility.Set(_bunkerTroopsVisiblity);
			Header.Set(user, new Forms.TroopsInfo.TroopsClassification.TroopsInfoHeaderContext.Params()
			{
				TargetId = CurrentState.TargetId,
				MapObjype = CurrentState.MapObjectType,
				OrderId = CurrentState.OrderId,
				UnitId = CurrentState.UnitId,
				LoadLocations = LoadLocations
			});

			// Order matters. SetTroopsInfo fills the dictionaries and TroopsList that
			// RefreshTroopsSelection reads. RefreshParameters then derives payloads and checkbox
			// states from that selection.
			SetTroopsInfo(user);
			RefreshTroopsSelection(user, user.Experience.Level);
			RefreshParameters(user, 0);
		}

		private void SetTroopsInfo(UserReadContext user)
		{
			// Intelligence orders restrict both the filter and the item list to recon troops.
			// Every other order leaves the kind unrestricted.
			TroopsOwnerType troopsOwnerType = CurrentState.OwnerId == AppModel.UserId ? TroopsOwnerType.Own : TroopsOwnerType.Foreigh;
			bool isIntelligence = CurrentState.OrderId == TroopsOrderId.Intelligence;
			TroopsKindId? troopsKindId = null;
			if (isIntelligence)
			{
				troopsKindId = TroopsKindId.Recon;
			}
			List<TroopItemContext> troopsList = new List<TroopItemContext>();
			_sectorTroops = GetFilteredTroops(user);
			// Bunker counts are loaded only when bunker troops are shown, so _bunkerTroops stays
			// null otherwise.
			_bunkerTroops = _bunkerTroopsVisiblity ? TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker) : null;
			_allTroops = _bunkerTroops != null ? TroopsSendingHelper.AddTwoDictionaries(_sectorTroops, _bunkerTroops) : _sectorTroops;
			// The limit is looked up by the target id cast to int.
			_consumptionLimit = user.Units.GetTroopsLimitConsumption((int)CurrentState.TargetId);
			TroopsInfo.SetFilter(troopsKindId, TroopsUsageType.Selectable);
			TroopsInfo.Set(user, _allTroops, CurrentState.FilterCategory, troopsOwnerType, isIntelligence, _bunkerTroops);
			// RefreshParameters is handed to the items as their callback.
			List<TroopItemContext> _troopsList = TroopsInfo.GetTroopsList(user, troopsKindId, RefreshParameters, _bunkerTroopsVisiblity, false, _bunkerTroopsVisiblity);

			troopsList.AddRange(_troopsList);

			// Existing items are updated in place so their selection survives a refresh. If the
			// counts differ or an incoming item has no matching id and bunker flag, the whole list
			// is replaced and the remaining items are not updated.
			if (TroopsList.AotAny() && TroopsList.Count() == troopsList.Count)
			{
				foreach (TroopItemContext troop in troopsList)
				{
					TroopItemContext alreadyLoadedTroop = TroopsList.FirstOrDefault(t => t.Id == troop.Id && t.MarkedAsBunker == troop.MarkedAsBunker);

					if (alreadyLoadedTroop == null)
					{
						TroopsList.Set(troopsList);
						return;
					}
					troop.TroopParams.IsRefresh = true;
					alreadyLoadedTroop.Set(user, troop.TroopParams);
				}
			}
			else
			{
				TroopsList.Set(troopsList);
			}
		}

		/// <summary>
		/// Returns false when nothing is selected in the sector. Otherwise it returns true when
		/// TroopsLimitIsReached reports false for the target. With considerEquality it also returns
		/// true when the selected consumption is nonzero and equals the limit; for example, limit
		/// 50 with 50 selected gives true, while 0 selected does not.
		/// </summary>
		private bool CkeckIfConsumptionLimitWasReached(UserReadContext user, bool considerEquality)
		{
			if (_selectedSectorTroopsPayload == null)
			{
				return false;
			}

			Troops bunkerTroops = _selectedBunkerTroopsPayload != null ? _selectedBunkerTroopsPayload.Troops : null;
			bool isLimitWasReached = !user.Units.TroopsLimitIsReached((int)CurrentState.TargetId, _selectedSectorTroopsPayload, bunkerTroops)
				|| considerEquality && Math.Abs(_selectedTroopsConsumption) > Double.Epsilon & Math.Abs(_selectedTroopsConsumption - _consumptionLimit) < Double.Epsilon;

			return isLimitWasReached;
		}

		/// <summary>
		/// The room is measured as if this kind's current selection were removed. For example,
		/// limit 100, 70 selected and 30 of it this kind gives 60. The kind counts as done when its
		/// nonzero selection is at least what a fresh suitable pick for that room would consume.
		/// </summary>
		private bool CheckKindIdConsunmtion(UserReadContext user, TroopsKindId kindId, double selectedConsumption, double consumptionLimit, TroopsOrderId orderId)
		{
			double kindIdTroopsConsumption = TroopsSendingHelper.GetSelectedKindIdConsumption(kindId,
				_selectedSectorTroopsPayload, _selectedBunkerTroopsPayload, _considerBunkerOn, consumptionLimit);
			double availableConsumption = consumptionLimit - selectedConsumption + kindIdTroopsConsumption;
			double suitableConsumption = GetSuitableTroopsConsumption(user, kindId, availableConsumption, orderId, false);
			return Math.Abs(kindIdTroopsConsumption) > double.Epsilon && kindIdTroopsConsumption >= suitableConsumption;
		}

		private bool CheckConsumption(UserReadContext user)
		{
			// Passes when the limit is ignored or not reached. Otherwise the user is notified and
			// the send is blocked.
			if (_ignoreConsumptionLimit || !CkeckIfConsumptionLimitWasReached(user, false))
			{
				return true;
			}

			TroopsSendingHelper.OnConsumptionLimitWasReached(user);
			return false;
		}

		/// <summary>
		/// With baseOnCurrSelection, only troops still unselected in TroopsList are counted;
		/// otherwise the full stocks are used. Bunker troops join only when they are both
		/// considered and shown. Returns 0 when no suitable troops are found.
		/// </summary>
		private double GetSuitableTroopsConsumption(UserReadContext user, TroopsKindId? kindId, double consumptionLimit, TroopsOrderId orderId, bool baseOnCurrSelection)
		{
			Dictionary<int, long> bunkerTroops = baseOnCurrSelection
				? TroopsSendingHelper.GetUnselectedTroops(TroopsList, true)
				: _bunkerTroops;
			Dictionary<int, long> sectorTroops = baseOnCurrSelection
				? TroopsSendingHelper.GetUnselectedTroops(TroopsList, false)
				: _sectorTroops;
			Dictionary<int, long> troopsForCalc = _considerBunkerOn && _bunkerTroopsVisiblity
				? TroopsSendingHelper.AddTwoDictionaries(sectorTroops, bunkerTroops)
				: sectorTroops;
			Troops suitableTroops = TroopsSendingHelper.GetComsumptionSuitableTroops(user, kindId, troopsForCalc, consumptionLimit, orderId);

			return suitableTroops == null ? 0 : TroopsSendingHelper.GetTroopsConsumption(suitableTroops);
		}

		private void RefreshParameters(UserReadContext user, int troopId)
		{
			// Item callbacks can arrive when no state is set; in that case nothing is recomputed.
			if (CurrentState == null)
			{
				return;
			}
			// Payloads must be current before the consumption total, the battle parameters and the
			// checkbox checks read them.
			GetSelectedTroops();

			_selectedTroopsConsumption = TroopsSendingHelper.GetTotalConsumption(_selectedSectorTroopsPayload, _selectedBunkerTroopsPayload);

			TroopsBattlePrametersContext.Params battleParams = new TroopsBattlePrametersContext.Params();
			battleParams.Troops = TroopsList;
			battleParams.SelectedSectorTroopsPayload = _selectedSectorTroopsPayload;
			battleParams.SelectedBunkerTroopsPayload = _selectedBunkerTroopsPayload;
			battleParams.LoadLocations = LoadLocations;
			battleParams.SelectedTroopsConsumption = _selectedTroopsConsumption;
			battleParams.ConsumptionLimit = _consumptionLimit;

			BattlesParameters.RefreshParameters(user, battleParams);
			CheckKindIdTroopsSelection(user, _selectedTroopsConsumption, CurrentState.OrderId);
		}

		private Dictionary<int, long> GetFilteredTroops(UserReadContext user)
		{
			TroopsFilterHelper.FilterSettings settings = new TroopsFilterHelper.FilterSettings()
			{
				OwnerId = CurrentState.OwnerId,
				TargetId = CurrentState.TargetId,
				MapObjTypeId = CurrentState.MapObjectType,
				UnitId = CurrentState.UnitId
			};
			return TroopsFilterHelper.GetFilteredTroops(user, CurrentState.FilterCategory, settings);
		}

		/// <summary>
		/// Default picks: Robbery and Occupation select attacking troops, Reinforcement selects
		/// defensive, Intelligence selects recon, and other orders select nothing. The flag is
		/// cleared first because ChangeTroopsKindAmount returns at once when given a true flag.
		/// </summary>
		private void CustomTroopsSelection(UserReadContext user, TroopsOrderId orderId)
		{
			switch (orderId)
			{
				case TroopsOrderId.Robbery:
				case TroopsOrderId.Occupation:
					_isAttackSelected = false;
					SelectAllAttack(user);
					break;
				case TroopsOrderId.Reinforcement:
					_isDefensiveSelected = false;
					SelectAllDefensive(user);
					break;
				case TroopsOrderId.Intelligence:
					_isReconSelected = false;
					SelectAllRecon(user);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// When the limit applies, only troops that fit the remaining consumption are selected.
		/// Otherwise every troop of the kind is selected. Returns whether anything was selected.
		/// </summary>
		private bool SelectKindIdTroops(UserReadContext user, TroopsKindId? kindId, bool ignoreConsumptionLimit, TroopsOrderId orderId)
		{
			bool areTroopsSelected;
			if (!ignoreConsumptionLimit)
			{
				areTroopsSelected = SelectConsumptionAvailableTroops(user, kindId, orderId);
			}
			else
			{
				areTroopsSelected = TroopsSendingHelper.SelectAllKindIdTroops(TroopsList, kindId);
			}
			return areTroopsSelected;
		}

		private void UnSelectTroops(TroopsKindId? kindId)
		{
			// A null kindId matches every item.
			foreach (TroopItemContext troop in TroopsList.Where(t => !kindId.HasValue || t.KindId.Value == (int)kindId))
			{
				troop.SendTroop.UnselectMaxTroopsAmount();
			}
		}

		/// <summary>
		/// The room is the limit minus the current selection; for example, limit 100 with 40
		/// selected leaves 60. With bunker consideration, the pick is made from _allTroops and
		/// MergeDictionary splits it into a sector part and a bunker part. Without it, only sector
		/// troops are picked. Returns true when either part selected something.
		/// </summary>
		private bool SelectConsumptionAvailableTroops(UserReadContext user, TroopsKindId? kindId, TroopsOrderId orderId)
		{
			double availableConsumption = _consumptionLimit - _selectedTroopsConsumption;
			Dictionary<int, long> bunkerTroopsDifference = new Dictionary<int, long>();
			Dictionary<int, long> sectorTroopsDifference = new Dictionary<int, long>();

			if (_considerBunkerOn)
			{
				Troops selcetedTroops = TroopsSendingHelper.GetComsumptionSuitableTroops(user, kindId, _allTroops, availableConsumption, orderId);

				if (selcetedTroops == null)
				{
					return false;
				}

				sectorTroopsDifference = TroopsSendingHelper.MergeDictionary(selcetedTroops.CountByType, _sectorTroops, out bunkerTroopsDifference);
			}
			else
			{
				Troops sectorSelectedTroops = TroopsSendingHelper.GetComsumptionSuitableTroops(user, kindId, _sectorTroops, availableConsumption, orderId);
				if (sectorSelectedTroops != null)
				{
					sectorTroopsDifference = sectorSelectedTroops.CountByType;
				}
			}
			if (sectorTroopsDifference.AotAny())
			{
				TroopsSendingHelper.SelectCustomTroops(TroopsList, sectorTroopsDifference);
			}
			if ((bunkerTroopsDifference.AotAny()) && _considerBunkerOn)
			{
				TroopsSendingHelper.SelectCustomTroops(TroopsList, bunkerTroopsDifference, isFromBunker:true);
			}

			return sectorTroopsDifference.AotAny() || (bunkerTroopsDifference.AotAny() && _considerBunkerOn);
		}

		private void LoadLocations()
		{
			// IsLoading goes false and the form is marked dirty only in the IfOk callback.
			new GetLocationsCmd()
				.IfStarting(cmd => { IsLoading.Set(true); })
				.IfOk(cmd =>
				{
					IsLoading.Set(false);
					MarkAsDirty();
				})
				.Execute();
		}

		private void GetSelectedTroops()
		{
			// Back-direction sends build payloads with OperationBack in place of the state's
			// order.
			TroopsOrderId orderType = _directionType == TroopsSendingHelper.TroopsDirectionType.Back ? TroopsOrderId.OperationBack : CurrentState.OrderId;
			_selectedSectorTroopsPayload = TroopsSendingHelper.GetSelectedTroopsPayload(TroopsList, true, orderType);
			CurrentState.SelectedSectorTroops = _selectedSectorTroopsPayload;

			// In bunker-functionality mode the bunker payload is not read, so it keeps the value
			// Refresh reset it to.
			if (_ignoreConsumptionLimit)
			{
				return;
			}
			_selectedBunkerTroopsPayload = TroopsSendingHelper.GetSelectedTroopsPayload(TroopsList, false, orderType);
			CurrentState.SelectedBunkerTroops = _selectedBunkerTroopsPayload;
		}

		private void RefreshTroopsSelection(UserReadContext user, int userLevel)
		{
			SetTroopsKindExistance();

			// No saved selection means a first view. Users at level 20 or below sending forward
			// get the default pick for the order; everyone else starts with nothing selected. For
			// example, an Occupation at level 20 preselects attacking troops, while the same order
			// at level 21 selects nothing.
			if (CurrentState.SelectedSectorTroops == null && CurrentState.SelectedBunkerTroops == null)
			{
				_isDefensiveSelected = false;
				_isAttackSelected = false;
				_isReconSelected = false;
				_isAllTypesSelected = false;

				if (userLevel <= 20 && _directionType == TroopsSendingHelper.TroopsDirectionType.Forward)
				{
					CustomTroopsSelection(user, CurrentState.OrderId);
				}
				else
				{
					UnSelectTroops(null);
				}
				return;
			}

			// A saved selection is reapplied to the rebuilt list, bunker payloads marked as from
			// the bunker.
			TroopsPayload sectorTroops = CurrentState.SelectedSectorTroops;
			TroopsPayload bunkerTroops = CurrentState.SelectedBunkerTroops;

			if (sectorTroops != null)
			{
				_selectedSectorTroopsPayload = sectorTroops;
				TroopsSendingHelper.SelectCustomTroops(TroopsList, sectorTroops);
			}
			if (bunkerTroops != null)
			{
				_selectedBunkerTroopsPayload = bunkerTroops;
				TroopsSendingHelper.SelectCustomTroops(TroopsList, bunkerTroops, isFromBunker:true);
			}
		}

		private void SetTroopsKindExistance()
		{
			// GetAllTroopsDictionary is passed _considerBunkerOn, so bunker troops can affect
			// these flags. TroopsExistance is true when any of the three kinds exists.
			Dictionary<int, long> allTroops = TroopsSendingHelper.GetAllTroopsDictionary(_sectorTroops, _bunkerTroops, _considerBunkerOn);
			DefenseTroopsExistance.Set(TroopsSendingHelper.CheckToopsTypeExistance(allTroops, TroopsKindId.Defensive));
			AttackTroopsExistance.Set(TroopsSendingHelper.CheckToopsTypeExistance(allTroops, TroopsKindId.Attacking));
			ReconTroopsExistance.Set(TroopsSendingHelper.CheckToopsTypeExistance(allTroops, TroopsKindId.Recon));
			TroopsExistance.Set(DefenseTroopsExistance.Value || AttackTroopsExistance.Value || ReconTroopsExistance.Value);
		}

		private void SetAttackCheckbox(bool val)
		{
			IsAttackSelected.Set(Convert.ToInt32(val));
		}

		private void SetAllTypesCheckbox(bool val)
		{
			IsAllTypesSelected.Set(Convert.ToInt32(val));
		}

		private void SetDefenseCheckbox(bool val)
		{
			IsDefensiveSelected.Set(Convert.ToInt32(val));
		}

		private void SetReconCheckbox(bool val)
		{
			IsReconSelected.Set(Convert.ToInt32(val));
		}

		private bool CheckIfAllKindIdTroopsSelected(TroopsKindId? troopsKindId, Common.Contextes.Core.Collection<TroopItemContext> troopsList)
		{
			// Returns false when there is no sector payload, when bunker troops are considered but
			// have no payload, or when nothing is selected in the sector and the bunker selection
			// is either not considered or empty.
			if (_selectedSectorTroopsPayload == null ||
			    (_considerBunkerOn && _selectedBunkerTroopsPayload == null) ||
				(_selectedSectorTroopsPayload.Troops.IsEmpty && (!_considerBunkerOn || _selectedBunkerTroopsPayload.Troops.IsEmpty)))
			{
				return false;
			}
			bool areAllSelected = TroopsSendingHelper.CheckIfAllKindIdTroopsSelected(troopsList, _selectedSectorTroopsPayload,
				_selectedBunkerTroopsPayload, troopsKindId);

			return areAllSelected;
		}

		private void CheckKindIdTroopsSelection(UserReadContext user, double selectedConsumption, TroopsOrderId orderId)
		{
			// With no troops at all, the checkbox states are left untouched.
			if (!TroopsExistance.Value)
			{
				return;
			}
			bool isAnyTroopsCountWasEqualToConsumption = CkeckIfConsumptionLimitWasReached(user, true);
			bool isEqualToConsumption = isAnyTroopsCountWasEqualToConsumption;
			double suitableTroopsConsumption = GetSuitableTroopsConsumption(user, null,
				_consumptionLimit - _selectedTroopsConsumption, orderId, true);
			bool isSuitableConsumptionEqualToZero = Math.Abs(suitableTroopsConsumption) < double.Epsilon;

			Dictionary<int, long> allTroops = TroopsSendingHelper.GetAllTroopsDictionary(_sectorTroops, _bunkerTroops, _considerBunkerOn);
			_isAttackSelected = CheckTroopsKindSelectionActivity(user, TroopsKindId.Attacking, selectedConsumption, allTroops, orderId);
			_isDefensiveSelected = CheckTroopsKindSelectionActivity(user, TroopsKindId.Defensive, selectedConsumption, allTroops, orderId);
			_isReconSelected = CheckTroopsKindSelectionActivity(user, TroopsKindId.Recon, selectedConsumption, allTroops, orderId);

			// "All types" is checked when the limit applies and either the limit check above is
			// true or nothing more fits into the remaining room. It is also checked when every
			// troop is selected.
			_isAllTypesSelected = !_ignoreConsumptionLimit && (isEqualToConsumption || isSuitableConsumptionEqualToZero)
				|| CheckIfAllKindIdTroopsSelected(null, TroopsList);
				
			SetAttackCheckbox(_isAttackSelected);
			SetDefenseCheckbox(_isDefensiveSelected);
			SetReconCheckbox(_isReconSelected);
			SetAllTypesCheckbox(_isAllTypesSelected);
		}

		public bool CheckTroopsKindSelectionActivity(UserReadContext user, TroopsKindId kindId, double selectedConsumption, Dictionary<int, long> allTroops, TroopsOrderId orderId)
		{
			// A kind is checked when its selection already fills what the limit allows for it, or
			// when every troop of that kind is selected.
			return (!_ignoreConsumptionLimit && CheckKindIdConsunmtion(user, kindId, selectedConsumption, _consumptionLimit, orderId))
				 || CheckIfAllKindIdTroopsSelected(kindId, TroopsList);
		}

		private void ChangeTroopsKindAmount(UserReadContext user, TroopsKindId? kindId, bool isSelected, bool considerBunkerCheckboxClicked, TroopsOrderId orderId)
		{
			// An already checked kind is not selected again here; the caller unselects it first.
			if (isSelected)
			{
				return;
			}
			// This is true when nothing could be selected. That case shows the bunker-only
			// message, but only while bunker troops are not considered and the call did not come
			// from the bunker checkbox.
			bool areTroopsSelected = !SelectKindIdTroops(user, kindId, _ignoreConsumptionLimit, orderId);
			if (areTroopsSelected && !_considerBunkerOn && !considerBunkerCheckboxClicked)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-onlyBunkerContainsThisTroopsType"), DialogResult.Ok);
			}
		}

		private void SelectAllDefensive(UserReadContext user)
		{
			// The checkbox takes the flag as it stands; CheckKindIdTroopsSelection recomputes the
			// flag inside RefreshParameters.
			ChangeTroopsKindAmount(user, TroopsKindId.Defensive, _isDefensiveSelected, false, CurrentState.OrderId);
			SetDefenseCheckbox(_isDefensiveSelected);
		}

		private void SelectAllAttack(UserReadContext user)
		{
			ChangeTroopsKindAmount(user, TroopsKindId.Attacking, _isAttackSelected, false, CurrentState.OrderId);
			SetAttackCheckbox(_isAttackSelected);
		}

		private void SelectAllRecon(UserReadContext user)
		{
			ChangeTroopsKindAmount(user, TroopsKindId.Recon, _isReconSelected, false, CurrentState.OrderId);
			SetReconCheckbox(_isReconSelected);
		}

		/// <summary>
		/// Returns true at once when needSelection is set. Otherwise it returns true when the limit
		/// is ignored, or when the limit check is false and some troops of the kind still fit the
		/// remaining room. If neither holds, the user is notified and the method returns false.
		/// </summary>
		private bool CheckConsumptionOnTypeSelection(bool needSelection, TroopsKindId? kindId, TroopsOrderId orderId)
		{
			if (needSelection)
			{
				return true;
			}
			using (UserReadContext user = AppModel.ReadUser())
			{
				bool isSuitableConsumptionEqualToZero =
					GetSuitableTroopsConsumption(user, kindId, _consumptionLimit - _selectedTroopsConsumption, orderId, true) > 0;
				if (_ignoreConsumptionLimit || (!CkeckIfConsumptionLimitWasReached(user, true) && isSuitableConsumptionEqualToZero))
				{
					return true;
				}
				TroopsSendingHelper.OnConsumptionLimitWasReached(user);
				return false;
			}
		}

		private void SetCommandCenterRef(UserReadContext user)
		{
			// The building type is looked up by its number as is.
			SceneObject commandCenter = user.Sector.GetBuildingsByType(110).FirstOrDefault();
			_commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
		}

		private void SendTroops(TroopsPayload troopsPayload, Troops bunkerTroops)
		{
			// Blocks a second send, including one started through the defence-check callback in
			// OnClickSendTroops.
			if (_unitSuccessfullySent)
			{
				return;
			}

			_isSendingInProgress = true;
			new UnitSendCmd(CurrentState.OwnerId, CurrentState.TargetId, null, troopsPayload, CurrentState.MapObjectType, bunkerTroops)
				.IfFinished(cmd => { _isSendingInProgress = false; })
				.IfOk(cmd =>
				{
					// On success the button locks and both payloads are cleared, in the fields and
					// in the state. The next opening, after OnEnabled, therefore starts from the
					// default selection.
					_unitSuccessfullySent = true;
					LockSendButton.Set(true);
					_selectedSectorTroopsPayload = null;
					_selectedBunkerTroopsPayload = null;
					CurrentState.SelectedBunkerTroops = null;
					CurrentState.SelectedSectorTroops = null;
					bool isFromCurrentUser = CurrentState.OwnerId == AppModel.UserId;
					TroopsSendingHelper.OnUnitSuccesfullySend(troopsPayload, _ignoreConsumptionLimit, isFromCurrentUser, _commandCenterRef, CurrentState.FromGlobalMap);
				})
				.Execute();
		}

		public void OnSelectAllDefensive()
		{
			if (_unitSuccessfullySent)
			{
				return;
			}

			// The flag is captured before unselecting. A checked kind is cleared and left off; an
			// unchecked one is cleared, checked against the limit, and then selected up to what
			// fits.
			bool checkBoxValue = _isDefensiveSelected;
			UnSelectTroops(TroopsKindId.Defensive);
			if (checkBoxValue || !CheckConsumptionOnTypeSelection(_isDefensiveSelected, TroopsKindId.Defensive, CurrentState.OrderId))
			{
				return;
			}
			using (UserReadContext user = AppModel.ReadUser())
			{
				SelectAllDefensive(user);
			}
		}

		public void OnSelectAllAttack()
		{
			if (_unitSuccessfullySent)
			{
				return;
			}
			bool checkBoxValue = _isAttackSelected;
			UnSelectTroops(TroopsKindId.Attacking);
			if (checkBoxValue || !CheckConsumptionOnTypeSelection(_isAttackSelected, TroopsKindId.Attacking, CurrentState.OrderId))
			{
				return;
			}
			using (UserReadContext user = AppModel.ReadUser())
			{
				SelectAllAttack(user);
			}
		}

		public void OnSelectAllRecon()
		{
			if (_unitSuccessfullySent)
			{
				return;
			}
			bool checkBoxValue = _isReconSelected;
			UnSelectTroops(TroopsKindId.Recon);
			if (checkBoxValue || !CheckConsumptionOnTypeSelection(_isReconSelected, TroopsKindId.Recon, CurrentState.OrderId))
			{
				return;
			}
			using (UserReadContext user = AppModel.ReadUser())
			{
				SelectAllRecon(user);
			}
		}

		public void OnSelectAll()
		{
			// Does nothing when there are no troops. A checked "all" just clears everything; an
			// unchecked one selects troops of any kind within the limit.
			if (_unitSuccessfullySent || !TroopsExistance.Value)
			{
				return;
			}
			bool checkBoxValue = _isAllTypesSelected;
			UnSelectTroops(null);
			if (checkBoxValue)
			{
				return;
			}
			using (UserReadContext user = AppModel.ReadUser())
			{
				ChangeTroopsKindAmount(user, null, _isAllTypesSelected, false, CurrentState.OrderId);
			}
		}

		public void OnClickSendTroops()
		{
			if (_unitSuccessfullySent || _isSendingInProgress || !AppModel.IsActive || CurrentState == null)
			{
				return;
			}
			// Bunker troops go to the command only when their payload is non-empty; otherwise null
			// is passed.
			Troops allSelectedTroops = TroopsSendingHelper.GetAllSelectedTroops(_selectedSectorTroopsPayload, _selectedBunkerTroopsPayload);
			if (!TroopsSendingHelper.CheckTroopsSelection(_selectedSectorTroopsPayload, _selectedBunkerTroopsPayload))
			{
				return;
			}
			Troops bunkerTroops = _selectedBunkerTroopsPayload != null && !_selectedBunkerTroopsPayload.Troops.IsEmpty ? _selectedBunkerTroopsPayload.Troops : null;
			using (UserReadContext user = AppModel.ReadUser())
			{
				if (!CheckConsumption(user))
				{
					return;
				}
				// Robbery and Occupation need extra recon and defence checks.
				// CheckDefenceSelectionForAttack receives SendTroops as a callback, and this
				// method sends only when that check returns true.
				if (CurrentState.OrderId == TroopsOrderId.Robbery || CurrentState.OrderId == TroopsOrderId.Occupation)
				{
					if(!TroopsSendingHelper.CheckReconSelectionForAttack(allSelectedTroops))
					{
						return;
					}
					if (!TroopsSendingHelper.CheckDefenceSelectionForAttack(user, allSelectedTroops, bunkerTroops, _selectedSectorTroopsPayload, SendTroops))
					{
						return;
					}
				}
			}
			SendTroops(_selectedSectorTroopsPayload, bunkerTroops);
		}

		public void OnCheckBoxClick()
		{
			if (_unitSuccessfullySent)
			{
				return;
			}
			// The kind flags are read before the toggle. Each kind that was checked is then
			// cleared and reselected under the new bunker setting. Passing true for the checkbox
			// click suppresses the bunker-only message.
			bool isAttackSelected = _isAttackSelected;
			bool isDefencSelected = _isDefensiveSelected;
			bool isReconSelected = _isReconSelected;
			_considerBunkerOn = !_considerBunkerOn;
			ConsiderBunkerTroopsOn.Set(_considerBunkerOn);
			using (UserReadContext user = AppModel.ReadUser())
			{
				if (isAttackSelected)
				{
					UnSelectTroops(TroopsKindId.Attacking);
					ChangeTroopsKindAmount(user, TroopsKindId.Attacking, false, true, CurrentState.OrderId);
				}
				if (isDefencSelected)
				{
					UnSelectTroops(TroopsKindId.Defensive);
					ChangeTroopsKindAmount(user, TroopsKindId.Defensive, false, true, CurrentState.OrderId);
				}
				if (isReconSelected)
				{
					UnSelectTroops(TroopsKindId.Recon);
					ChangeTroopsKindAmount(user, TroopsKindId.Recon, false, true, CurrentState.OrderId);
				}
			}
		}
	}
}
