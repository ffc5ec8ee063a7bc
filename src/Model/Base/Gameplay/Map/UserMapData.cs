/*
 * Holds a user's last direct and last random teleport times, each nullable, under JSON keys l and
 * r.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Map
{
    public class UserMapData
    {
        [JsonAttribute("l")]
        public DateTime? LastTeleportationTime;

        [JsonAttribute("r")]
        public DateTime? LastRandomTeleportationTime;
    }
}
