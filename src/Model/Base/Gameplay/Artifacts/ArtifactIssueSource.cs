namespace Assets.Model.Base.Gameplay.Artifacts
{
    /// <summary>
    /// Contains all posible artifact issue sources.
    /// </summary>
    public enum ArtifactIssueSource
    {
        /// <summary>
        /// 0 Artifact, which won at battle.
        /// </summary>
        Battle = 0,

        /// <summary>
        /// 1 Artifact, which issued for kingdom points.
        /// </summary>
        EarnedPoints = 1,

        /// <summary>
        /// 2 Artifact, which won at the location.
        /// </summary>
        Location = 2,

        /// <summary>
        /// 3 Artifact, which issued for a completed alliance achievement.
        /// </summary>
        AllianceAchievement = 3
    }
}
