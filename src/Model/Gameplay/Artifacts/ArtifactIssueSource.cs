/*
 * Artifact issue sources 0 to 3; Battle is the default.
 */
namespace Assets.Model.Gameplay.Artifacts
{
    public enum ArtifactIssueSource
    {
        Battle = 0,
        EarnedPoints = 1,
        Location = 2,
        AllianceAchievement = 3
    }
}
