/*
 * Builds the strategy-troop part of a troop row from a scene object type, a troop count and a
 * support group. Set stores the type and hands off to Refresh. Refresh derives the maximum support
 * capacity, the fill ratio of the support group and a bonus clamped to the maximum bonus for this
 * troop count.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class StrategyTroopItemContext : SimpleContext
    {
        public readonly StringProperty Capacity = new StringProperty();
        public readonly LongProperty MaxCapacity = new LongProperty();
        public readonly FloatProperty SupportGroupCapacityVal = new FloatProperty();
        public readonly StringProperty Bonus = new StringProperty();
        public readonly StringProperty MaxBonus = new StringProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();
        public double CurrBonus { get; private set; }
        public SceneObjectType SceneObjectType;

        public void Set(UserReadContext user, SceneObjectType sceneObjectType, TroopsCount strategyCount, Dictionary<int, long> realSupportGroup)
        {
            SceneObjectType = sceneObjectType;
            Refresh(user, realSupportGroup, strategyCount);
        }

        public void Refresh(UserReadContext user, Dictionary<int, long> realSupportGroup, TroopsCount count)
        {
            // Set has not run yet, so there is no type to read capacity from and every property
            // keeps its previous value.
            if (SceneObjectType == null) return;
            // Capacity per troop times the troop count; an unknown count gives 0. For example, a
            // capacity of 10 with 5 troops gives 50.
            MaxCapacity.Set(!count.TotalCount.HasValue ? 0 : SceneObjectType.TroopsInfo.SupportParameters.Capacity * count.TotalCount.Value);
            var supportGroupCount = TroopsItemHelper.GetSupportGroupCount(realSupportGroup);
            Capacity.Set(supportGroupCount);
            // The fill ratio is guarded against a zero maximum. For example, 20 support units
            // against a maximum of 50 gives 0.4.
            SupportGroupCapacityVal.Set(MaxCapacity != 0 ? (float)supportGroupCount / MaxCapacity : 0);
            var maxBonus = user.Troops.GetStrategyMaxBonus(SceneObjectType, (!count.TotalCount.HasValue ? 0 : count.TotalCount.Value));
            var currBonus = TroopsItemHelper.GetStrategyBonus(user, realSupportGroup, SceneObjectType, maxBonus);
            // The helper's bonus may exceed the cap for this count, so the exposed value is the
            // smaller of the two.
            CurrBonus = Math.Min(currBonus, maxBonus);
            CurrentBonus.SetWithFormat("{0} {1}", Localizer.Instance.Localize("forms-troopsSending-strategyTroop-bonus"), CurrBonus);
            MaxBonus.Set(maxBonus);
        }
    }
}
