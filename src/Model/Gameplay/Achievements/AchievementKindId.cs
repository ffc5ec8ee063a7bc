namespace Assets.Model.Gameplay.Achievements
{
    /// <summary>
    /// Імена мають відповідати групам в TemplateKindId для того,
    /// щоб на клієнті можна було зіставляти ачіву з групою
    /// Battle -> AchievementsBattle group
    /// Military -> AchievementsMilitary group
    /// Peaceful -> AchievementsPeaceful group
    /// Building -> AchievementsBuildings group
    /// Gathering -> AchievementsGatheringAchievements group
    /// Resource -> AchievementsResourses group.
    /// </summary>
    public enum AchievementKindId
    {
        /// <summary>
        /// The kind names must match TemplateKindId groups, because the client pairs an achievement
        /// with a group by its name. Renaming a kind breaks that pairing.
        /// </summary>
        Battle,
        Military,
        Peaceful,
        Building,
        Gathering,
        Resource
    }
}
