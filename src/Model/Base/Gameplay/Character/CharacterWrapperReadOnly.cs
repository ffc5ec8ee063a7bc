/*
 * Gives read access to the character data held in a user's game data and exposes an event for
 * character changes. CharacterTypeId reports 0 when no data exists.
 */
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay;
namespace Assets.Model.Base.Gameplay.Character
{
	public abstract class CharacterWrapperReadOnly
	{
		protected UserGameData GameData;
		public UserEvent OnCharacterChanged = new UserEvent("CharacterWrapper.OnChanged");

		protected UserCharacterData Character
		{
			get { return GameData.CharacterData; }
			set { GameData.CharacterData = value; }
		}

		public bool HasData
		{
			get { return Character != null; }
		}

		public int CharacterTypeId
		{
			get { return HasData ? Character.TypeId : 0; }
		}

		public CharacterWrapperReadOnly(User user)
		{
			// GameData is fixed at construction, so every later read and write of Character goes
			// through that one object.
			GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
		}
	}

}
