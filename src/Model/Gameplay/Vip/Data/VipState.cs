/*
 * One VIP activation period: its start and end, the activating item id and the continuation flag.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Vip.Data
{
    public class VipState
    {
        [Json("s")]
        public DateTime StartTime;

        [Json("e")]
        public DateTime EndTime;
        [Json("a")]
        public int ActivatorId;

        [Json("c")]
        public bool Continue;
    }
}
