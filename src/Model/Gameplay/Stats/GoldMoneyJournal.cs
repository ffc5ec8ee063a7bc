/*
 * A serializable journal of gold money movements, split into income and spending records. Each
 * record holds a source (type, counts keyed by source id and an optional black-market item), a
 * time, an amount and an optional balance.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
    public class GoldMoneyJournal
    {
        [Json("i")]
        public List<GoldMoneyJournalRecord> IncomeRecords;

        [Json("s")]
        public List<GoldMoneyJournalRecord> SpendingRecords;
    }

    public class GoldMoneySource
    {
        [Json("t")]
        public GoldMoneySourceType Type;

        [Json("s")]
        public Dictionary<long, long> CountBySourceId;

        [Json("i")]
        public Nullable<BlackMarketItemId> BlackMarketItemId;
    }

    public class GoldMoneyJournalRecord
    {
        [Json("s")]
        public GoldMoneySource Source;

        [Json("t")]
        public DateTime RecordTime;

        [Json("a")]
        public double Amount;

        [Json("b")]
        public double? Balance;
    }

}
