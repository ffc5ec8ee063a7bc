/*
 * Serialized lists of contacts by kind, plus the extra favorite slot count; a newer copy is merged
 * in by plain replacement, and all fields are hashed into one int.
 */
using System.Collections.Generic;

using Assets.Serialization;
using Assets.Model.Gameplay.Troops;

namespace Assets.Model.Gameplay.Misc
{
	public class KnownUsersData : IUpdatable<KnownUsersData>
	{
		[Json("u")] public List<long> FriendUserIds;
		[Json("f")] public List<long> MateUserIds;
		[Json("b")] public List<long> ClanEnemyUserIds;
		[Json("k")] public List<FavoriteUser> FavoriteUsers;
		[Json("a")] public int ExtraFavoriteUsersCount;
		[Json("n")] public List<KnownUser> EnemyUserData;
        
		/// <summary>
		/// Every list is replaced by the incoming object rather than merged. The favorites event
		/// and the contacts event are both queued on every call, whether or not anything changed.
		/// </summary>
		public void Update(UserEditContext user, KnownUsersData other)
		{
			FriendUserIds = other.FriendUserIds;
			MateUserIds = other.MateUserIds;
			EnemyUserData = other.EnemyUserData;
			ClanEnemyUserIds = other.ClanEnemyUserIds;
			
			FavoriteUsers = other.FavoriteUsers;
			ExtraFavoriteUsersCount = other.ExtraFavoriteUsersCount;
			user.KnownUsers.OnFavoriteUsersChanged.Enqueue();

			user.KnownUsers.OnContactsChanged.Enqueue();
		}

		/// <summary>
		/// Starts from ExtraFavoriteUsersCount and, for each list, multiplies by 397 and XORs in
		/// the list's hash, using 0 for a null list; all six fields take part.
		/// </summary>
		public int CalcHash()
		{
			int hash = ExtraFavoriteUsersCount;
			hash = hash*397 ^ (MateUserIds != null ? UpdatableUtils.CalcHash(MateUserIds) : 0);
			hash = hash*397 ^ (EnemyUserData != null ? UpdatableUtils.CalcHash(EnemyUserData) : 0);
			hash = hash*397 ^ (ClanEnemyUserIds != null ? UpdatableUtils.CalcHash(ClanEnemyUserIds) : 0);
			hash = hash*397 ^ (FavoriteUsers != null ? UpdatableUtils.CalcHash(FavoriteUsers) : 0);
			hash = hash*397 ^ (FriendUserIds != null ? UpdatableUtils.CalcHash(FriendUserIds) : 0);
			return hash;
		}
	}
}
