/*
 * Fills one troop row of a troops form from Params: name, kind, color, count and loss texts, and
 * the unit texture. When the row is not for display only, it also sets up the SendTroop selector.
 * Non-regular troops also get a support-group callback, and strategy troops also fill
 * StrategyTroop from the selector's value. Filters query the row through CheckBunkerMark and
 * CheckKindIdType, and OnOpenUnitInfo opens either a building info form or a unit info form for
 * the row's type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using UnityEngine;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Forms.UnitInfo;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Common.Misc;
namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    /// <summary>
    /// Set must run before the other members, since most of them read SceneObjType or the stored
    /// owner type.
    /// </summary>
    public class TroopItemContext : SimpleContext, ISettableContext2<TroopItemContext.Params>
    {
        public struct Params
        {
            public SceneObjectType Sot;
            public TroopsCount Count;
            public TroopsOwnerType TroopsOwnerType;
            public TroopMutationType MutationType;
            public double MaxAntigen;
            public TroopType TroopType;
            public TroopsUsageType UsageType;
            public bool IsRefresh;
            public Action OnSupportGroupChanged;
            public bool IsBunkerTroop;
            public Dictionary<int, long> AllSupportGroup;
        }

        public readonly StrategyTroopItemContext StrategyTroop = new StrategyTroopItemContext();
        public readonly SendTroopItem SendTroop = new SendTroopItem();
        public readonly BoolProperty IsSupportGroupMember = new BoolProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly IntProperty TroopTypeIndex = new IntProperty();
        public readonly IntProperty AliveTroopsIndex = new IntProperty();
        public readonly IntProperty TroopCategoryId = new IntProperty();
        public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty CountAndAlive = new StringProperty();
        public readonly StringProperty Losses = new StringProperty();
        public readonly StringProperty CountAndLooses = new StringProperty();
        public readonly FloatProperty CountLoosesRation = new FloatProperty();
        public readonly FloatProperty AliveLoosesRation = new FloatProperty();
        public readonly BoolProperty ShowLoses = new BoolProperty();
        public readonly IntProperty KindId = new IntProperty();

        public event Action<SceneObjectType> OnOpen;

        /// <summary>
        /// Holds the last Params passed to Set, so callers can read back what built the row.
        /// </summary>
        public Params TroopParams;
        public int Id { get; private set; }
        public SceneObjectType SceneObjType { get; private set; }
        private TroopsOwnerType _troopsOwnerType;
        public bool MarkedAsBunker { get; private set; }
        public TroopType Type { get; private set; }

        public void Set(UserReadContext user, Params data)
        {
            // Without a type nothing can be shown, so the row keeps whatever an earlier Set left
            // in it.
            if (data.Sot == null) return;
            ColorIndex.Set((int)data.Sot.TroopsInfo.KindId);
            TroopParams = data;
            Type = data.TroopType;
            _troopsOwnerType = data.TroopsOwnerType;
            SceneObjType = data.Sot;
            Id = SceneObjType.Id;
            TroopTypeIndex.Set((int)data.TroopType);
            TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(data.Sot.Id));
            Name.Set(TroopsHelper.GetTroopNameString(user, SceneObjType));
            MarkedAsBunker = data.IsBunkerTroop;
            SetCountAndLooses(data.Count, data.UsageType);
            SetTexture(SceneObjType);
            KindId.Set((int)SceneObjType.TroopsInfo.KindId);
            // Info rows only display counts and losses, so no selector or strategy data is built
            // for them.
            if (data.UsageType == TroopsUsageType.Info)
                return;
            var count = data.Count.TotalCount.HasValue ? data.Count.TotalCount.Value : 0;
            var mutationIsForbidden = data.MutationType == TroopMutationType.Forbidden;
            SendTroop.Set(user, data.Sot, count, mutationIsForbidden, data.IsRefresh);
            if (data.TroopType == TroopType.Regular)
                return;
            // Each call adds the handler again; the selector raises it when the support group
            // changes.
            SendTroop.OnSupportGroupChange += data.OnSupportGroupChanged;
            if (data.TroopType != TroopType.Strategy)
                return;
            // Strategy data follows the amount chosen in the selector, with losses unknown, rather
            // than the troop's stored count.
            var troopsCount = data.UsageType == TroopsUsageType.Info ? data.Count : new TroopsCount { LooseCount = null, TotalCount = (long)SendTroop.InputSelectorValue.Value };
            // Narrows the full support group to the entries that apply to this strategy type at
            // the chosen amount.
            var filteredsupportGroup = user.Troops.GetStrategyExistingSupportGroup(data.Sot, data.AllSupportGroup, troopsCount.TotalCount.HasValue ? troopsCount.TotalCount.Value : 0);
            StrategyTroop.Set(user, SceneObjType, troopsCount, filteredsupportGroup);
        }

        /// <summary>
        /// Lets callers rebuild the strategy part with a new count and support group without
        /// rerunning Set; it does nothing until Set has given the row a type.
        /// </summary>
        public void SetStrategyInfo(UserReadContext user, TroopsCount strategyCount, Dictionary<int, long> supportGroup)
        {
            if (SceneObjType == null) return;
            StrategyTroop.Set(user, SceneObjType, strategyCount, supportGroup);
        }
        private void SetCountAndLooses(TroopsCount count, TroopsUsageType usageType)
        {
            var loosesCountString = string.Empty;
            var aliveCountString = string.Empty;
            // Info rows show totals, losses and ratios. Selectable rows show only the total as the
            // alive text. Any other usage type leaves both texts empty.
            switch (usageType)
            {
                case TroopsUsageType.Info:
                    loosesCountString = TroopsItemHelper.GetCountString(count);
                    aliveCountString = TroopsItemHelper.GetAliveCountString(count);
                    ShowLoses.Set(count.LooseCount.HasValue && count.LooseCount.Value > 0);
                    // An unknown loss count is shown as question marks, not as zero.
                    Losses.Set(!count.LooseCount.HasValue ? "??" : count.LooseCount.Value.ToString(CultureInfo.InvariantCulture));
                    if (count.TotalCount.HasValue && count.LooseCount.HasValue)
                    {
                        CountLoosesRation.Set((float)count.LooseCount.Value / count.TotalCount.Value);
                        // The alive share picks the color band. With 100 troops and 30 lost it is
                        // 0.7, giving index 0. With 60 lost it is 0.4, giving index 1. With 80
                        // lost it is 0.2, giving index 2. A share of exactly 0.5 matches no
                        // branch, so AliveTroopsIndex keeps its earlier value.
                        var looseRation = (float)(count.TotalCount.Value - count.LooseCount.Value) / count.TotalCount.Value;
                        AliveLoosesRation.Set(looseRation);
                        if (looseRation > 0.5f)
                            AliveTroopsIndex.Set(0);
                        else
                            if (looseRation < 0.5f && looseRation > 0.25f)
                                AliveTroopsIndex.Set(1);
                            else
                                if (looseRation <= 0.25f)
                                    AliveTroopsIndex.Set(2);
                    }
                    else
                    {
                        // If the total or the losses are unknown, the row shows everything alive
                        // and uses the separate index 3.
                        AliveLoosesRation.Set(1);
                        CountLoosesRation.Set(0);
                        AliveTroopsIndex.Set(3);
                    }
                    break;
                case TroopsUsageType.Selectable:
                    if (count.TotalCount.HasValue)
                        aliveCountString = count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
                    break;
            }
            CountAndLooses.Set(loosesCountString);
            CountAndAlive.Set(aliveCountString);
        }

        private void SetTexture(SceneObjectType sot)
        {
            UnitType.Set(sot);
        }

        public bool CheckBunkerMark(bool? isBunker)
        {
            // A null argument matches any row that has a type; otherwise the row's bunker mark
            // must equal the given value. A row that has not been set never matches.
            return SceneObjType != null && (!isBunker.HasValue || (MarkedAsBunker == isBunker.GetValueOrDefault() && isBunker.HasValue));
        }

        public bool CheckKindIdType(TroopsKindId troopsKindId)
        {
            // All matches every row, even one that has not been set; any other kind must equal the
            // stored KindId.
            return troopsKindId == TroopsKindId.All || (SceneObjType != null && KindId.Value == (int)troopsKindId);
        }
        public void OnOpenUnitInfo()
        {
            // This unit type opens the info form of a building instead of the unit info form.
            if (SceneObjType.Id == 9006)
            {
                //Ruler's building info display should only enable when it is not a foreign user's troops.
                if (_troopsOwnerType == TroopsOwnerType.Foreigh)
                {
                    return;
                }

                UserRef<SceneObject> buildingRef;
                // The building reference is made while the user data is open, and the form is
                // opened only after that block has closed it.
                using (var data = AppModel.ReadUser())
                {
                    var buildingSot = data.Sector.GetBuildingWithMaxLevel(800, 0);
                    buildingRef = UserRef.Make<SceneObject>(data, buildingSot);
                }
                // If the sector has no matching building, nothing opens.
                if (!buildingRef.IsNull)
                {
                    var state = new ViewModel.Forms.BuildingInfo.BuildingInfoContext.State(buildingRef);
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, state);
                }
            }
            else
            {
                AppViewModel.Forms.Open(FormType.UnitInfoForm,
                    new UnitInfoContext.State(SceneObjType, UnitInfoContext.UnitSource.NonBuyingSource, null,_troopsOwnerType));
            }
        }
        public void MarkAsBunkerTroops()
        {
            MarkedAsBunker = true;
        }
        /// <summary>
        /// Raises OnOpen with the row's type; with no subscribers it does nothing.
        /// </summary>
        public void OnOpenCallback()
        {
            if (OnOpen != null)
            {
                OnOpen(SceneObjType);
            }
        }
    }
}
