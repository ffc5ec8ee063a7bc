/*
 * A serializable third-party payment record with the same type, time, amount, gold and level
 * fields as Deposit, but with a ThirdPartyPaymentFlag and no deposit, payment or order id.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
    public class ThirdPartyPayment
    {
        [Json("t")]
        public DepositType Type;

        [Json("f")]
        public ThirdPartyPaymentFlag Flag;

        [Json("d")]
        public DateTime Time;

        [Json("v")]
        public double Amount;

        [Json("g")]
        public long AddedGoldMoney;

        [Json("b")]
        public long BonusGoldMoney;

        [Json("l")]
        public int UserLevel;

        /// <summary>
        /// Assigns each argument to the field of the same name; because this constructor is
        /// declared, the class has no parameterless constructor.
        /// </summary>
        public ThirdPartyPayment(DepositType type, ThirdPartyPaymentFlag flag, DateTime time, double amount, long addedGoldMoney, long bonusGoldMoney, int userLevel)
        {
            Type = type;
            Flag = flag;
            Time = time;
            Amount = amount;
            AddedGoldMoney = addedGoldMoney;
            BonusGoldMoney = bonusGoldMoney;
            UserLevel = userLevel;
        }
    }
}
