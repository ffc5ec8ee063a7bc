/*
 * Storage places 0 to 2; None is -1, so the default value 0 is Active.
 */
namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
	public enum ArtifactStorageId
	{
		None = -1,

		Active,

		TemporaryStorage,

		Storage
	}
}
