using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System;
using System.Collections.Generic;
using Assets.Model.Common.Logging;

namespace Assets.Model.Gameplay.Raids.Data
{
	/// <summary>
	/// Per-user raid state synced from the server.
	/// </summary>
	public class UserRaidData : IUpdatable<UserRaidData>
	{
		[Json("i")]
		public long NextLocationId;
		
		[Json("l")]
		public List<RaidLocation> Locations;
		
		[Json("d")]
		public DateTime TodayTime;
		
		[Json("a")]
		public int TodayAddedLocations;

		[Json("f")]
		public int StartAddedLocations;

		[Json("m")]
		public int MaxWonLevel;

		[Json("t")]
		public long RBonus;

		[Json("w")]
		public RaidLocationTypeId LastWonLocationTypeId;

		[Json("r")]
		public bool SkipLocationReports;

        [Json("s")]
        public UserRaidStoryData StoryData;

		/// <summary>
		/// Scalar fields are copied over. Locations and StoryData are merged into the existing
		/// objects.
		/// </summary>
		public void Update(UserEditContext user, UserRaidData other)
		{
			NextLocationId = other.NextLocationId;
			TodayTime = other.TodayTime;
			TodayAddedLocations = other.TodayAddedLocations;
			MaxWonLevel = other.MaxWonLevel;
			RBonus = other.RBonus;
			LastWonLocationTypeId = other.LastWonLocationTypeId;
			SkipLocationReports = other.SkipLocationReports;
			StartAddedLocations = other.StartAddedLocations;

			// Locations are matched by Id; added or removed entries raise LocationsChanged.
			UpdatableUtils.Update(
				user,
				ref Locations, other.Locations,
				(t, o) => t.Id == o.Id,
				(u, l) => u.Raids.LocationsChanged.Enqueue(),
				(u, l) => u.Raids.LocationsChanged.Enqueue());

		    UpdatableUtils.Update(user, ref StoryData, other.StoryData);
		}

		/// <summary>
		/// Each step multiplies by 397 and XORs in the next field, with int overflow wrapping.
		/// MaxWonLevel 2 and TodayAddedLocations 1 give 794 ^ 1 = 795 after two steps. Reordering
		/// the steps changes the hash for the same data.
		/// </summary>
		public int CalcHash()
		{
			int hash = MaxWonLevel;
			hash = hash * 397 ^ TodayAddedLocations;
			hash = hash * 397 ^ RBonus.GetHashCode();
			hash = hash * 397 ^ TodayTime.GetHashCode();
			hash = hash * 397 ^ NextLocationId.GetHashCode();
			hash = hash * 397 ^ SkipLocationReports.GetHashCode();
			// The enum's int value is used.
			hash = hash * 397 ^ (int)LastWonLocationTypeId;
			hash = hash * 397 ^ StartAddedLocations;
			// A null list or story data adds 0 to the hash.
			hash = hash * 397 ^ (Locations != null ? UpdatableUtils.CalcHash(Locations) : 0);
		    hash = hash * 397 ^ (StoryData != null ? StoryData.CalcHash() : 0);

			return hash;
		}
	}
}
