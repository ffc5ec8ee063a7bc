/*
 * Unit state holding a single desired departure time, serialized under key d.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStatePendingDepartureBack
    {
        [Json("d")] public DateTime DesiredDepartureTime;
    }
}
