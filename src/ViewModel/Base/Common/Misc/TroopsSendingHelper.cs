/*
 * Gates the opening of the troops-sending form and builds the data it sends. Robbery is opened
 * only after the robbery-counter and resource-limit checks, and every opening goes through the
 * novice-protection check, which may show a Yes/No prompt or an error instead. Other helpers pick
 * the localization keys for buttons and labels. They turn troop item contexts into per-type count
 * dictionaries keyed by item Id, and those dictionaries are wrapped into Troops and TroopsPayload
 * objects. OnUnitSuccesfullySend then decides which form or map view follows a send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Common.Misc
{
	/// <summary>
	/// Хелпер для работы с отправкой войск
	/// </summary>
	public static class TroopsSendingHelper
	{
		#region static data

		/// <summary>
		/// Типы заказов атаки
		/// </summary>
		public static readonly TroopsOrderId[] AttackOrderType =
		{
			TroopsOrderId.Robbery, 
			TroopsOrderId.Occupation, 
			TroopsOrderId.Attack 
		};

		#endregion

		#region api

		/// <summary>
		/// Each check reads the user in its own using block and releases it before any dialog
		/// opens. When the robbery counter is at zero or the resource limit is reached, the message
		/// box is only a warning: pressing Ok still reaches OpenTroopsSending.
		/// </summary>
		public static void CheckAndOpenRobbery(UserNote userNote, TroopsSendingContext.State state)
		{
			bool robberyCountZero;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				robberyCountZero = user.Units.RobberyCounter <= 0;
			}

			if (robberyCountZero)
			{
				OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-robberiesCountZero"), userNote, state);
				return;
			}

			bool canRobResource;
			using (var user = AppModel.EditUser())
			{
				canRobResource = user.Units.CanRobResources(userNote.Id);
			}

			if(!canRobResource)
			{
				OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-resourceLimitReached"), userNote, state);
				return;
			}

			OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
		}

		/// <summary>
		/// Only an Ok result continues, and it always continues with the Robbery order. Cancel
		/// closes the box and nothing else happens.
		/// </summary>
		private static void OpenDialog(string message, UserNote userNote, TroopsSendingContext.State state)
		{
			AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true,
					result =>
					{
						if (result == DialogResult.Ok)
							OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
					},
					null, null,false, ButtonColor.Red);
		}

		/// <summary>
		/// The order id is used only by the novice check. The form is opened with the given state
		/// alone.
		/// </summary>
		private static void OpenTroopsSending(TroopsOrderId orderId, UserNote userNote, TroopsSendingContext.State state)
		{
			CheckAndWarnNewbie(userNote, orderId, () =>
				{
					AppViewModel.Forms.Open(FormType.TroopsSendingForm, state);
				});
		}

		/// <summary>
		/// A null note returns at once and the action never runs. The action runs straight away
		/// when the target is an enemy, or when the order is anything other than Intelligence,
		/// Robbery or Occupation (isAtack). Example: the current user is not protected, the target
		/// is protected, the order is Robbery and the target is not an enemy. That shows the
		/// elder-protection error, and the action is not run. If the current user is protected and
		/// the target is not, a Yes/No prompt appears for the same non-enemy Robbery order.
		/// </summary>
		public static void CheckAndWarnNewbie(UserNote note, TroopsOrderId orderId, System.Action action)
		{
			if (note == null)
				return;

			bool isCurrentUserUnderNoviceProtection;
			bool isTargetUnderNoviceProtection;
			bool isEnemy;
			bool isAtack =
				orderId != TroopsOrderId.Intelligence
				&& orderId != TroopsOrderId.Robbery
				&& orderId != TroopsOrderId.Occupation;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				isCurrentUserUnderNoviceProtection = user.Experience.IsUserUnderNoviceProtection();
				isTargetUnderNoviceProtection = AppModel.UserNotes.IsUserUnderNoviceProtection(note);
				isEnemy = user.KnownUsers != null && user.KnownUsers.IsEnemy(note.Id);
			}

			// This branch is skipped in only one case: the current user is protected, the target
			// is not, the target is not an enemy, and the order is not an attack. That case falls
			// through to the confirmation prompt below.
			if (!isCurrentUserUnderNoviceProtection || isTargetUnderNoviceProtection || isEnemy || isAtack)
			{
				if (!isCurrentUserUnderNoviceProtection && isTargetUnderNoviceProtection && !(isEnemy) && !(isAtack))
				{
					AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContext.State()
					{
						Message = Localizer.Instance.Localize("Generic_UserIsUnderElderProtection"),
						Buttons = ErrorDialogResult.Ok
					});
				}
				else
				{
					action.Invoke();
				}

				return;
			}

			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("popups-attakingOnSkilledUserPopup-attakingOnSkilledUser"),
				DialogResult.Yes | DialogResult.No, true,
				result =>
				{
					if (result == DialogResult.Yes)
						action.Invoke();
				},
				null, null,false, ButtonColor.Red);
		}

		/// <summary>
		/// Получение текста для кнопки отправки войск
		/// </summary>
		/// <param name="forward">Move tab forward</param>
		/// <param name="state">Form state</param>
		/// <returns></returns>
		public static string GetSendButtonText(bool forward, TroopsSendingContext.FormStates state)
		{
			switch (state)
			{
				case TroopsSendingContext.FormStates.SecondState: return "forms-common-buttonSendTroops";
				case TroopsSendingContext.FormStates.FirstState: return "forms-troopsSending-firstState-buttonText";
			}

			return forward ? "forms-common-buttonSendTroops" : "forms-common-buttonReturnTroops";
		}

		/// <summary>
		/// Gets the capability text.
		/// </summary>
		/// <param name="orderId">The order id.</param>
		/// <param name="mapObjectTypeId">The map object type id.</param>
		/// <param name="targetId">The target id.</param>
		/// <returns>System.String.</returns>
		public static string GetCapabilityText(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
		{
			return Localizer.Instance.Localize
			(
				GetShowCapacityFlag(orderId, mapObjectTypeId, targetId)
					? "forms-troopsSending-resourceCapacity"
					: "forms-troopsSending-troopsAmount"
			);
		}

		/// <summary>
		/// Gets the capability value.
		/// </summary>
		/// <returns>System.Double.</returns>
		public static double GetCapabilityValue(UserReadContext user, TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId, Troops troops)
		{
			return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId)
				? TroopsParametersHelper.GetTotalResCapacity(user, troops, TroopsKindId.All)
				: TroopsParametersHelper.GetTotalTroopsAmount(troops);
		}

		/// <summary>
		/// This flag determines what exactly will be shown: troops amount or capacity
		/// </summary>
		public static bool GetShowCapacityFlag(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
		{
			return orderId == TroopsOrderId.Robbery && mapObjectTypeId == MapObjectTypeId.None && targetId > 0;
		}

		/// <summary>
		/// Returns true as soon as something is selected. Otherwise it shows an Ok-only box with no
		/// callback and returns false straight away, without waiting for the box to close.
		/// </summary>
		public static bool CheckTroopsSelection(TroopsPayload troopspayload)
		{
			if (!CheckIfNoTroopsWereSelected(troopspayload))
			{
				return true;
			}

			AppViewModel.Dialogs.OpenMessageBox
			(
				Localizer.Instance.Localize("forms-troopsSending-chooseTroops"),
				DialogResult.Ok, true, null, null, null, false, ButtonColor.Red
			);

			return false;
		}

		/// <summary>
		/// A null payload, null Troops, or an empty CountByType all count as nothing selected.
		/// </summary>
		private static bool CheckIfNoTroopsWereSelected(TroopsPayload troopsPayloads)
		{
			return troopsPayloads == null ||
					troopsPayloads.Troops == null ||
					troopsPayloads.Troops.CountByType.Count == 0;
		}

		/// <summary>
		/// Always returns false, whichever message is shown. The upgrade prompt appears only if
		/// technology 1099 exists and is below its max level. The technology's type name is
		/// formatted into the message, and the custom button label is passed as an argument. In the
		/// callback, a Cancel result opens the info form for technology 1099.
		/// </summary>
		public static bool OnConsumptionLimitWasReached(UserReadContext user)
		{
			SceneObject tech = user.Technologies[1099];

			if (tech != null && tech.Level != tech.MaxLevel)
			{
				string message =
						string.Format(Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded-upgradeMilitaryTech", tech.Type.Name), tech.Type.Name);
				string lavel = Localizer.Instance.Localize("forms-troopsSending-alertButton-upgradeTechnology");
				AppViewModel.Dialogs.OpenMessageBox
				(
					message,
					DialogResult.Cancel | DialogResult.Ok,
					true, 
					(res) =>
						{
							if (res == DialogResult.Cancel)
								AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(1099));
						},
						lavel,
						null, 
						false, 
						ButtonColor.Red
				);
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox
				(
					Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded"),
					DialogResult.Ok, true, null, null, null, false, ButtonColor.Red
				);
			}

			return false;
		}

		/// <summary>
		/// Returns false for exactly the seven listed filter categories and true for every other
		/// category.
		/// </summary>
		public static bool GetDirectionType(TroopsFilterCategories filter)
		{
			return filter != TroopsFilterCategories.ThisUserInOtherSector
				&& filter != TroopsFilterCategories.ThisUserInBunker
				&& filter != TroopsFilterCategories.AllyUnit
				&& filter != TroopsFilterCategories.AllyUnitInEmitter
				&& filter != TroopsFilterCategories.AllUnitsInEmitter
				&& filter != TroopsFilterCategories.AllUnitsInAllianceCity
				&& filter != TroopsFilterCategories.AllyUnitInAllianceCity;

		}

		public static bool IsBunkerFunctionality(TroopsOrderId orderId, TroopsFilterCategories filter)
		{
			return orderId == TroopsOrderId.Bunker || filter == TroopsFilterCategories.ThisUserInBunker;
		}

		/// <summary>
		/// True only for the ThisUser and ThisUserAll filters, and only when the order is neither
		/// Bunker nor Return.
		/// </summary>
		public static bool AreBunkerTroopsNecessaryToShow(TroopsFilterCategories filter, TroopsOrderId troopsOrderId)
		{
			return (filter == TroopsFilterCategories.ThisUser || filter == TroopsFilterCategories.ThisUserAll) && troopsOrderId != TroopsOrderId.Bunker && troopsOrderId != TroopsOrderId.Return;
		}

		/// <summary>
		/// Null troops give a null dictionary, which CreateSelectedTroopsPayload turns into a null
		/// payload.
		/// </summary>
		public static TroopsPayload GetSelectedTroopsPayload(IEnumerable<TroopItemContext> troops,
			bool? needSectorTroops, TroopsOrderId orderId, int? towerUnitSlotId)
		{
			Dictionary<int, long> troopsCountByType = GetSelectedTroopsDictionary(troops, needSectorTroops);
			TroopsPayload troopsPayloadForSelection = CreateSelectedTroopsPayload(troopsCountByType, orderId, towerUnitSlotId);
			return troopsPayloadForSelection;
		}

		/// <summary>
		/// A null needBunkerSelection matches items regardless of their bunker mark. Every item
		/// whose Id is in the payload gets the full count, cast to int. Items whose Id is not in
		/// the payload are left untouched.
		/// </summary>
		public static void SelectCustomTroops(Collection<TroopItemContext> troops, TroopsPayload troopsPayloadForSelection, bool? needBunkerSelection)
		{
			if (troopsPayloadForSelection == null || troopsPayloadForSelection.Troops.IsEmpty)
				return;

			var troopsForSelection = troopsPayloadForSelection.Troops.CountByType;
			foreach (var troop in troops.Where(t => (needBunkerSelection == null || t.MarkedAsBunker == needBunkerSelection) && troopsForSelection.ContainsKey(t.Id)))
			{
				troop.SendTroop.SelectCustomTroopsAmount((int)troopsForSelection[troop.Id]);
			}
		}
		
		/// <summary>
		/// Sums SpareCountForSelection per Id, counting only items that pass CheckBunkerMark and
		/// are not entirely selected. A null input returns null, not an empty dictionary.
		/// </summary>
		public static Dictionary<int, long> GetUnselectedTroops(IEnumerable<TroopItemContext> troops, bool? markedAsBunker)
		{
			if (troops == null)
			{
				return null;
			}

			var result = new Dictionary<int, long>();

			foreach (var troop in troops)
			{
				if (troop.CheckBunkerMark(markedAsBunker) && !troop.SendTroop.EntirelySelected)
				{
					if (result.ContainsKey(troop.Id))
						result[troop.Id] += troop.SendTroop.SpareCountForSelection;
					else
						result.Add(troop.Id, troop.SendTroop.SpareCountForSelection);
				}
			}
			return result;
		}

		/// <summary>
		/// A null input returns null. Items with a selector value of zero or less never create an
		/// entry.
		/// </summary>
		public static Dictionary<int, long> GetSelectedTroops(IEnumerable<TroopItemContext> troops)
		{
			if (troops == null)
			{
				return null;
			}

			var result = new Dictionary<int, long>();

			foreach (var troop in troops)
			{
				// Sums the selected value per Id across items, like the other summing helpers
				// in this class.
				if (troop.SendTroop.InputSelectorValue > 0)
				{
					if (result.ContainsKey(troop.Id))
						result[troop.Id] += (long)troop.SendTroop.InputSelectorValue;
					else
						result.Add(troop.Id, (long)troop.SendTroop.InputSelectorValue);
				}
			}
			return result;
		}

		/// <summary>
		/// Only Ids already present in existantSupportGroupTroops are collected. With
		/// TroopsUsageType.Any, items with nothing selected still add an entry, with value 0. For
		/// any other usage type those items are skipped. A null argument returns null.
		/// </summary>
		public static Dictionary<int, long> GetSelectedSupportGroup(IEnumerable<TroopItemContext> allRegularTroops, IDictionary<int, long> existantSupportGroupTroops, TroopsUsageType troopsUsageType)
		{
			if (allRegularTroops == null || existantSupportGroupTroops == null)
			{
				return null;
			}

			var resToAssing = new Dictionary<int, long>();

			foreach (var troop in allRegularTroops)
			{
				if (!existantSupportGroupTroops.ContainsKey(troop.Id) || (troopsUsageType != TroopsUsageType.Any && troop.SendTroop.InputSelectorValue == 0))
					continue;

				if (resToAssing.ContainsKey(troop.Id))
					resToAssing[troop.Id] += troop.SendTroop.InputSelectorValue;
				else
					resToAssing.Add(troop.Id, (long)troop.SendTroop.InputSelectorValue);
			}
			return resToAssing;
		}

		/// <summary>
		/// For each selected Id, the assigned count is the smaller of the selected and the existing
		/// count, and whatever is left over goes to substruction. Example: selected {5:10} with
		/// existing {5:4} gives res {5:4} and substruction {5:6}. Selected {7:3} with no entry 7 in
		/// existing gives nothing in res and {7:3} in substruction. Ids that appear only in
		/// existing are ignored.
		/// </summary>
		public static void MergeDictionary(Dictionary<int, long> selected, Dictionary<int, long> existing, out Dictionary<int, long> res, out Dictionary<int, long> substruction)
		{
			res = new Dictionary<int, long>();
			substruction = new Dictionary<int, long>();
			foreach (var pair in selected)
			{
				long assigned = 0;
				if (existing.ContainsKey(pair.Key))
				{
					var ex = existing[pair.Key];
					assigned = pair.Value <= ex ? pair.Value : ex;
					res.Add(pair.Key, assigned);
				}
				var wasNotAssigned = pair.Value - assigned;
				if (wasNotAssigned > 0)
				{
					substruction.Add(pair.Key, wasNotAssigned);
				}	
			}
		}

		/// <summary>
		/// Builds a new dictionary from first, so neither input is modified. A null second returns
		/// that copy unchanged, and counts for shared keys are added together.
		/// </summary>
		public static Dictionary<int, long> AddTwoDictionaries(Dictionary<int, long> first, Dictionary<int, long> second)
		{
			var res = first.ToDictionary(s => s.Key, s => s.Value);
			if (second == null) return res;
			foreach (var pair in second)
			{
				if (res.ContainsKey(pair.Key))
					res[pair.Key] += pair.Value;
				else
					res.Add(pair.Key, pair.Value);
			}
			return res;
		}

		/// <summary>
		/// The branches are tried in this order: close the form when opened from the global map;
		/// otherwise go back for bunker sends; otherwise return low-level players to the map unless
		/// the send is a return; otherwise open the command center on the own or alien troops tab.
		/// If the command center reference is null, none of these run.
		/// </summary>
		public static void OnUnitSuccesfullySend(bool isBunkerFunctionality,
			bool isOwnTroops, UserRef<SceneObject> commandCenterRef, bool fromGlobalMap, bool isBack)
		{
			int myLevel;
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				myLevel = user.Experience.Level;
			}

			// When the limit setting is null, the result is false. Example: with a limit of 10,
			// level 7 gives true and level 10 gives false.
			bool needReturn2Map = AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit != null &&
			                      myLevel < AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit;

			if (fromGlobalMap)
				AppViewModel.Forms.Close();

			else if (isBunkerFunctionality)
				AppViewModel.Forms.OpenPrevious();
			else if (needReturn2Map && !isBack)
			{
				AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Set(GlobalMapContext.GlobalMapStates.Normal);
				AppViewModel.MainScene.OpenMap();
				AppViewModel.Forms.Close();
			}
			else if (!commandCenterRef.IsNull)
			{
				CommandCenterContext.Tab tabId = isOwnTroops ? CommandCenterContext.Tab.OwnTroops : CommandCenterContext.Tab.AlienTroops;
				AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(tabId));
			}

			// Runs after whichever branch was taken. It switches the map out of Towers mode and
			// reopens it.
			if (AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value != GlobalMapContext.GlobalMapStates.Towers) return;
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Set(GlobalMapContext.GlobalMapStates.Normal);
			AppViewModel.MainScene.OpenMap();
		}

		/// <summary>
		/// Unlike the other helpers, a null input returns an empty dictionary. Items with no
		/// SceneObjType are skipped, and bunker items count only when needBunkerTroops is true. The
		/// full SendTroop.Count is summed, not the selected value.
		/// </summary>
		public static Dictionary<int, long> GetTroopsDictionary(IEnumerable<TroopItemContext> troops, bool needBunkerTroops)
		{
			var troopsCountByType = new Dictionary<int, long>();

			if (troops == null)
			{
				return troopsCountByType;
			}

			foreach (var troop in troops.Where(troop => troop.SceneObjType != null && (needBunkerTroops || !troop.MarkedAsBunker)))
			{
				if (troopsCountByType.ContainsKey(troop.Id))
					troopsCountByType[troop.Id] += troop.SendTroop.Count;
				else
					troopsCountByType.Add(troop.Id, (long)troop.SendTroop.Count);
			}
			return troopsCountByType;
		}

		/// <summary>
		/// Because of the lifted comparison against the nullable flag, true keeps non-bunker items,
		/// false keeps bunker items, and null keeps all items. Only positive selector values are
		/// summed per Id.
		/// </summary>
		public static Dictionary<int,long> GetSelectedTroopsDictionary(IEnumerable<TroopItemContext> troops,
			bool? needSectorTroops)
		{
			if (troops == null)
			{
				return null;
			}

			var troopsCountByType = new Dictionary<int, long>();

			foreach (var troop in troops.Where(troop => troop.MarkedAsBunker != needSectorTroops && troop.SendTroop.InputSelectorValue > 0))
			{
				if (troopsCountByType.ContainsKey(troop.Id))
					troopsCountByType[troop.Id] += (int)troop.SendTroop.InputSelectorValue;
				else
					troopsCountByType.Add(troop.Id, (long)troop.SendTroop.InputSelectorValue);
			}
			return troopsCountByType;
		}

		/// <summary>
		/// A null dictionary gives a null payload. The slot id is passed through, and it may be
		/// null.
		/// </summary>
		private static TroopsPayload CreateSelectedTroopsPayload(Dictionary<int, long> troopsCountByType, TroopsOrderId orderId, int? towerUnitSlotId)
		{
			if (troopsCountByType == null)
			{
				return null;
			}

			Troops result = GetTroops(troopsCountByType);
			TroopsPayload troopsPayload = new TroopsPayload { Order = orderId, Troops = result, SlotId = towerUnitSlotId };
			return troopsPayload;
		}

		/// <summary>
		/// Assigns the dictionary it is given as CountByType.
		/// </summary>
		public static Troops GetTroops(Dictionary<int, long> troopsCountByType)
		{
			var troops = new Troops();
			troops.CountByType = troopsCountByType;
			return troops;
		}

		/// <summary>
		/// Unlike the other overload, only the first item matching the Id with the exact bunker
		/// mark is set. Entries with no matching item are skipped, and counts are cast to int.
		/// </summary>
		public static void SelectCustomTroops(Collection<TroopItemContext> troopsCollection,
			Dictionary<int, long> customTroops, bool isBunker)
		{
			foreach (var t in customTroops)
			{
				var troop = troopsCollection.FirstOrDefault(tr => tr.Id == t.Key && tr.MarkedAsBunker == isBunker);
				if (troop == null)
					continue;

				troop.SendTroop.SelectCustomTroopsAmount((int)t.Value);
			}
		}

		/// <summary>
		/// Items without a SceneObjType are skipped. TroopsKindId.All selects the maximum amount
		/// for every remaining item.
		/// </summary>
		public static void SelectAllKindIdTroops(IEnumerable<TroopItemContext> troopsCollection, TroopsKindId kindId)
		{
			foreach (var troop in troopsCollection.Where(t => t.SceneObjType != null && (kindId == TroopsKindId.All || t.SceneObjType.TroopsInfo.KindId == kindId)))
			{
				troop.SendTroop.SelectMaxTroopsAmount();
			}
		}
		#endregion
	}
}
