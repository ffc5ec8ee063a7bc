/*
 * Builds the troop rows for one kind of troops and offers bulk selection over them. Regular troops
 * go into one list; the other list holds strategy rows followed by support group rows. Set must
 * run first: it stores the usage, owner and mutation types that every row is created with, works
 * out which non-strategy troops count as present support groups, and fills both lists. Each row
 * gets RefreshStrategiesInfo as its change callback, and that callback recomputes the support
 * group of every strategy row from the current selector values. The selection methods all work on
 * the combined list that Set last built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsKindIdContext : SimpleContext
    {
        /// <summary>
        /// Copied from Params in Set and stamped onto every row by CreateTroopItem.
        /// </summary>
        TroopsUsageType _troopsUsageType;
        TroopsOwnerType _troopsOwnerType;
        TroopMutationType _troopMutationType;

        public readonly ContextList<TroopItemContext> RegularTroopsList = new ContextList<TroopItemContext>();
        public readonly ContextList<TroopItemContext> StrategyTroopsList = new ContextList<TroopItemContext>();

        /// <summary>
        /// Holds strategy and support group rows first, then regular rows. It is replaced on every
        /// Set.
        /// </summary>
        private List<TroopItemContext> _allTroopsList = new List<TroopItemContext>();

        public readonly BoolProperty IsVisible = new BoolProperty();

        public IEnumerable<TroopItemContext> KindIdTroops
        {
            get { return _allTroopsList; }
        }

        /// <summary>
        /// Maps troop id to count for support group troops that are present. It is null when the
        /// helper yields no support group list, and RefreshStrategiesInfo reads it again later.
        /// </summary>
        Dictionary<int, long> _existantSupportGroupTroops = new Dictionary<int, long>();

        public void Set(UserReadContext user, Params data)
        {
            _troopsUsageType = data.TroopsUsageType;
            _troopsOwnerType = data.TroopsOwnerType;
            _troopMutationType = data.TroopMutationType;

            Dictionary<SceneObjectType, TroopsCount> regularTroops =
                TroopsSortingHelper.FilterTroopsByType(data.Troops, TroopType.Regular);
            Dictionary<SceneObjectType, TroopsCount> strategyTroops =
                TroopsSortingHelper.FilterTroopsByType(data.Troops, TroopType.Strategy);

            // Computed from all troops, not only the strategy ones, before any row is built,
            // because row creation uses it for typing and selection.
            _existantSupportGroupTroops = GetPresentSupportGroup(data.Troops, strategyTroops);

            // ToList runs the iterator here. The support-group selection handed to each strategy
            // row is therefore computed from StrategyTroopsList while that list still holds the
            // rows from the previous Set.
            var strategiesTroopstParams =
                GetTroopsParametersList(strategyTroops, _existantSupportGroupTroops, data.BunkerTroops,
                    TroopType.Strategy).ToList();

            // Support group rows are also drawn from the strategy dictionary. Only its entries
            // without support parameters whose ids are in the support map pass.
            var supportGroupsTroopsParams =
                GetTroopsParametersList(strategyTroops, _existantSupportGroupTroops, data.BunkerTroops,
                    TroopType.SupportGroup).ToList();

            RegularTroopsList.Set(user, GetTroopsParametersList(regularTroops, _existantSupportGroupTroops,
                data.BunkerTroops, TroopType.Regular));
            // Strategy rows precede support group rows in this list.
            StrategyTroopsList.Set(user,
                strategiesTroopstParams.Concat(supportGroupsTroopsParams));

            _allTroopsList = StrategyTroopsList.Concat(RegularTroopsList).ToList();

            // Visibility depends only on whether the input has any troops, not on how many rows
            // were built.
            IsVisible.Set(data.Troops.Count > 0);
        }

        private static Dictionary<int, long> GetPresentSupportGroup(
            Dictionary<SceneObjectType, TroopsCount> troops, Dictionary<SceneObjectType, TroopsCount> strategyTroops)
        {
            List<int> generalSupportGroupList = TroopsSortingHelper.GetStrategySupportGroupTroops(strategyTroops);

            // A null id list makes the whole result null, and later lookups then treat every
            // non-strategy troop as Regular.
            if (generalSupportGroupList == null)
                return null;

            var generalSupportGroupTroops = new Dictionary<int, long>();

            foreach (var troop in troops)
            {
                // Troops with support parameters are strategies themselves and never count as
                // support groups.
                if (troop.Key.TroopsInfo.SupportParameters != null)
                    continue;

                // TotalCount null and LooseCount 5 give 5; both null give 0.
                long troopCount = troop.Value.TotalCount ?? troop.Value.LooseCount ?? 0;

                if (generalSupportGroupList.Contains(troop.Key.Id))
                    generalSupportGroupTroops.Add(troop.Key.Id, troopCount);
            }

            return generalSupportGroupTroops;
        }

        /// <summary>
        /// The three enum fields come from state stored by Set. Callback and support map are passed
        /// through unchanged.
        /// </summary>
        TroopItemContext.Params CreateTroopItem(SceneObjectType sot, TroopsCount troopsCount, TroopType troopType,
            Action onSupportGroupChanged, Dictionary<int, long> supportGroupTroops)
        {
            return new TroopItemContext.Params
            {
                Sot = sot,
                Count = troopsCount,
                TroopType = troopType,
                TroopsOwnerType = _troopsOwnerType,
                MutationType = _troopMutationType,
                UsageType = _troopsUsageType,
                OnSupportGroupChanged = onSupportGroupChanged,
                AllSupportGroup = supportGroupTroops
            };
        }

        IEnumerable<TroopItemContext.Params> GetTroopsParametersList(
            Dictionary<SceneObjectType, TroopsCount> troops,
            Dictionary<int, long> presentSupportGroupTroops, Dictionary<int, long> bunkerTroops, TroopType requiredType)
        {
            // Only strategy requests keep troops with support parameters. Regular requests take
            // every other troop, and SupportGroup requests take only those found in the support
            // map. Strategy requests take only troops with support parameters.
            foreach (var troop in troops)
            {
                if (troop.Key.TroopsInfo.SupportParameters != null)
                {
                    if (requiredType != TroopType.Strategy)
                        continue;
                }
                else if (requiredType == TroopType.Strategy)
                    continue;
                // If the support map is null, a SupportGroup request throws here.
                if (requiredType != TroopType.SupportGroup || presentSupportGroupTroops.ContainsKey(troop.Key.Id))
                {
                    // The row's type comes from GetTroopType rather than requiredType. A troop
                    // from the regular dictionary whose id is in the support map is therefore
                    // typed SupportGroup. The selected support group is recomputed for every row.
                    yield return CreateTroopItem(troop.Key, troop.Value,
                        GetTroopType(troop.Key, presentSupportGroupTroops),
                        RefreshStrategiesInfo,
                        GetSelectedStrategySupportGroup(_troopsUsageType, StrategyTroopsList,
                            presentSupportGroupTroops));
                }
            }
        }

        /// <summary>
        /// ShowOnly returns the present map itself, which may be null. Other modes have the helper
        /// derive the selection from the given rows.
        /// </summary>
        static Dictionary<int, long> GetSelectedStrategySupportGroup(
            TroopsUsageType troopsUsageType, IEnumerable<TroopItemContext> strategiesAndGroupList,
            Dictionary<int, long> presentSupportGroupTroops)
        {
            if (troopsUsageType == TroopsUsageType.ShowOnly)
                return presentSupportGroupTroops;

            return TroopsSendingHelper.GetSelectedSupportGroup(strategiesAndGroupList,
                presentSupportGroupTroops, troopsUsageType);
        }

        static TroopType GetTroopType(SceneObjectType sot, Dictionary<int, long> generalSupportGroupList)
        {
            if (sot == null)
                return TroopType.Regular;

            if (sot.TroopsInfo.SupportParameters != null)
                return TroopType.Strategy;

            // A troop without support parameters is SupportGroup only if its id is a key in the
            // map. With a null map every such troop is Regular.
            return (generalSupportGroupList == null || !generalSupportGroupList.ContainsKey(sot.Id)
                ? TroopType.Regular
                : TroopType.SupportGroup);
        }

        /// <summary>
        /// Runs as every row's OnSupportGroupChanged callback. Only rows typed Strategy are
        /// refreshed; support group rows in the same list are skipped. The read context is disposed
        /// when the loop ends.
        /// </summary>
        void RefreshStrategiesInfo()
        {
            if (StrategyTroopsList == null || StrategyTroopsList.Count == 0)
                return;

            using (UserReadContext readContext = AppModel.ReadUserOrUseCurrent())
            {
                foreach (TroopItemContext troopItemContext in StrategyTroopsList.Where(troop => troop.Type == TroopType.Strategy))
                {
                    // The arguments are the same on every pass: the selection over all
                    // strategy-list rows together with the stored support group map.
                    Dictionary<int, long> selectedSupportGroup =
                        TroopsSendingHelper.GetSelectedSupportGroup(StrategyTroopsList, _existantSupportGroupTroops,
                            _troopsUsageType);

                    Dictionary<int, long> existingSupportGroup =
                        readContext.Troops.GetStrategyExistingSupportGroup(
                            troopItemContext.StrategyTroop.SceneObjectType, selectedSupportGroup,
                            troopItemContext.SendTroop.InputSelectorValue);

                    // The strategy row is refreshed as if its current selector value were its
                    // total count.
                    troopItemContext.StrategyTroop.Refresh(readContext, existingSupportGroup, new TroopsCount
                    {
                        TotalCount = troopItemContext.SendTroop.InputSelectorValue
                    });
                }
            }
        }

        /// <summary>
        /// Reads selections across strategy, support group and regular rows in that order.
        /// </summary>
        public Dictionary<int, long> GetKindIdSelectedTroops()
        {
            return TroopsSendingHelper.GetSelectedTroops(KindIdTroops);
        }

        public void SelectAllKindIdTroops(Troops troopsLimit)
        {
            TroopsSortingHelper.SelectKindIdTroops(KindIdTroops, troopsLimit);
        }

        public void UnSelectAllKindIdTroops()
        {
            TroopsSortingHelper.UnSelectKindIdTroops(KindIdTroops);
        }

        /// <summary>
        /// Only rows whose Id is a key are changed, and all other rows keep their selection. Each
        /// long amount is narrowed to int by the cast. A null dictionary throws.
        /// </summary>
        public void SelectCustomTroops(Dictionary<int, long> troops)
        {
            foreach (TroopItemContext troopItem in KindIdTroops.Where(troop => troops.ContainsKey(troop.Id)))
            {
                troopItem.SendTroop.SelectCustomTroopsAmount((int) troops[troopItem.Id]);
            }
        }

        /// <summary>
        /// Troops is the input map that Set splits by type. The three enum fields become settings
        /// on every row.
        /// </summary>
        public struct Params
        {
            public Dictionary<SceneObjectType, TroopsCount> Troops;
            public Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId KindId;
            public Dictionary<int, long> BunkerTroops;
            public TroopsUsageType TroopsUsageType;
            public TroopsOwnerType TroopsOwnerType;
            public TroopMutationType TroopMutationType;
        }
    }
}
