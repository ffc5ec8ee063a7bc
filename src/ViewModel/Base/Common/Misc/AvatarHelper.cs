/*
 * Chooses the avatar identifier shown for a user note and maps favorite-user types to icon
 * indices.
 */
#region Using Directives

using Assets.Model;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Users.Notes;
using JetBrains.Annotations;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
    public static class AvatarHelper {
        public const string LapidusId = "edifier";
        public const string MorganaId = "enemy";
        public const string Lapidus = "[lapidus]";
        public const string Morgana = "[morgana]";
        public const string DefaultAvatar = "0";

        [NotNull]
        public static string GetAvatarString([NotNull] UserNote note) {
            // Only the two bracketed placeholder values of PhotoUrl are turned into fixed ids; any
            // other PhotoUrl is ignored and the sector avatar is used, falling back to
            // DefaultAvatar when that is null.
            if (!string.IsNullOrEmpty(note.PhotoUrl)) {
                switch (note.PhotoUrl) {
                    case Lapidus:
                        return LapidusId;
                    case Morgana:
                        return MorganaId;
                }
            }

            return note.SectorAvatar ?? DefaultAvatar;
        }

        /// <summary>
        /// Returns indices 0 to 4 in the order of the cases, and -1 for any other value.
        /// </summary>
        public static int GetFavoriteUserIconTypeId(FavoriteUserTypeId type) {
            switch (type) {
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
                default:
                    return -1;
            }
        }

    }
}
