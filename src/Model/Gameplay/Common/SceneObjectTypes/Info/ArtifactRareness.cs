/*
 * Artifact rareness levels 0 to 3; Regular is the default.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum ArtifactRareness
    {
        Regular = 0,
        Rare = 1,
        Unique = 2,
        Set = 3
    }
}
