using System;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>Parameters of an item that puts an effect on its owner.</summary>
    public class BlackMarketEffectData
    {
        [Json("t")] public EffectTypeId TypeId;
        [Json("s")] public double TimeSeconds;
        [Json("p")] public double? Power;
    }

    /// <summary>Parameters of an item that hires an extra construction worker for a while.</summary>
    public class ConstructionWorkersData
    {
        [Json("d")] public TimeSpan Duration;
    }

    /// <summary>Parameters of an inventory key (or chest): its tier's technology and rareness.</summary>
    public class InventoryKeyData
    {
        [Json("t")] public int RequiredTechnology;
        [Json("r")] public InventoryItemRareness Rareness;
        [Json("c")] public int ItemCount;
    }

    /// <summary>Parameters of an item that resets the daily quests of a kind.</summary>
    public class ResetDailyData
    {
        [Json("k")] public DailyQuestKind DailyQuestKind;
    }
}
