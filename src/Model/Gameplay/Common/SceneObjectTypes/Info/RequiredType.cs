/*
 * Requirement kinds numbered 1 to 3; the default value 0 matches none.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum RequiredType
	{
		SceneObject = 1,

		Achievement,
		BlackMarketPackItem
	}
}
