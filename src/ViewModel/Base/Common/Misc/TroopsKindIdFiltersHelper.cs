/*
 * Helpers for troop-sending screens that test which troop kinds a selection holds and show
 * warnings before an attack. They also order troop type ids and pick troops within a
 * money-consumption limit. GetComsumptionSuitableTroops calls FilterAndOrderTroops, which first
 * sorts ids with CompareTroopsByGroupIdAndBattleParametr. It then either filters them by kind or
 * re-sorts them by kind priority for the order type. GetConsumptionAvailableTroops then walks that
 * order greedily and fills a Troops result until the limit is reached. Type data for every id is
 * read through StaticData.GetObjectType.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.Dependencies.Utility;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class TroopsKindIdFiltersHelper
    {
        /// <summary>
        /// Kind priority for attack, robbery and occupation orders; a kind's index in the array is
        /// its rank.
        /// </summary>
        private static readonly TroopsKindId[] AttackingTroopsSelectionOrder =
        {
            TroopsKindId.Attacking,
            TroopsKindId.Defensive,
            TroopsKindId.Recon
        };

        /// <summary>
        /// Kind priority for reinforcement orders, with defensive troops first.
        /// </summary>
        private static readonly TroopsKindId[] DefensiveTroopsSelectionOrder =
        {
            TroopsKindId.Defensive,
            TroopsKindId.Attacking,
            TroopsKindId.Recon
        };

        public static bool CheckToopsTypeExistance(Dictionary<int, long> troops, TroopsKindId troopsKindId)
        {
            // All is treated as "no particular kind" and gives false, as do null and empty
            // dictionaries.
            if (troops == null || troops.Count == 0 || troopsKindId == TroopsKindId.All)
            {
                return false;
            }

            return troops.Any(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == troopsKindId);
        }

        public static bool CheckSelectedTroopsKind(Dictionary<int, long> troops, TroopsKindId kindId)
        {
            if (troops == null || troops.Count == 0)
            {
                return false;
            }

            // Unlike CheckToopsTypeExistance, All is compared literally here, so it only matches
            // types whose own kind is All.
            return troops.Any(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == kindId);
        }

        public static bool CheckSelectedTroopsKindForRecon(Dictionary<int, long> troops)
        {
            // True only for a non-empty selection in which every type is Recon.
            return 0 != troops.Count &&
                   troops.All(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == TroopsKindId.Recon);
        }

        public static bool CheckIfAllKindIdTroopsSelected(IEnumerable<TroopItemContext> troops, TroopsKindId troopsKindId, bool considerBunkerOn)
        {
            // Starts false so that a list with no matching troop gives false, not true.
            var hasSuitable = false;

            foreach (var troop in troops)
            {
				// With considerBunkerOn false, only troops whose CheckBunkerMark(false) is true
				// are looked at; the first matching troop that is not entirely selected ends the
				// check with false.
				if ((considerBunkerOn || troop.CheckBunkerMark(false)) && troop.CheckKindIdType(troopsKindId))
                {
                    if (!troop.SendTroop.EntirelySelected)
                    {
                        return false;
                    }

                    hasSuitable = true;
                }
            }

            return hasSuitable;
        }

        private static bool CheckTroopKindId(SceneObjectType sot, TroopsKindId kindId)
        {
            // A null type never matches, even when kindId is All.
            return sot != null && 
                   (kindId == TroopsKindId.All || 
                    sot.TroopsInfo.KindId == kindId);
        }

        private static IEnumerable<int> FilterTroopsByKindId(IEnumerable<int> orderedTroops, TroopsKindId kindId)
        {
            if (kindId == TroopsKindId.All)
            {
                // Returns the sequence as is, so under All even ids whose type is null are kept.
                return orderedTroops;
            }

            return orderedTroops.Where(id => CheckTroopKindId(StaticData.GetObjectType(id), kindId));
        }

        public static bool CheckDefenceSelectionForAttack(UserReadContext user, Troops allTroops, Action onOkAction)
        {
            // Defensive troops in an attack below experience level 20 open an Ok/Cancel warning,
            // and the method returns false at once. onOkAction runs later from the dialog
            // callback, and only if the player picks Ok.
            if (CheckSelectedTroopsKind(allTroops.CountByType, TroopsKindId.Defensive) &&
                user.Experience.Level < 20)
            {                
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-troopsSending-warningMessage-deffenceTroopsToAttack"),
                    DialogResult.Ok | DialogResult.Cancel, false, res =>
                    {
                        if (res == DialogResult.Ok)
                        {
                            onOkAction();
                        }
                    });
                return false;
            }

            return true;
        }

        public static bool CheckReconSelectionForAttack(Troops allTroops)
        {
            // A selection made up only of recon troops is blocked with an Ok-only message and no
            // callback.
            if (CheckSelectedTroopsKindForRecon(allTroops.CountByType))
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-troopsSending-warningMessage-reconTroopsToAttack"),
                    DialogResult.Ok, true);
                return false;
            }

            return true;
        }

        public static List<int> FilterAndOrderTroops(UserReadContext user, TroopsKindId kindId, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            if (troops == null)
            {
                return null;
            }

            // A null order here means the order type is not one of attack, robbery, occupation or
            // reinforcement.
            var orderedSelection = GetTropsSelectionOrder(orderId);
            var orderedTroops = OrderTroops(user, troops, orderId);

            // A specific kind, or an order with no kind priority, just filters the battle-ordered
            // list; under All with no priority, the list comes back unfiltered.
            if (orderedSelection == null || kindId != TroopsKindId.All)
            {
                return FilterTroopsByKindId(orderedTroops, kindId).ToList();
            }

            // OrderBy is a stable sort, so troops keep their battle-parameter order inside each
            // kind. For an attack with types of kinds Recon, Attacking and Defensive, the result
            // lists Attacking, then Defensive, then Recon.
            orderedTroops = orderedTroops.OrderBy(id => id, new CompareTroopsByKindId(orderedSelection)).ToList();
            return orderedTroops;
        }

        private static List<int> OrderTroops(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            // The keys are copied into a new list so that Sort does not touch the dictionary.
            var troopIds = new List<int>(troops.Select(kvp => kvp.Key));
            troopIds.Sort(new CompareTroopsByGroupIdAndBattleParametr(user, troops, orderId));
            return troopIds;
        }

		public static Troops GetComsumptionSuitableTroops(UserReadContext user, TroopsKindId kindId, Dictionary<int, long> troops, double consumptionLimit, TroopsOrderId orderId)
        {
			double selectionConsumption;
			// Same as the overload below, with the selected consumption thrown away.
			return GetComsumptionSuitableTroops (user, kindId, troops, consumptionLimit, orderId, out selectionConsumption);
        }

		public static Troops GetComsumptionSuitableTroops(UserReadContext user, TroopsKindId kindId, Dictionary<int, long> troops, double consumptionLimit, TroopsOrderId orderId, out double selectionConsumption)
        {
			// -1 marks the case where nothing was ordered and null is returned; otherwise it holds
			// the consumption of the picked troops.
			selectionConsumption = -1;
			var orderedTroops = FilterAndOrderTroops(user, kindId, troops, orderId);
			if (orderedTroops == null || orderedTroops.Count == 0) {
				return null;
			}

			// Every id comes from the keys of troops, so the indexer lookup finds an entry.
			return GetConsumptionAvailableTroops(user, orderedTroops.Select(id => new Troop { Id = id, Count = troops[id] }),
				consumptionLimit, out selectionConsumption);
        }

		/// <summary>
		/// Greedy selection: each type is taken whole while the running total stays within
		/// maxLimit. A type that would go past the limit contributes only as many whole troops as
		/// fit, and later types are still tried. Example: with limit 100, 80 already used, and 5
		/// troops costing 50 in all, the total would be 130. That is 10 per troop and 30 over, so
		/// 20 of budget remains. Two troops are added, and the total becomes 100.
		/// </summary>
		private static Troops GetConsumptionAvailableTroops(UserReadContext user, IEnumerable<Troop> orderedTroops, double maxLimit, out double selectedConsumption)
		{
			var result = new Troops();
			selectedConsumption = 0;
			foreach (var t in orderedTroops)
			{
				var sot = StaticData.GetObjectType(t.Id);
				var count = t.Count;
				// The count is cast to int for the consumption query.
				var candidateTroopsToSend = GetConsumptionDouble(user, new Troops(sot.Id, (int)count));

				var resultSelectionConsumption = Math.Abs(selectedConsumption + candidateTroopsToSend);
				if (resultSelectionConsumption > maxLimit)
				{
					var oneTroopConsumption = candidateTroopsToSend/count;
					var overLimitDifference = resultSelectionConsumption - maxLimit;
					var candidateTroopsConsuption = Math.Abs(candidateTroopsToSend) - overLimitDifference;
					var candidateTroopsCount = candidateTroopsConsuption/Math.Abs(oneTroopConsumption);
					// A NaN count (for example 0/0 when the count is zero) or a negative one,
					// which arises when the total is already past the limit, becomes 0.
					if (double.IsNaN(candidateTroopsCount) || candidateTroopsCount < 0)
						candidateTroopsCount = 0;
					var acceptedTroopsCount = Math.Floor(candidateTroopsCount);

					result.AddTroops(t.Id, (long) acceptedTroopsCount);
					// The consumption added is recomputed for the truncated count rather than
					// taken as the remaining budget, so rounding inside GetConsumptionDouble
					// applies.
					var additionalConsumption = GetConsumptionDouble (user, new Troops (sot.Id, (int)candidateTroopsCount));
					selectedConsumption += additionalConsumption;
					continue;
				}

				selectedConsumption += candidateTroopsToSend;
				result.AddTroops(t.Id, count);
			}

			return result;
		}

        public static double GetConsumptionDouble(UserReadContext user, Troops troops)
        {
            // Only the Money part of the pure consumption is used, made positive and rounded to
            // two decimals.
            return Math.Round(Math.Abs(user.Troops.GetPureTroopsConsumption(troops).Money), 2);
        }

        /// <summary>
        /// Sort score for one type: its level-1 attack for attack, robbery and occupation orders,
        /// or its top defence for reinforcement. A strategy bonus from those supported types
        /// present in troops is added to it. Any other order type scores only the bonus, and a null
        /// type or missing level-1 data scores 0.
        /// </summary>
        private static double GetBattleParameter(UserReadContext user, TroopsOrderId orderId, SceneObjectType sot, Dictionary<int, long> troops)
        {
            if (sot == null)
            {
                return 0;
            }

            var levelInfo = sot.TroopsInfo.GetLevelInfo(1);
            if (levelInfo == null)
            {
                return 0;
            }

            double bonus = 0;
            if (sot.TroopsInfo.SupportParameters != null)
            {
                var supportGroup = sot.TroopsInfo.SupportParameters.GetSupportedGroup(sot.TroopsInfo.KindId).ToList();
                var realSupportGroup = GetExistingStrategySupportGroup(supportGroup, troops);
                var strategyMaxBonus = user.Troops.GetStrategyMaxBonus(sot);
                bonus += TroopsItemHelper.GetStrategyBonus(user, realSupportGroup, sot, strategyMaxBonus);
            }

            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    bonus += levelInfo.BattleParameters.Attack;
                    break;

                case TroopsOrderId.Reinforcement:
                    bonus += levelInfo.BattleParameters.GetTopDefence();
                    break;
            }

            return bonus;
        }

        private static Dictionary<int, long> GetExistingStrategySupportGroup(List<int> allSupportGroup, Dictionary<int, long> allTroops)
        {
            // A null input gives null rather than an empty dictionary.
            if (allTroops == null || allSupportGroup == null)
            {
                return null;
            }

            var existingTroopsOfSupportedKindId = new Dictionary<int, long>();
            foreach (var kvp in allTroops)
            {
                if (allSupportGroup.Contains(kvp.Key))
                {
                    existingTroopsOfSupportedKindId.Add(kvp.Key, kvp.Value);
                }
            }
            return existingTroopsOfSupportedKindId;
        }

        /// <summary>
        /// Orders type ids by battle parameter, highest first, then by higher group id, then by
        /// higher id. For example, parameters 12 and 8 put the 12 first.
        /// </summary>
        public class CompareTroopsByGroupIdAndBattleParametr : IComparer<int>
        {
            private readonly UserReadContext _user;
            private readonly Dictionary<int, long> _troops;
            private readonly TroopsOrderId _orderId;

            public CompareTroopsByGroupIdAndBattleParametr(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
            {
                _user = user;
                _troops = troops;
                _orderId = orderId;
            }

            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = StaticData.GetObjectType(firstSotId);
                var secondSot = StaticData.GetObjectType(secondSotId);

                var firstBattleParam = TroopsKindIdFiltersHelper.GetBattleParameter(_user, _orderId, firstSot, _troops);
                var secondBattleParam = TroopsKindIdFiltersHelper.GetBattleParameter(_user, _orderId, secondSot, _troops);
                // Comparing second to first reverses the natural order, giving a descending sort.
                var diff = secondBattleParam.CompareTo(firstBattleParam);
                if (diff != 0)
                {
                    return diff;
                }

                var firstGroupId = (int)firstSot.TroopsInfo.GroupId;
                var secondGroupId = (int)secondSot.TroopsInfo.GroupId;
                // Equal parameters fall back to the group id, and then the type id, so only
                // identical ids compare equal.
                var gidDiff = secondGroupId - firstGroupId;
                if (gidDiff != 0)
                {
                    return gidDiff;
                }

                return secondSotId - firstSotId;
            }
        }

        /// <summary>
        /// Ranks type ids by where their kind appears in the priority array given to the
        /// constructor.
        /// </summary>
        public class CompareTroopsByKindId : IComparer<int>
        {
            private readonly TroopsKindId[] _kindIds;

            public CompareTroopsByKindId(TroopsKindId[] kindIds)
            {
                _kindIds = kindIds;
            }

            /// <summary>
            /// A kind with a lower index in the kind array sorts first. The sort is stable, so order
            /// within one kind stays the battle-parameter order.
            /// </summary>
            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = StaticData.GetObjectType(firstSotId);
                var secondSot = StaticData.GetObjectType(secondSotId);
                var firstKindId = firstSot.TroopsInfo.KindId;
                var secondKindId = secondSot.TroopsInfo.KindId;
                var firstIndex = _kindIds.IndexOf(firstKindId);
                var secondIndex = _kindIds.IndexOf(secondKindId);
                return firstIndex - secondIndex;
            }
        }

        /// <summary>
        /// Order types other than the four listed get null, which makes FilterAndOrderTroops skip
        /// the kind-priority sort.
        /// </summary>
        private static TroopsKindId[] GetTropsSelectionOrder(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    return AttackingTroopsSelectionOrder;

                case TroopsOrderId.Reinforcement:
                    return DefensiveTroopsSelectionOrder;
            }

            return null;
        }

        /// <summary>
        /// Money consumption of the troops chosen in the items, limited to one kind unless kindId
        /// is All; a null list gives 0.
        /// </summary>
        public static double GetSelectedKindIdConsumption(UserReadContext user, TroopsKindId kindId, IEnumerable<TroopItemContext> troops)
        {
            if (troops == null)
            {
                return 0;
            }

            var troopsWrapper = user.Troops;
            var troopsAll = new Troops();
            troopsAll.CountByType = GetKindIdFilteredTroops(troops, kindId);
            return Math.Abs(troopsWrapper.GetPureTroopsConsumption(troopsAll).Money);
        }

        private static Dictionary<int, long> GetKindIdFilteredTroops(IEnumerable<TroopItemContext> troops, TroopsKindId kindId)
        {
            if (troops == null)
            {
                return new Dictionary<int, long>();
            }

            if (kindId == TroopsKindId.All)
            {
				// Under All, building the selection is left to TroopsSendingHelper.
				return TroopsSendingHelper.GetSelectedTroopsDictionary (troops);
            }

            var result = new Dictionary<int, long>();
            foreach (var troopItemContext in troops)
            {
                // Items of another kind, and items whose input value is zero or less, add nothing.
                if (troopItemContext.KindId != (int)kindId || troopItemContext.SendTroop.InputSelectorValue <= 0)
                {
                    continue;
                }

                long count;
                // Items that share an Id are summed into one entry.
                if (result.TryGetValue(troopItemContext.Id, out count))
                {
                    result[troopItemContext.Id] = result[troopItemContext.Id] + troopItemContext.SendTroop.InputSelectorValue;
                }
                else
                {
                    result.Add(troopItemContext.Id, troopItemContext.SendTroop.InputSelectorValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs a type id with its count so ordered entries can be passed to
        /// GetConsumptionAvailableTroops.
        /// </summary>
        private class Troop
        {
            public	int Id;

            public long Count;
        }
    }
}
