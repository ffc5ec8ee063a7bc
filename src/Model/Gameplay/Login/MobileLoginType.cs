/*
 * Mobile login methods; None is 0, so it is the default value.
 */
namespace Assets.Model.Gameplay.Login
{
	public enum MobileLoginType
	{
		None,

		Guest,

		Facebook
	}
}
