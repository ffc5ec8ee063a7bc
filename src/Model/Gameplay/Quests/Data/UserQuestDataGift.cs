/*
 * Holds per-user gift quest state: processed prototype and gift ids, the last birthday time, a
 * minigame user id, bonuses from an achievements recount, a join-group flag, and the last
 * returned-player quest prototype and time.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataGift
    {
        [Json("p")]
        public List<int> ProcessedPrototypeIds;

        [Json("g")]
        public List<int> ProcessedGiftIds;

        [Json("b")]
        public DateTime? LastBirthdayTime;

        [Json("m")]
        public string MailruMinigameUserId;

        [Json("a")]
        public QuestBonuses AchievementsRecountBonuses;

        [Json("j")]
        public bool CompletedJoinGroupQuest;

        [Json("l2")]
        public int? LastReturnedPlayerQuestPrototypeId;

        [Json("t2")]
        public DateTime? LastReturnedPlayerQuestTime;
    }
}
