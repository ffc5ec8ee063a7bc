/*
 * Exposes the character type and the attack and defense bonuses per troop group for a user's
 * inventory. Set fills everything once from the game data it is given. When the user id matches
 * AppModel.UserId, the context also subscribes to inventory changes and recomputes from the live
 * RawGameData on each refresh. For any other user the values stay as Set left them.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory;
using Assets.Model.Gameplay.Users.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class InventoryItemsBonusesContext : RefreshableContext
	{
		/// <summary>
		/// Written by Set and read by Subscribe, Refresh and every bonus lookup; it defaults to
		/// false, so refreshes do nothing until Set marks the current user.
		/// </summary>
		private bool _isCurrentUser;

		public readonly IntProperty CharacterType = new IntProperty();

		public readonly StringProperty NordsAttack = new StringProperty();
		public readonly StringProperty OrcsAttack = new StringProperty();
		public readonly StringProperty ElvesAttack = new StringProperty();
		public readonly StringProperty DragonsAttack = new StringProperty();

		public readonly StringProperty NordsDefense = new StringProperty();
		public readonly StringProperty OrcsDefense = new StringProperty();
		public readonly StringProperty ElvesDefense = new StringProperty();
		public readonly StringProperty DragonsDefense = new StringProperty();

		public void Set(UserGameData gameData, long userId)
		{
			// A null snapshot leaves every property and the current-user flag unchanged.
			if(gameData == null)
				return;

			_isCurrentUser = userId == AppModel.UserId;

			SetInfo(gameData);
		}

		protected override void Subscribe(Model.Gameplay.UserReadContext user)
		{
			if(!_isCurrentUser)
				return;

			Subscriber.Enable(user.Inventory.OnInventoryChanged);
		}

		protected override void Refresh(Model.Gameplay.UserReadContext user)
		{
			if(!_isCurrentUser)
				return;

			// The refresh reads RawGameData from the live user rather than the snapshot passed to
			// Set.
			SetInfo(user.RawGameData);
		}

		private void SetInfo(UserGameData gameData)
		{
			if(gameData == null)
				return;

			// TypeId is shifted to zero-based, so TypeId 1 becomes 0; a user without character
			// data gets -1.
			if(gameData.CharacterData != null)
				CharacterType.Set(gameData.CharacterData.TypeId - 1);
			else
				CharacterType.Set(-1);

			var inventoryData = gameData.InventoryData;

			// Nords map to Infantry, Orcs to Armoured, Elves to Artillery and Dragons to
			// Aerospace. The current-user flag goes to every lookup, and each group's bonus is
			// fetched once for attack and once again for defense.
			NordsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, inventoryData, _isCurrentUser).AttackBonus);
			OrcsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, inventoryData, _isCurrentUser).AttackBonus);
			ElvesAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, inventoryData, _isCurrentUser).AttackBonus);
			DragonsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, inventoryData, _isCurrentUser).AttackBonus);

			NordsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, inventoryData, _isCurrentUser).DefenseBonus);
			OrcsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, inventoryData, _isCurrentUser).DefenseBonus);
			ElvesDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, inventoryData, _isCurrentUser).DefenseBonus);
			DragonsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, inventoryData, _isCurrentUser).DefenseBonus);
		}
	}
}
