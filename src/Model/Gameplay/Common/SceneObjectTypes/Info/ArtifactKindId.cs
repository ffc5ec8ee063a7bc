/*
 * Artifact kinds 0 to 2; Defensive is the default.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum ArtifactKindId
    {
        Defensive = 0,
        Attacking = 1,
        Industrial = 2
    }
}
