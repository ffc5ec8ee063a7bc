/*
 * Favorite user types 1 to 8, Removed as -1, and None declared last as 0.
 */
namespace Assets.Model.Gameplay.Misc
{
	public enum FavoriteUserTypeId
	{
		Removed = -1,

		Robbery = 1,

		Occupation,

		Intelligence,

		Clan,

		Help,

		Revenge,

		Cooperation,

		Info,

		None = 0
	}
}
