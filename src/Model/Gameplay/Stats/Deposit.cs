/*
 * A serializable deposit record with its id, type, flag, time, amount, added and bonus gold, user
 * level, and payment and order ids, each stored under a short Json key.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
    public class Deposit
    {
        [Json("i")]
        public int DepositId;

        [Json("t")]
        public DepositType Type;

        [Json("f")]
        public DepositFlag Flag;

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

        [Json("p")]
        public string FbPaymentId;

        [Json("o")]
        public string OrderId;
    }
}
