/*
 * Unit state holding an optional arrival date, which may be null.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStatePendingArrival
    {
        [Json("a")] public DateTime? ArrivalDate;
    }
}
