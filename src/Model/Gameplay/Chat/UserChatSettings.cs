/*
 * Per-user switches for which kinds of administrative chat messages appear, one set for the
 * alliance room and one for the radio room, as read by ChatManager.IsShow. Clone makes a
 * field-by-field copy, so the chat refresh can keep a snapshot after the user data is released.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Chat
{
    public class UserChatSettings : ICloneable
    {
        [Json("ad")] public bool AllianceDiplomaticRelations;
        [Json("at")] public bool AllianceTowerActions;
        [Json("ac")] public bool AllianceAchievements;
        [Json("ar")] public bool AllianceWeeklyRatings;
        [Json("am")] public bool AllianceMinesAdded;
        [Json("aa")] public bool AllianceTowersAdded;

        [Json("rd")] public bool RadioDiplomaticRelations;
        [Json("rt")] public bool RadioTowerActions;
        [Json("rc")] public bool RadioAchievements;
        [Json("rr")] public bool RadioWeeklyRatings;
        [Json("rm")] public bool RadioMinesAdded;
        [Json("ra")] public bool RadioTowersAdded;

        /// <summary>
        /// Forwards to the typed Clone, which copies all twelve flags by hand; a new flag must be
        /// added there too, or clones will lose it.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public UserChatSettings Clone()
        {
            return new UserChatSettings
            {
                AllianceDiplomaticRelations = AllianceDiplomaticRelations,
                AllianceTowerActions = AllianceTowerActions,
                AllianceAchievements = AllianceAchievements,
                AllianceWeeklyRatings = AllianceWeeklyRatings,
                AllianceMinesAdded = AllianceMinesAdded,
                AllianceTowersAdded = AllianceTowersAdded,

                RadioDiplomaticRelations = RadioDiplomaticRelations,
                RadioTowerActions = RadioTowerActions,
                RadioAchievements = RadioAchievements,
                RadioWeeklyRatings = RadioWeeklyRatings,
                RadioMinesAdded = RadioMinesAdded,
                RadioTowersAdded = RadioTowersAdded
            };
        }
    }
}
