/*
 * Administrative chat message kinds grouped by tens: alliance relation events at 1 to 4, tower
 * events at 10 and 11, the achievement event at 20, and the rest at 30 to 35.
 */
namespace Assets.Model.Gameplay.Chat.Data
{
    public enum AdministrativeChatMessageType
    {
        EnemyRequestAccepted = 1,
        WarRequestAccepted = 2,
        WarRequestDeclined = 3,
        WarCanceled = 4,
        TowerOccuppied = 10,
        TowerUpgraded = 11,
        AllianceAchivementReceived = 20,
        WeeklyRatingUpdated = 30,
        ResourceMinesAdded = 31,
        ArtifactMinesAdded = 32,
        UserMessage = 33,
        TowersAdded = 34,
        PvpRatingWinner = 35
    }
}
