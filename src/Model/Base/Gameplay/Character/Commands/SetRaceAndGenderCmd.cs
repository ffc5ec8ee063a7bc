/*
 * Changes the user's character type as an undoable edit command. Validate checks the static data,
 * the price and that the user holds black market item 902. PreEdit saves the previous id, charges
 * the price, removes that item, sets the new id, updates the user note and raises the change
 * event. Undo reverses these steps using the saved values. PreEdit and Undo read _characterInfo,
 * which only Validate sets, so Validate must run first on the same instance.
 */
using System.Security.Cryptography;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Character.Commands
{
	public class SetRaceAndGenderCmd : UserEditCmd<int, Void>
	{
		/// <summary>
		/// Values saved during PreEdit so that Undo can restore the previous state.
		/// </summary>
		int _previousCharacterId;
		Static.Data.CharacterInfo _characterInfo;
		UserBmiData _removedItem;

		public SetRaceAndGenderCmd(int characterId)
		{
			Init("SetRaceAndGender", characterId);
		}

		protected override void Validate(UserReadContext user, int input)
		{
			if (StaticData.Current.CharacterData == null)
				throw new ClientLogicException("Static character data is null");
			_characterInfo = StaticData.Current.CharacterData.Get(input);
			if (_characterInfo == null)
				throw new ClientLogicException("Character with given type id does not exist!");
			// A null Price means the character is free, so the resource check is skipped.
			if (_characterInfo.Price != null && !user.Resources.IsEnough(_characterInfo.Price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
			if (!user.BlackMarket.HasItems((BlackMarketItemId)902))
				throw new ClientLogicException(ErrorCode.Sector_NoItemToSelectCharacter, "User doesn't have item to change character");
		}

		protected override void PreEdit(UserEditContext user, int input)
		{
			_previousCharacterId = user.Character.CharacterTypeId;
			if (_characterInfo.Price != null)
				user.Resources.Substract(_characterInfo.Price);
			// The removed item is kept so that Undo can add the same item back.
			_removedItem = user.BlackMarket.RemoveActiveItem((BlackMarketItemId)902);
			user.Character.SetCharacterId(input);
			UpdateNote(user, input);
			user.Character.OnCharacterChanged.Enqueue();
		}

		protected override void Edit(UserEditContext user, int input, Void output)
		{
			user.Notifications.CharacterChanged();
		}

		/// <summary>
		/// On a full user refresh, only the note is brought in line with the new id.
		/// </summary>
		protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
		{
			UpdateNote(user, input);
		}

		protected override void Undo(UserEditContext user, int input)
		{
			if (_characterInfo.Price != null)
				user.Resources.Add(_characterInfo.Price);
			user.BlackMarket.AddItem(_removedItem);
			user.Character.SetCharacterId(_previousCharacterId);
			UpdateNote(user, _previousCharacterId);
			user.Character.OnCharacterChanged.Enqueue();
			return;
		}

		static void UpdateNote(UserReadContext user, int characterTypeId)
		{
			AppModel.UserNotes.Update(user.Id, characterTypeId);
		}
	}

}
