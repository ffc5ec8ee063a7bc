/*
 * Two bundle asset types: GameObject is 0 and Texture2D is 1.
 */
namespace Assets.Model.Gameplay.Login
{
	public enum UnityBundleAssetTypes
	{
		GameObject,

		Texture2D
	}
}
