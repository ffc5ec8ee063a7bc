/*
 * Reads cached global-event quest states and works out the bonuses that a global mission's
 * collected-item count earns now or will earn next. GetCurrentBonus and GetVirtualBonuses both
 * take the count from the first completion's GlobalMission progress. Both return null when that
 * progress is missing and consider only dynamic bonus slots. GetCurrentBonus scales each bonus to
 * the count with ScaleMinMax, while GetVirtualBonuses uses GetNextItems and GetPlusBonus to find
 * the next threshold and the amount it adds. Each bonus is cloned and stripped of strategy troops
 * before scaling; AddStrategyTroopsIfNeeded may then derive them again from the scaled troop
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Quests
{
    public abstract class GlobalEventsWrapperReadOnly
    {
        protected GlobalEventsWrapperReadOnly(User user)
        {
        }

        public QuestState GlobalMission { get; protected set; }
        public QuestState PvP { get; protected set; }
        public QuestState Treasure { get; protected set; }
        public QuestState GiftDiscount { get; protected set; }

        /// <summary>
        /// The running tournaments; null until one is cached.
        /// </summary>
        public List<QuestState> Tournaments { get; protected set; }

        /// <summary>
        /// A readonly field, so the writable subclass clears this instance in place rather than
        /// replacing it.
        /// </summary>
        public readonly StaticDiscounts StaticDiscounts = new StaticDiscounts();

        /// <summary>
        /// Returns null when there are no completions, when the first completion has no
        /// global-mission progress, or when nothing has been collected yet. A non-null result can
        /// still be empty when no dynamic bonus scales to anything non-empty.
        /// </summary>
        public List<SelectableBonusSlot> GetCurrentBonus(List<SelectableBonusSlot> selectableBonuses,
            QuestState state)
        {
            if (state.Completions == null || state.Completions.Count == 0)
            {
                return null;
            }

            // Only the first completion is read; progress held in any later completion is not
            // considered.
            var activeCompletion = state.Completions[0].GlobalMission;
            if (activeCompletion == null)
            {
                return null;
            }

            var userCollectedCount = activeCompletion.BonusUserCurrent;
            // A zero count returns null rather than an empty list, so callers must check for null.
            if (userCollectedCount == 0)
            {
                return null;
            }

            var currentBonus = GetSelectableBonuses(selectableBonuses, userCollectedCount);

            return currentBonus;
        }

        /// <summary>
        /// For each dynamic slot, builds a preview of the next bonus step for every bonus and how
        /// many more items reach it. Unlike GetCurrentBonus, it also runs when nothing has been
        /// collected.
        /// </summary>
        public List<List<VirtualBonus>> GetVirtualBonuses(List<SelectableBonusSlot> selectableBonuses, QuestState state)
        {
            var result = new List<List<VirtualBonus>>();

            if (state.Completions == null || state.Completions.Count == 0)
            {
                return null;
            }

            var activeCompletion = state.Completions[0].GlobalMission;
            if (activeCompletion == null)
            {
                return null;
            }

            var userCollectedCount = activeCompletion.BonusUserCurrent;

            foreach (var selectableBonus in selectableBonuses)
            {
                if (!selectableBonus.IsDynamic)
                {
                    continue;
                }

                List<VirtualBonus> bonuses = new List<VirtualBonus>();
                foreach (var bonus in selectableBonus.Bonuses)
                {
                    var nextItems = GetNextItems(bonus, userCollectedCount);
                    // Bonuses with no threshold ahead are skipped. Once the count reaches
                    // MaxUserCollectedCount, GetNextItems returns that cap and the difference is
                    // zero or negative.
                    if ((nextItems - userCollectedCount) <= 0)
                    {
                        continue;
                    }

                    var virtualBonus = new VirtualBonus();
                    // Strategy troops are stripped from the clone before scaling and may be added
                    // back afterwards from the scaled counts.
                    var bonusClone = bonus.Clone();
                    if (bonusClone.Troops != null)
                    {
                        bonusClone.Troops.RemoveStrategyTroops();
                    }
                    // NearestBonus is scaled by the amount the next threshold adds, not by the
                    // total value reached there.
                    var bonusPlus = GetPlusBonus(bonusClone, userCollectedCount);

                    virtualBonus.NearestBonus = bonusClone.ScaleByCount(bonusPlus);
                    // Here the scaled troops are checked for capacity, whereas
                    // GetSelectableBonuses checks the unscaled bonus.
                    if (!selectableBonus.SkipStrategyUnitsCalc && virtualBonus.NearestBonus.Troops != null &&
                        (virtualBonus.NearestBonus.Troops.Capacity() > 0))
                    {
                        AddStrategyTroopsIfNeeded(virtualBonus.NearestBonus.Troops);
                    }

                    virtualBonus.DiffToNearestBonus = nextItems - userCollectedCount;

                    bonuses.Add(virtualBonus);
                }

                // Slots with no upcoming bonus add no inner list, so positions in the result need
                // not match positions in selectableBonuses.
                if (bonuses.Count > 0)
                {
                    result.Add(bonuses);
                }
            }

            return result;
        }

        /// <summary>
        /// Makes a new slot for each dynamic input slot, holding every bonus scaled by ScaleMinMax
        /// to the count and dropping bonuses that scale to empty. Slots left with no bonuses, and
        /// all non-dynamic slots, are omitted. The new slots carry only Bonuses; no other setting
        /// of the input slot is copied.
        /// </summary>
        private static List<SelectableBonusSlot> GetSelectableBonuses(
            IEnumerable<SelectableBonusSlot> selectableBonuses, long userCollectedCount)
        {
            List<SelectableBonusSlot> result = new List<SelectableBonusSlot>();
            foreach (var selectableBonus in selectableBonuses)
            {
                var selectedBonus = new SelectableBonusSlot();
                if (selectableBonus.IsDynamic)
                {
                    foreach (var bonus in selectableBonus.Bonuses)
                    {
                        var bonusClone = bonus.Clone();
                        if (bonusClone.Troops != null)
                        {
                            bonusClone.Troops.RemoveStrategyTroops();
                        }

                        var dynamicBonus = bonusClone.ScaleMinMax(userCollectedCount);
                        // If scaling left no troops, AddStrategyTroopsIfNeeded returns at its null
                        // check.
                        if (!selectableBonus.SkipStrategyUnitsCalc && bonus.Troops != null &&
                            (bonus.Troops.Capacity() > 0))
                        {
                            AddStrategyTroopsIfNeeded(dynamicBonus.Troops);
                        }

                        if (dynamicBonus.IsEmpty())
                        {
                            continue;
                        }

                        if (selectedBonus.Bonuses == null)
                        {
                            selectedBonus.Bonuses = new List<QuestBonuses>();
                        }

                        selectedBonus.Bonuses.Add(dynamicBonus);
                    }
                }

                if (selectedBonus.Bonuses != null)
                {
                    result.Add(selectedBonus);
                }
            }

            return result;
        }

        /// <summary>
        /// For each troop type, finds the first scene object type whose support parameters support
        /// it. If the black market also lists that strategy type, it adds one strategy troop per
        /// full Capacity of supported troops.
        /// </summary>
        private static void AddStrategyTroopsIfNeeded(Troops.Troops troops)
        {
            if (troops == null)
            {
                return;
            }

            // ToList finishes reading CountByType before AddTroops changes the troops inside the
            // loop.
            var troopTypes = troops.
                CountByType.
                Select(pair => new
                {
                    TroopTypeId = pair.Key,
                    Count = pair.Value,
                    StrategyTroopType =
                        StaticData.Current.SceneObjectTypes.FirstOrDefault(
                            type => type.TroopsInfo != null &&
                                    type.TroopsInfo.SupportParameters != null &&
                                    type.TroopsInfo.SupportParameters.Supports((TroopsTypeId)pair.Key))
                }).ToList();

            foreach (var typeAndStrategyType in troopTypes)
            {
                if (typeAndStrategyType.StrategyTroopType == null)
                {
                    continue;
                }

                // A null black-market troop list makes every type skip here.
                if (StaticData.Current.BlackMarketData.TroopTypes == null ||
                    StaticData.Current.BlackMarketData.TroopTypes.All(type => type.TroopsTypeId != (TroopsTypeId)typeAndStrategyType.StrategyTroopType.Id))
                {
                    continue;
                }

                // E.g. 30 supported troops with a Capacity of 10 add 3 strategy troops; a result
                // of zero adds nothing.
                var count = typeAndStrategyType.Count / typeAndStrategyType.StrategyTroopType.TroopsInfo.SupportParameters.Capacity;
                if (count > 0)
                {
                    troops.AddTroops(typeAndStrategyType.StrategyTroopType.Id, count);
                }
            }
        }

        /// <summary>
        /// Returns the collected count at which the bonus next grows. A non-zero BonusValueStep is
        /// assumed, since it divides the bonus range.
        /// </summary>
        private int GetNextItems(QuestBonuses bonus, long xCount)
        {
            var floorBonusCount = bonus.FloorBonusValue;
            var minBonusCount = bonus.MinBonusValue;
            var maxBonusCount = bonus.GetMaxBonusValue();

            var minCollectedCount = bonus.MinUserCollectedCount;
            var maxCollectedCount = bonus.MaxUserCollectedCount;
            var valueStep = bonus.BonusValueStep;

            // The bonus range is cut into steps of BonusValueStep, and the collected range into
            // the same number of parts. E.g. bonus 10..50 with step 10 and collected 100..500 give
            // 4 steps of 100 items each.
            var bonusValueDiffCount = (maxBonusCount - minBonusCount) / valueStep;
            var bonusValueDiffPercent = (double)valueStep / (maxBonusCount - minBonusCount);
            var bonusCollectedCountStep =
                (maxCollectedCount - minCollectedCount) * bonusValueDiffPercent;

            // The count at which the last whole step is reached; with those numbers, 100 + 4 * 100
            // = 500.
            var dropPoint = minCollectedCount + bonusValueDiffCount * bonusCollectedCountStep;

            double nextItems;
            // Before anything is collected, the first threshold is 1 if a floor bonus exists, one
            // collected step if the collected range starts at zero, and otherwise the start of
            // that range.
            if (xCount == 0)
            {
                if (floorBonusCount > 0)
                {
                    nextItems = 1;
                }
                else if (minCollectedCount == 0)
                {
                    nextItems = bonusCollectedCountStep;
                }
                else
                {
                    nextItems = minCollectedCount;
                }
            }
            else if (xCount < minCollectedCount)
            {
                // Below the start of the collected range, the next threshold is that start, or one
                // step past it when the floor bonus equals the min bonus.
                if (floorBonusCount == minBonusCount)
                {
                    nextItems = minCollectedCount + bonusCollectedCountStep;
                }
                else
                {
                    nextItems = minCollectedCount;
                }
            }
            else
            {
                // Counts the steps already passed and targets the next one. E.g. 250 collected
                // gives floor(150 / 100) + 1 = 2, so the threshold is 300.
                var idx = Math.Floor((xCount - minCollectedCount) / bonusCollectedCountStep) + 1;
                nextItems = minCollectedCount + bonusCollectedCountStep * idx;
            }

            // Past dropPoint but below the cap, the cap itself is the next threshold. At or past
            // the cap, the difference in GetVirtualBonuses is zero or negative.
            if (xCount > dropPoint || xCount >= maxCollectedCount)
            {
                return maxCollectedCount;
            }

            // A threshold equal to the current count moves one step further. The result is
            // truncated to int, so 188.9 becomes 188.
            return Math.Abs(nextItems - xCount) < double.Epsilon ? (int)(nextItems + bonusCollectedCountStep) : (int)nextItems;
        }

        /// <summary>
        /// Returns how much the bonus value grows at the threshold GetNextItems finds. At zero
        /// collected it is the floor bonus, or the min bonus when there is no floor. At or past the
        /// cap it is nothing. Below the collected range it is the gap from floor to min when min is
        /// positive and differs from floor. Otherwise it is one BonusValueStep.
        /// </summary>
        private int GetPlusBonus(QuestBonuses bonus, long xCount)
        {
            var floorBonusCount = bonus.FloorBonusValue;
            var minBonusCount = bonus.MinBonusValue;
            var minCollectedCount = bonus.MinUserCollectedCount;
            var maxCollectedCount = bonus.MaxUserCollectedCount;
            var valueStep = bonus.BonusValueStep;

            int plusBonus;
            if (xCount == 0)
            {
                if (floorBonusCount > 0)
                {
                    plusBonus = floorBonusCount;
                }
                else
                {
                    plusBonus = minBonusCount;
                }
            }
            else if (xCount >= maxCollectedCount)
            {
                plusBonus = 0;
            }
            else if (xCount < minCollectedCount)
            {
                // E.g. floor 5 and min 10 give a plus bonus of 10 - 5 = 5 while the count is still
                // below MinUserCollectedCount.
                if ((minBonusCount > 0) && (minBonusCount != floorBonusCount))
                {
                    plusBonus = minBonusCount - floorBonusCount;
                }
                else
                {
                    plusBonus = valueStep;
                }
            }
            else
            {
                plusBonus = valueStep;
            }

            return plusBonus;
        }
    }
}
