/*
 * Four bundle groups numbered 0 to 3; Standard is the default value.
 */
namespace Assets.Model.Gameplay.Login
{
	public enum UnityBundleGroupId
	{
		Standard,

		Animation,

		Sound,

		News
	}
}
