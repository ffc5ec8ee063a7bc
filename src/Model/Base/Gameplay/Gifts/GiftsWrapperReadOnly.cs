using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Gifts
{
    /// <summary>
    /// Read side of the user's gift-code state.
    /// </summary>
    public class GiftsWrapperReadOnly
    {
        private readonly UserGameData _gameData;

        public GiftsWrapperReadOnly(User user)
        {
            _gameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Null when gift codes are not blocked.
        /// </summary>
        public DateTime? BlockedTo
        {
            get { return _gameData.GiftData != null ? _gameData.GiftData.BlockedTo : null; }
        }
    }
}
