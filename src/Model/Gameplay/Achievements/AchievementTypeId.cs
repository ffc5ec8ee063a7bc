/*
 * Lists achievement types as explicit, gapless integers from 0 to 30, so each one can be kept as a
 * number and cast back. RatingTop10, at 0, is also what default(AchievementTypeId) holds.
 */
namespace Assets.Model.Gameplay.Achievements
{
    public enum AchievementTypeId
    {
        RatingTop10 = 0,
        RatingWin = 1,
        SectorsLiberation = 2,
        ReinforcementsSent = 3,
        FunctionalBuildings = 4,
        FunctionalBuildingsUpgrade = 5,
        DecorBuildings = 6,
        DefensiveBuildings = 7,
        ResourcesMining = 8,
        MoneyMining = 9,
        TitaniteMining = 10,
        UraniumMining = 11,
        TechnologiesLearning = 12,
        TechnologiesUpgrading = 13,
        InfantryTroopsTraining = 14,
        ArmouredTroopsTraining = 15,
        ArtilleryTroopsTraining = 16,
        AerospaceTroopsTraining = 17,
        AttackingTroopsTraining = 18,
        DefensiveTroopsTraining = 19,
        SuccessfulIntelligence = 20,
        InvitedFriends = 21,
        ClanMembers = 22,
        OwnOffersAccepted = 23,
        TitaniumTreasureBoxes = 24,
        UraniumTreasureBoxes = 25,
        MoneyTreasureBoxes = 26,
        CyborgsCreated = 27,
        /// <summary>
        /// The three friend-invitation members take 28 to 30, the end of the run, apart from
        /// InvitedFriends at 21.
        /// </summary>
        InvitationSent = 28,
        FriendsRegistered = 29,
        FriendsReached15 = 30
    }
}
