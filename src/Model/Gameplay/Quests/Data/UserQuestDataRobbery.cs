/*
 * Tracks the time of the user's first robbery today and how many robbery quests were completed.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataRobbery
    {
        [Json("r")]
        public DateTime FirstTodayRobberyTime;

        [Json("c")]
        public int RobberyQuestCompletedTimes;
    }
}
