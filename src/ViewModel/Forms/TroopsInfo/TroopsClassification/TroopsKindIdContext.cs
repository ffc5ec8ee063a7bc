/*
 * Builds the troop lists for one troop kind, each entry a TroopItemContext. Set splits the
 * incoming troop map into regular items, support-group items and strategy items, and splits off a
 * separate bunker item wherever a bunker amount is given for that id. Support-group and strategy
 * items subscribe to their send control's support-group change, so RefreshStrategiesInfo can
 * recompute each strategy troop's available support from the current regular selections. The
 * private lists that Set builds are the shared state that the selection and query methods act on,
 * so those methods always see the result of the most recent Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Troops;

using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;

using Assets.ViewModel.Forms.TroopsInfo.TroopItem;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsKindIdContext : SimpleContext
    {

        /// <summary>
        /// Copied from Params in Set and passed to every item in CreateTroopItem. The usage type
        /// also decides how the support group and the sending limits are derived.
        /// </summary>
        private TroopsUsageType _troopsUsageType;
        private TroopsOwnerType _troopsOwnerType;
        private TroopMutationType _troopMutationType;
        public readonly BoolProperty IsVisible = new BoolProperty();

        /// <summary>
        /// Lists exposed to the view. RegularTroopsList leaves out support-group items, and
        /// StrategyTroopsList holds the strategy items followed by the support-group items.
        /// </summary>
        public readonly Collection<TroopItemContext> RegularTroopsList = new Collection<TroopItemContext>();
        public readonly Collection<TroopItemContext> StrategyTroopsList = new Collection<TroopItemContext>();

        /// <summary>
        /// _strategyTroopsList holds strategy items only. _allRegularTroopsList holds every item
        /// without support parameters, support-group ones included. _allTroopsList joins both lists
        /// and backs the selection queries.
        /// </summary>
        private readonly Collection<TroopItemContext> _strategyTroopsList = new Collection<TroopItemContext>();
        private readonly Collection<TroopItemContext> _allRegularTroopsList = new Collection<TroopItemContext>();
        private readonly Collection<TroopItemContext> _allTroopsList = new Collection<TroopItemContext>();

        public readonly BoolProperty RegularTroopsVisibility = new BoolProperty();
        public readonly BoolProperty StrategyTroopsVisibility = new BoolProperty();

        //группы войск,объединенных по признаку "поддержка"
        private readonly Collection<TroopItemContext> _strategyGroup = new Collection<TroopItemContext>();
        private readonly Collection<TroopItemContext> _regularGroup = new Collection<TroopItemContext>();

        /// <summary>
        /// Maps support-group troop id to its count, taken from the out parameter of
        /// CreateRegularTroopsList and reused by RefreshStrategiesInfo.
        /// </summary>
        private Dictionary<int, long> _existantSupportGroupTroops = new Dictionary<int, long>();
        /// <summary>
        /// Maps troop id to the amount held in a bunker; it may be null, which every use below
        /// checks for.
        /// </summary>
        private Dictionary<int, long> _bunkerTroops = new Dictionary<int, long>();

        public struct Params
        {
            public Dictionary<SceneObjectType, TroopsCount> Troops;
            public TroopsKindId KindId;

            public TroopsUsageType TroopsUsageType;
            public TroopsOwnerType TroopsOwnerType;
            public TroopMutationType TroopMutationType;
            public Dictionary<int, long> BunkerTroops;
        }

        public Dictionary<SceneObjectType, TroopsCount> StrategyTroops { get; private set; }
        public Dictionary<SceneObjectType, TroopsCount> RegularTroops { get; private set; }
        /// <summary>
        /// The concatenation is lazy, so it reflects the group contents at the moment it is
        /// enumerated.
        /// </summary>
        public IEnumerable<TroopItemContext> KindIdTroops
        {
            get
            {
                return _strategyGroup.Concat(_regularGroup);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: the regular list must exist before the strategy list,
        /// because outside Sending mode the strategy items derive their selected support group from
        /// _allRegularTroopsList and from the support-group counts filled here.
        /// </summary>
        public void Set(UserReadContext user, Params data)
        {

            _allTroopsList.Set(null);
            _allRegularTroopsList.Set(null);
            _strategyTroopsList.Set(null);

            _existantSupportGroupTroops.Clear();

            _troopsUsageType = data.TroopsUsageType;
            _troopsOwnerType = data.TroopsOwnerType;
            _troopMutationType = data.TroopMutationType;
            _bunkerTroops = data.BunkerTroops;

            RegularTroops = TroopsSendingHelper.GetRegularTroops(data.Troops);

            List<int> supportGroupTroops;
            StrategyTroops = TroopsSortingHelper.GetStrategyTroops(data.Troops, out supportGroupTroops);

            // Walks all of data.Troops rather than RegularTroops and drops kinds with support
            // parameters, so support-group troops land in this list too.
            _allRegularTroopsList.Set(CreateRegularTroopsList(user, data.Troops, supportGroupTroops, out _existantSupportGroupTroops).ToList());

            // Despite its name, this holds the regular-list items whose id is in the support
            // group.
            var notInSupportGroupTroops = _allRegularTroopsList.Where(troop => supportGroupTroops.Contains(troop.Id)).ToList();


            // Built only after _existantSupportGroupTroops has been filled by the call above.
            _strategyTroopsList.Set(CreateStrategyTroopsCollection(user, StrategyTroops, _existantSupportGroupTroops));

            RegularTroopsList.Set(_allRegularTroopsList.Where(troop => !supportGroupTroops.Contains(troop.Id)));
            StrategyTroopsList.Set(_strategyTroopsList.Concat(notInSupportGroupTroops));

            // Union drops any item equal to one already taken from the regular list.
            _allTroopsList.AddRange(_allRegularTroopsList.Union(_strategyTroopsList));

            // An empty troop map hides the whole kind, even though the lists are still rebuilt.
            IsVisible.Set(data.Troops.Count > 0);

            // These mirror StrategyTroopsList and RegularTroopsList and feed KindIdTroops.
            _strategyGroup.Set(_strategyTroopsList.Concat(notInSupportGroupTroops));
            _regularGroup.Set(_allRegularTroopsList.Where(troop => !supportGroupTroops.Contains(troop.Id)));
        }

        /// <summary>
        /// Leaves _allRegularTroopsList, _strategyGroup and _regularGroup as they are, so
        /// KindIdTroops keeps yielding the previous items until the next Set.
        /// </summary>
        public void ClearCollections()
        {
            RegularTroopsList.Set(null);
            StrategyTroopsList.Set(null);
            _allTroopsList.Set(null);
            _strategyTroopsList.Set(null);
        }

        /// <summary>
        /// Returns one item per kind, plus a bunker item placed before it when the kind has bunker
        /// troops. It also reports the support-group ids and their counts through
        /// presentSupportGroup.
        /// </summary>
        private IEnumerable<TroopItemContext> CreateRegularTroopsList(UserReadContext user,
            Dictionary<SceneObjectType, TroopsCount> troops, ICollection<int> supportGroupList, out Dictionary<int, long> presentSupportGroup)
        {

            List<TroopItemContext> result = new List<TroopItemContext>();
            presentSupportGroup = new Dictionary<int, long>();

            foreach (KeyValuePair<SceneObjectType, TroopsCount> troopKindValuePair in troops)
            {

                if (troopKindValuePair.Key.TroopsInfo.SupportParameters != null)
                {
                    continue;
                }

                int id = troopKindValuePair.Key.Id;
                SceneObjectType sot = troopKindValuePair.Key;
                TroopsCount troopsCount = troopKindValuePair.Value;
                // Falls back from total to loose to zero; it is recorded before any bunker amount
                // is subtracted, so the support-group count includes bunker troops.
                long count = troopsCount.TotalCount ?? troopsCount.LooseCount ?? 0;

                TroopsItemHelper.TroopType troopType = supportGroupList.Contains(id) ?
                    TroopsItemHelper.TroopType.SupportGroup : TroopsItemHelper.TroopType.Regular;

                if (troopType != TroopsItemHelper.TroopType.Regular)
                {
                    presentSupportGroup.Add(troopKindValuePair.Key.Id, count);
                }

                // Example: TotalCount 10 and a bunker amount of 4 give a bunker item of 4 and
                // leave 6 for the ordinary item; a bunker amount of 10 leaves 0, and that item is
                // skipped below unless a loose count exists.
                if (_bunkerTroops != null && _bunkerTroops.ContainsKey(id) && troopsCount.TotalCount != null)
                {
                    long amount = _bunkerTroops[id];
                    TroopsCount bunkerTroopCount = new TroopsCount { TotalCount = amount };
                    TroopItemContext bunker = CreateTroopItem(user, sot, bunkerTroopCount, troopType);
                    bunker.MarkAsBunkerTroops();
                    result.Add(bunker);
                    if (troopType != TroopsItemHelper.TroopType.Regular)
                    {
                        bunker.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;
                    }

                    troopsCount.TotalCount = troopsCount.TotalCount.Value - amount;
                }

                // A kind with no loose count and nothing left after the bunker split gets no
                // ordinary item.
                if (troopsCount.LooseCount == null && (troopsCount.TotalCount == null || troopsCount.TotalCount.Value <= 0))
                {
                    continue;
                }

                TroopItemContext troopItemContext = CreateTroopItem(user, sot, troopsCount, troopType);

                result.Add(troopItemContext);
                // Only support-group items trigger a refresh, since their selection changes the
                // support that strategy troops can draw on.
                if (troopType != TroopsItemHelper.TroopType.Regular)
                {
                    troopItemContext.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;
                }
            }
      
            return result;
        }

        private TroopItemContext CreateTroopItem(UserReadContext user,
            SceneObjectType sot, TroopsCount troopsCount, TroopsItemHelper.TroopType troopType)
        {
            TroopItemContext troopItemContext = new TroopItemContext();
            troopItemContext.Set(user, new TroopItemContext.Params
            {
                Sot = sot,
                Count = troopsCount,
                TroopType = troopType,
                TroopsOwnerType = _troopsOwnerType,
                MutationType = _troopMutationType,
                UsageType = _troopsUsageType
            });
            return troopItemContext;
        }

        /// <summary>
        /// Like the regular builder, this splits off bunker items, but every item also gets
        /// strategy info: the support group it can use, capped by how many of it may be sent.
        /// </summary>
        private IEnumerable<TroopItemContext> CreateStrategyTroopsCollection(UserReadContext user, Dictionary<SceneObjectType, TroopsCount> troops, 
            Dictionary<int, long> existantSupportTroops)
        {
            List<TroopItemContext> result = new List<TroopItemContext>();
            // When sending, every present support-group troop counts as selected; otherwise the
            // helper derives the selection from the regular items.
            Dictionary<int, long> selectedSupportGroup =  _troopsUsageType == TroopsUsageType.Sending ?
                existantSupportTroops : TroopsSendingHelper.GetSelectedSupportGroup(_allRegularTroopsList, existantSupportTroops, _troopsUsageType);

            foreach (KeyValuePair<SceneObjectType, TroopsCount> troopKindValuePair in troops)
            {
                int id = troopKindValuePair.Key.Id;
                SceneObjectType sot = troopKindValuePair.Key;
                TroopsCount troopsCount = troopKindValuePair.Value;

                if (_bunkerTroops != null && _bunkerTroops.ContainsKey(id) && troopsCount.TotalCount != null)
                {
                    long amount = _bunkerTroops[id];
                    TroopsCount bunkerTroopCount = new TroopsCount { TotalCount = amount };
                    TroopItemContext bunker = CreateTroopItem(user, sot, bunkerTroopCount, TroopsItemHelper.TroopType.Strategy);

                    // When sending, the cap is the whole count; otherwise it is the item's current
                    // selector value, truncated to int.
                    TroopsCount maxSendingTroopsCount = _troopsUsageType == TroopsUsageType.Sending ? troopsCount : new TroopsCount() { TotalCount = (int)bunker.SendTroop.InputSelectorValue };

                    // A null total in the cap is passed as zero.
                    Dictionary<int, long> existingSupportGroup = user.Troops.GetExistingSupportGroup(troopKindValuePair.Key, selectedSupportGroup,
                        maxSendingTroopsCount.TotalCount ?? 0);

                    bunker.MarkAsBunkerTroops();
                    bunker.SetStrategyInfo(user, maxSendingTroopsCount, existingSupportGroup);
                    bunker.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;
                    result.Add(bunker);

                    troopsCount.TotalCount = troopsCount.TotalCount.Value - amount;
                }

                // Same skip rule as in the regular builder: nothing is left and there is no loose
                // count.
                if (troopsCount.LooseCount == null && (troopsCount.TotalCount == null || troopsCount.TotalCount.Value <= 0))
                {
                    continue;
                }
                
                TroopItemContext troopItemContext = CreateTroopItem(user, sot, troopsCount, TroopsItemHelper.TroopType.Strategy);
                TroopsCount maximumSendingTroopsCount = _troopsUsageType == TroopsUsageType.Sending ? troopsCount : new TroopsCount()
                {
                    TotalCount = (int)troopItemContext.SendTroop.InputSelectorValue,
                };

                Dictionary<int, long> existingSupportTroopGroup = user.Troops.GetExistingSupportGroup(troopKindValuePair.Key, selectedSupportGroup,
                    maximumSendingTroopsCount.TotalCount ?? 0);

                troopItemContext.SetStrategyInfo(user, maximumSendingTroopsCount, existingSupportTroopGroup);
                troopItemContext.SendTroop.OnSupportGroupChange += RefreshStrategiesInfo;
                result.Add(troopItemContext);
            }
        
            return result;
        }

        /// <summary>
        /// Recomputes support for each strategy item, using the current selector value of that item
        /// as the cap, through a read context that the using block disposes.
        /// </summary>
        private void RefreshStrategiesInfo()
        {
            // Checks the public list, which also holds support-group items, but then iterates only
            // the strategy items.
            if (StrategyTroopsList.Count == 0)
            {
                return;
            }

            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                foreach (TroopItemContext strategyTroop in _strategyTroopsList)
                {
                    // This depends only on the regular selections, so it yields the same map for
                    // every strategy item in the loop.
                    Dictionary<int, long> selectedSupportGroup =
                        TroopsSendingHelper.GetSelectedSupportGroup(_allRegularTroopsList, _existantSupportGroupTroops, _troopsUsageType);

                    Dictionary<int, long> existingSupportGroup =
                       user.Troops.GetExistingSupportGroup(strategyTroop.StrategyTroop.SceneObjectType, selectedSupportGroup, 
                       (int)strategyTroop.SendTroop.InputSelectorValue);

                    strategyTroop.StrategyTroop.Refresh(user, existingSupportGroup,
                        new TroopsCount() { TotalCount = (int)strategyTroop.SendTroop.InputSelectorValue });
                }
            }
        }

        /// <summary>
        /// Reads selections from _allTroopsList, so bunker and ordinary items of the same id are
        /// both included.
        /// </summary>
        public Dictionary<int, long> GetKindIdSelectedTroops()
        {
            return TroopsSendingHelper.GetSelectedTroops(_allTroopsList);
        }

        /// <summary>
        /// Applies the limit to the regular items first and then to the strategy items.
        /// </summary>
        public void SelectAllKindIdTroops(Troops troopsLimit)
        {
            TroopsSortingHelper.SelectKindIdTroops(_allRegularTroopsList, troopsLimit);
            TroopsSortingHelper.SelectKindIdTroops(_strategyTroopsList, troopsLimit);
        }

        public void UnSelectAllKindIdTroops()
        {
            TroopsSortingHelper.UnSelectKindIdTroops(_allRegularTroopsList);
            TroopsSortingHelper.UnSelectKindIdTroops(_strategyTroopsList);
        }

        /// <summary>
        /// Spreads each requested amount over the items with that id in list order, so a bunker
        /// item, which comes first, is filled before the ordinary item. The input dictionary is
        /// copied, so the caller's dictionary is not changed.
        /// </summary>
        public void SelectCustomTroops(Dictionary<int, long> troops)
        {
            Dictionary<int, long> remaining = new Dictionary<int, long>(troops);
            foreach(TroopItemContext item in _allTroopsList.Where(troop => remaining.ContainsKey(troop.Id)))
            {
                item.SendTroop.SelectCustomTroopsAmount((int) remaining[item.Id]);
                // Example: a request of 10 where the bunker item accepts 4 leaves 6 for the next
                // item; the floor at zero keeps later items from being given a negative amount.
                remaining[item.Id] = Math.Max(0, remaining[item.Id] - (long) item.SendTroop.InputSelectorValue);
            }
        }
    }
}
