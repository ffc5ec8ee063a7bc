/*
 * Records one session: when it started and its in-game time in milliseconds.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class UserSessionInfo
    {
        [Json("s")]
        public DateTime StartTime;

        [Json("t")]
        public long InGameTimeMs;
    }
}
