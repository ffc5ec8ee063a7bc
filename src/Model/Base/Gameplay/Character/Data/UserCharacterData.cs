/*
 * Stores the user's character type id. CalcHash returns the id times 397, so id 3 hashes to 1191.
 */
using Json = Assets.Serialization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Character.Data
{
	public class UserCharacterData : IUpdatable<UserCharacterData>
	{
		[Json.JsonAttribute("r")]
		public int TypeId;

		public UserCharacterData()
		{
		}

		public void Update(UserEditContext user, UserCharacterData other)
		{
			TypeId = other.TypeId;
		}

		public int CalcHash()
		{
			return TypeId * 397;
		}
	}
}
