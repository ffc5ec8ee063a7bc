/*
 * Maps a favorite-user type to an icon index: Robbery 0, Cooperation 1, Intelligence 2, Revenge 3,
 * Info 4, and -1 for any other value.
 */
using Assets.Model.Gameplay.Misc;

namespace Assets.Model.Base.Common.Misc
{
    public static class UsersHelper
    {
        public static int GetFavoriteUserIconTypeId(FavoriteUserTypeId type)
        {
            return type == FavoriteUserTypeId.Robbery
                ? 0
                : type == FavoriteUserTypeId.Cooperation
                    ? 1
                    : type == FavoriteUserTypeId.Intelligence
                        ? 2
                        : type == FavoriteUserTypeId.Revenge
                            ? 3
                            : type == FavoriteUserTypeId.Info
                                ? 4
                                : -1;
        }
    }
}
