/*
 * Holds per-user progress through first-deposit quests: completed quest ids, the next
 * aggressive-quest time, first-given times for two groups, the last group and prototype given, and
 * a deposit count.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;
namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataFirstDeposit
    {
        [Json("c")]
        public List<int> CompletedQuestIds;

        [Json("d")] 
        public DateTime? NextAggressiveDepositQuestTime;

        [Json("f")]
        public DateTime? FirstQuestGivenInGroup1Time;

        [Json("s")]
        public DateTime? FirstQuestGivenInGroup2Time;

        [Json("g")]
        public int LastGroupId;

        [Json("l")]
        public int LastGivenPrototypeId;

        [Json("n")]
        public int CurrentDepositCount;
    }
}
