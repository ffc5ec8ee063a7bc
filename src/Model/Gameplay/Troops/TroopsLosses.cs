using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary> Потери войск </summary>
    public class TroopsLosses
    {
        /// <summary> Дата возникновения потерь войск </summary>
        [Json("d")]
        public DateTime LossesDate;

        /// <summary> Дата истечения потерь войск - восстановления возможности использовать в битве </summary>
        [Json("e")]
        public DateTime ExpirationDate;

        /// <summary> Потерянные войска </summary>
        [Json("l")]
        public Troops Losses;

        /// <summary>
        /// The Troops copy constructor is given Losses as is, so a null Losses goes straight into
        /// it.
        /// </summary>
        public TroopsLosses Clone()
        {
            return new TroopsLosses
            {
                LossesDate = LossesDate,
                ExpirationDate = ExpirationDate,
                Losses = new Troops(Losses)
            };
        }
    }
}
