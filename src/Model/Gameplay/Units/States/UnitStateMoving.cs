/*
 * Unit state holding departure and arrival times plus two flags, all serialized under short JSON
 * keys.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units.States
{
    public class UnitStateMoving
    {
        [Json("d")] public DateTime DepartureTime;

        [Json("a")] public DateTime ArrivalTime;

        [Json("c")] public bool Canceling;

        [Json("h")] public bool HideInBunker;
    }
}
