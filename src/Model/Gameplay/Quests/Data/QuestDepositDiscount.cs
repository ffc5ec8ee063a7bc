/*
 * Serialized description of one discounted deposit offer. It holds the deposit type, old and new
 * amounts, gold money and bonus gold, item, product and reference identifiers, a purchase tier, a
 * seconds value and an optional flag. Quest and QuestState each hold lists of these.
 */
using Assets.Model.Gameplay.Stats;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class QuestDepositDiscount
    {
        [Json("t")]
        public DepositType Type;

        [Json("o")]
        public double AmountOld;

        [Json("n")]
        public double AmountNew;

        [Json("g")]
        public long GoldMoney;

        [Json("b")]
        public long GoldMoneyBonus;

        [Json("u")]
        public string ItemId;

        [Json("p")]
        public int PurchaseTier;

        [Json("i")]
        public string ProductId;

        [Json("r")]
        public string ReferenceName;

        [Json("k")]
        public int PrivetorNumberOfSeconds;

        [Json("d")]
        public DepositFlag? DepositFlag;
    }
}
