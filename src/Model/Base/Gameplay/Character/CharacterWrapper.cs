/*
 * Adds write access to the read-only character wrapper. SetCharacterId first creates the character
 * data if none exists, then sets its type id.
 */
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Character
{
	public class CharacterWrapper : CharacterWrapperReadOnly
	{
		public CharacterWrapper(User user)
			: base(user)
		{
		}

		public void SetCharacterId(int id)
		{
			TryInitialize();
			Character.TypeId = id;
		}

		void TryInitialize()
		{
			if (HasData) return;
			Character = new UserCharacterData();
		}
	}

}
