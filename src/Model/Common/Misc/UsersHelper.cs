/*
 * Maps each favorite-user type to an icon index from 0 to 4; any value outside the five listed
 * cases gives -1.
 */
using Assets.Model.Gameplay.Misc;

namespace Assets.Model.Common.Misc
{
	public static class UsersHelper
	{
		public static int GetFavoriteUserIconTypeId(FavoriteUserTypeId type)
		{
			switch (type)
			{
				case FavoriteUserTypeId.Robbery:
					return 0;
				case FavoriteUserTypeId.Cooperation:
					return 1;
				case FavoriteUserTypeId.Intelligence:
					return 2;
				case FavoriteUserTypeId.Revenge:
					return 3;
				case FavoriteUserTypeId.Info:
					return 4;
			}

			return -1;
		}
	}
}
