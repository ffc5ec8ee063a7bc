using System;
using Assets.Model.Gameplay;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.SessionChest.Data
{
	/// <summary>
	/// The session chest the user is earning: the time it is ready. The "f" key is this build's
	/// choice (no copy holds it).
	/// </summary>
	public class UserSessionChestData : IUpdatable<UserSessionChestData>
	{
		[Json("f")]
		public DateTime NextChestFinishTime;

		public void Update(UserEditContext user, UserSessionChestData other)
		{
			NextChestFinishTime = other.NextChestFinishTime;
			user.SessionChest.ChestChanged.Enqueue();
		}

		public int CalcHash()
		{
			return NextChestFinishTime.GetHashCode();
		}
	}
}
