using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;
using Quest = Assets.Model.Gameplay.Quests.Data.Quest;

namespace Assets.Model.Base.Gameplay.Quests
{
    // The numbers are this build's choice; no copy holds them.
    public enum StaticDiscountTypeId
    {
        BlackMarket = 1,
        Boosters = 2,
        Gems = 3,
        Resurrection = 4
    }

    /// <summary>
    /// What a discount event quest offers: a percent off the listed kinds of goods.
    /// </summary>
    public class GlobalEventStaticDiscountData
    {
        // Keys chosen in the style of the sibling quest keys; no copy shows them.
        [Json("t")] public List<int> TypeIds;
        [Json("v")] public double DiscountValue;
        [Json("a")] public LocalizedText ActiveEventText;
        [Json("u")] public LocalizedText UpcomingEventText;
    }

    /// <summary>
    /// One running discount: its percent, when it ends and the event quest that gives it.
    /// </summary>
    public class Discount
    {
        public double Value;
        public DateTime ExpirationTime;
        public Quest Event;
    }

    /// <summary>
    /// The discounts of the running discount events, by kind of goods. A kind with no running
    /// discount has none (Get gives null, the percent properties 0).
    /// </summary>
    public class StaticDiscounts
    {
        private readonly Dictionary<StaticDiscountTypeId, Discount> _discounts = new Dictionary<StaticDiscountTypeId, Discount>();

        public Discount Get(StaticDiscountTypeId typeId)
        {
            Discount discount;
            return _discounts.TryGetValue(typeId, out discount) ? discount : null;
        }

        public double BlackMarket { get { return GetValue(StaticDiscountTypeId.BlackMarket); } }
        public double Boosters { get { return GetValue(StaticDiscountTypeId.Boosters); } }
        public double Gems { get { return GetValue(StaticDiscountTypeId.Gems); } }
        public double Resurrection { get { return GetValue(StaticDiscountTypeId.Resurrection); } }

        private double GetValue(StaticDiscountTypeId typeId)
        {
            var discount = Get(typeId);
            return discount != null ? discount.Value : 0;
        }

        internal void Clear()
        {
            _discounts.Clear();
        }

        /// <summary>
        /// Where two events discount the same kind, the larger discount counts.
        /// </summary>
        internal void Add(Quest quest, DateTime expirationTime)
        {
            var data = quest.GlobalEventStaticDiscountData;
            foreach (var typeId in data.TypeIds)
            {
                var current = Get((StaticDiscountTypeId)typeId);
                if (current == null || current.Value < data.DiscountValue)
                    _discounts[(StaticDiscountTypeId)typeId] = new Discount
                    {
                        Value = data.DiscountValue,
                        ExpirationTime = expirationTime,
                        Event = quest
                    };
            }
        }
    }
}
