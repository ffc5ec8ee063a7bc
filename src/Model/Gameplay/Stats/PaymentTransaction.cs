/*
 * A serializable payment transaction record, with helpers that split a dot-separated transaction
 * string.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
    public class PaymentTransaction
    {
        [Json("i")]
        public string TransactionId;

        [Json("d")]
        public DateTime Date;

        [Json("r")]
        public bool Refunded;

        /// <summary>
        /// Returns the text before the first dot, e.g. "a.b.c" gives "a"; the string must contain a
        /// dot or Substring throws.
        /// </summary>
        public static string ParseUid(string txn)
        {
            return txn.Substring(0, txn.IndexOf("."));
        }

        /// <summary>
        /// Returns the third dot-separated part, e.g. "a.b.c.d" gives "c", or null when there are
        /// fewer than three parts.
        /// </summary>
        public static string ParseAdditionalParam(string txn)
        {
            var split = txn.Split('.');
            return split.Length < 3 ? null : split[2];
        }
    }
}
