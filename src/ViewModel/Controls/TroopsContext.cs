/*
 * Sorts a troop list into four combat groups plus robots and works out the empty-state text for
 * display. Each public Set overload reduces its input to the SceneObjectType-keyed Set, which
 * splits the troops with TroopsSortingHelper and pushes a Params snapshot into each
 * TroopsGroupIdContext. The kind filter, usage type and owner held in fields are read at that
 * moment, so SetFilter and the owner must be set before the groups are filled.
 * GetAllSelectedTroops and GetTroopsList later read back from the same group contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
namespace Assets.ViewModel.Controls
{
	public class TroopsContext : RefreshableContext
	{
		/// <summary>
		/// True only when losses were given, are not empty and are not all robots. Only the
		/// battle-result overload sets it, so the other overloads leave the last value in place.
		/// </summary>
		public bool HasLossesForHospital { get; private set; }
		/// <summary>
		/// These three fields are copied into every group's Params when the groups are filled, and
		/// they keep their values between calls until overwritten.
		/// </summary>
		private TroopsKindId? _kindIdfilter;
		private TroopsUsageType _troopsUsageType;
		private TroopsOwnerType _ownerType;

		public TroopsContext()
		{

		}

		/// <summary>
		/// Battle-result form. The input counts as empty when both are missing, when the totals
		/// exist but are empty, or when only losses are given and they are empty. In those cases
		/// null goes down instead of a converted list. Losses with no totals still convert, with
		/// null on the totals side.
		/// </summary>
		public void Set(UserReadContext user, Troops total, Troops looses, bool isIntelligence, TroopsOwnerType ownerType)
		{
			_ownerType = ownerType;

			var emptyText = TroopsInfoHelper.GetBattleResultEmptyText(total, looses, isIntelligence);
			var valueIsNull = (total == null && looses == null) || (total != null && total.IsEmpty) || looses != null && looses.IsEmpty && total == null;
			var troopsAll = valueIsNull
				? null 
				: TroopsFilterHelper.ConvertTroopsList(total == null ? null : total.CountByType, looses == null ? null : looses.CountByType, true);

			Set(user, troopsAll, emptyText, null, TroopMutationType.Forbidden, null);
			HasLossesForHospital = (looses != null && !looses.IsEmpty && !TroopsInfoHelper.CheckTroopsIsOnlyRobots(looses));
		}

		public void Set(UserReadContext user, Troops total)
		{
			// No category filter, a foreign owner and no bunker, and the kind filter and usage
			// type stay as the last SetFilter left them.
			Set(user, total == null ? null : total.CountByType, default(TroopsFilterCategories?), TroopsOwnerType.Foreigh, false, null);
		}

		public void Set(UserReadContext user, Troops total, string emptyText)
		{
			_ownerType = TroopsOwnerType.Foreigh;
			var troopsAll = TroopsFilterHelper.ConvertTroopsList(total == null ? null : total.CountByType, null, false);
			Set(user, troopsAll, emptyText.Localize(), null, TroopMutationType.Forbidden, null);
		}

		public void Set(UserReadContext user, Dictionary<int, long> troops, TroopsFilterCategories? filter, TroopsOwnerType ownerType, bool isIntelligence, Dictionary<int, long> bunkerTroops)
		{
			_ownerType = ownerType;
			// The empty text depends on _troopsUsageType, so SetFilter has to run first for the
			// text to match. The Filter overload below does that.
			var emptyText = TroopsInfoHelper.GetTroopslistEmptyText(_troopsUsageType, filter, isIntelligence);
			var troopsAll = TroopsFilterHelper.ConvertTroopsList(troops, null, false);
			Set(user, troopsAll, emptyText.Localize(), null, TroopMutationType.Forbidden, bunkerTroops);

			EmptyBunkerText.Set(TroopsInfoHelper.GetBunkerTroopslistEmptyText(isIntelligence));
		}

		/// <summary>
		/// The sending form's form of Set: kind filter and usage type come with the call.
		/// </summary>
		public void Set(UserReadContext user, Dictionary<int, long> troops, TroopsFilterHelper.Filter filter, TroopsOwnerType ownerType, Dictionary<int, long> bunkerTroops, TroopsUsageType troopsUsageType)
		{
			SetFilter(filter.KindIdfilter, troopsUsageType);
			Set(user, troops, filter.CategoryFilter, ownerType, false, bunkerTroops);
		}

		public void Set(UserReadContext user, Dictionary<SceneObjectType, TroopsCount> value, string emptyMessage, int? emitterLevel, TroopMutationType troopMutationType, Dictionary<int, long> bunkerTroops)
		{
			Dictionary<SceneObjectType, TroopsCount>
				  infantry
				, armoured
				, artillery
				, aerospace
				, robots;

			TroopsSortingHelper.FillTroopsGroops(value, out infantry, out armoured, out artillery, out aerospace, out robots);

			Infantry.Set(user, GetTroopGroupIdParams(infantry, TroopsGroupId.Infantry, emitterLevel, troopMutationType, bunkerTroops));
			Armoured.Set(user, GetTroopGroupIdParams(armoured, TroopsGroupId.Armoured, emitterLevel, troopMutationType, bunkerTroops));
			Artillery.Set(user, GetTroopGroupIdParams(artillery, TroopsGroupId.Artillery, emitterLevel, troopMutationType, bunkerTroops));
			Aerospace.Set(user, GetTroopGroupIdParams(aerospace, TroopsGroupId.Aerospace, emitterLevel, troopMutationType, bunkerTroops));
			// With an emitter level, the robot group is not refreshed and keeps its previous
			// content. Otherwise robots are always read-only and have no emitter level.
			if (!emitterLevel.HasValue)
				Robots.Set(user, GetTroopGroupIdParams(robots, TroopsGroupId.Robots, null, TroopMutationType.Forbidden, bunkerTroops));

			// Robots do not count here, so a list with only robots still reports empty. The sector
			// also counts as empty when everything in it sits in the bunker.
			var empty = (!Infantry.IsVisible && !Armoured.IsVisible && !Artillery.IsVisible && !Aerospace.IsVisible) || CheckIfSectorIsEmpty(value, bunkerTroops);
			IsEmpty.Set(empty);
			EmptyText.Set(empty ? emptyMessage : string.Empty);
		}

		/// <summary>
		/// True when there are no troops, or when every type's count equals its bunker count, using
		/// TotalCount or, if that is null, LooseCount. For example {type 5: 10} with bunker {5: 10}
		/// gives true, and with bunker {5: 7} gives false. A null bunker map with any troops gives
		/// false.
		/// </summary>
		private static bool CheckIfSectorIsEmpty(Dictionary<SceneObjectType, TroopsCount> all, IDictionary<int, long> bunkerTroops)
		{
			if (!all.Any())
				return true;

			if (bunkerTroops == null)
				return !all.Any();
			foreach (var pair in all)
			{
				if (!bunkerTroops.ContainsKey(pair.Key.Id) || bunkerTroops[pair.Key.Id] != (pair.Value.TotalCount ?? pair.Value.LooseCount))
					return false;
			}

			return true;
		}

		private TroopsGroupIdContext.Params GetTroopGroupIdParams(Dictionary<SceneObjectType, TroopsCount> troops, TroopsGroupId groupId, int? emitterLevel, TroopMutationType troopMutationType, Dictionary<int, long> bunkerTroops)
		{
			return new TroopsGroupIdContext.Params
			{
				Troops = troops,
				GroupId = groupId,
				FilterKindId = _kindIdfilter,
				TroopsUsageType = _troopsUsageType,
				TroopsOwnerType = _ownerType,
				EmitterLevel = emitterLevel,
				TroopMutationType = troopMutationType,
				BunkerTroops = bunkerTroops
			};
		}

		public void SetFilter(TroopsKindId? kind, TroopsUsageType troopsUsageType)
		{
			_kindIdfilter = kind;
			_troopsUsageType = troopsUsageType;
		}

		public readonly TroopsGroupIdContext Infantry = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Armoured = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Artillery = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Aerospace = new TroopsGroupIdContext();
		public readonly TroopsGroupIdContext Robots = new TroopsGroupIdContext();

		public readonly StringProperty EmptyText = new StringProperty();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly StringProperty EmptyBunkerText = new StringProperty();


		/// <summary>
		/// Merges the selections of the four combat groups, without robots. Union drops identical
		/// id-count pairs, but one id with two different counts would reach ToDictionary twice and
		/// make it throw. So each id is expected in only one group.
		/// </summary>
		public Dictionary<int, long> GetAllSelectedTroops()
		{
			return Infantry.GetGroupIdSelectedTroops()
				.Union(Armoured.GetGroupIdSelectedTroops())
				.Union(Aerospace.GetGroupIdSelectedTroops())
				.Union(Artillery.GetGroupIdSelectedTroops())
				.ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		/// <summary>
		/// Groups are read from aerospace down to robots and then split into sector and bunker
		/// items. Sector items always get handlers and a header. Bunker items get them only with
		/// useBunker, but they are returned either way, after the sector items.
		/// </summary>
		public List<TroopItemContext> GetTroopsList(UserReadContext user, TroopsKindId? kindId, Action<UserReadContext, int> onChangeCount, bool headerVisibility, bool isEmitter, bool useBunker)
		{
			var all =
				Aerospace.GetGroupIdTroopsList(user, kindId)
				.Concat(Artillery.GetGroupIdTroopsList(user, kindId))
				.Concat(Armoured.GetGroupIdTroopsList(user, kindId))
				.Concat(Infantry.GetGroupIdTroopsList(user, kindId))
				.Concat(Robots.GetGroupIdTroopsList(user, kindId)).ToList();

			var notBunker = all.Where(t => !t.MarkedAsBunker).ToList();
			var bunker = all.Where(t => t.MarkedAsBunker).ToList();

			SetTroopItemUiDetails(user, notBunker, onChangeCount, isEmitter, headerVisibility, false);
			if (useBunker)
				SetTroopItemUiDetails(user, bunker, onChangeCount, isEmitter, headerVisibility, true);

			return notBunker.Union(bunker).ToList();
		}

		/// <summary>
		/// Sector troops, then bunker troops when useBunker is set, of the given kinds in turn;
		/// an emitter level marks the list as an emitter's.
		/// </summary>
		public List<TroopItemContext> GetSectorAndBunkerTroopsList(UserReadContext user, Action<UserReadContext> onChangeCount, int? emitterLevel, bool useBunker, TroopsKindId[] kindIds)
		{
			// Runs GetTroopsList once per kind and concatenates the results, so each kind gets its
			// own headers and placeholder. useBunker also serves as header visibility, and the
			// count passed to the handler is dropped.
			return kindIds.SelectMany(kindId => GetTroopsList(user, kindId, (u, count) => onChangeCount(u), useBunker, emitterLevel.HasValue, useBunker)).ToList();
		}

		/// <summary>
		/// An empty collection gets one placeholder showing the bunker or sector empty text. The
		/// placeholder is added to the caller's list, which is how it reaches GetTroopsList's
		/// result. Otherwise the handler is subscribed on every item, once more on each call.
		/// Because of the placeholder, First always finds an item. Emitter lists get no header.
		/// </summary>
		private void SetTroopItemUiDetails(UserReadContext user, ICollection<TroopItemContext> troops, Action<UserReadContext, int> onChangeCount, bool isEmitter, bool headerVisibility, bool isBunker)
		{
			if (!troops.AotAny())
			{
				var troop = new TroopItemContext();
				troop.Set(user, default(TroopItemContext.Params));
				var text = isBunker ? EmptyBunkerText.Value : EmptyText.Value;
				troop.SendTroop.SetEmpty(true, text);
				troops.Add(troop);
			}
			else
			{
				foreach (var troop in troops) { troop.SendTroop.OnSelectedCountChange += onChangeCount; }
			}

			var headerText = isBunker ? "forms-troopsSending-troopsInBunker" : "forms-troopsSending-troopsInSectorTitle";
			if (!isEmitter)
				troops.First().SendTroop.SetHeader(headerVisibility, headerText.Localize());
		}
	}
}
