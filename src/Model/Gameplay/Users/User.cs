/*
 * Holds a user's id, social data and game data, set once in the constructor and serialized under
 * the short JSON keys i, s and g.
 */
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users
{
    public class User
    {
        [Json("i")]
        public long Id { get; private set; }

        [Json("s")]
        public UserSocialData SocialData { get; private set; }

        [Json("g")]
        public UserGameData GameData { get; private set; }

        public User(long id, UserSocialData socialData, UserGameData gameData)
        {
            Id = id;
            SocialData = socialData;
            GameData = gameData;
        }
    }
}
