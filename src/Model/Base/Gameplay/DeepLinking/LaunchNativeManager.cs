/*
 * Exposes a single static launch-parameter check whose body is empty.
 */
namespace Assets.Model.Base.Gameplay.DeepLinking
{
	public static class LaunchNativeManager
	{
		public static void CheckLaunchParams()
		{
		}
	}
}
