using System;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.SessionChest
{
	/// <summary>
	/// Read-only view of the session chest in the user's game data. NextChestFinishTime reads the
	/// data directly, so check HasData first.
	/// </summary>
	public class SessionChestWrapperReadOnly
	{
		protected UserGameData GameData;
		public UserEvent ChestChanged = new UserEvent("SessionChestWrapper.ChestChanged");

		public SessionChestWrapperReadOnly(User user)
		{
			GameData = user.GameData.MustBeUpdatable();
		}

		public bool HasData
		{
			get { return GameData.SessionChestData != null; }
		}

		public DateTime NextChestFinishTime
		{
			get { return GameData.SessionChestData.NextChestFinishTime; }
		}
	}
}
