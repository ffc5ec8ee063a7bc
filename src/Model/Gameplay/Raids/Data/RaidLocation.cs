using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;
using System;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Raids.Data
{
	/// <summary>
	/// A raid location synced from the server; Update raises LocationChanged only when the closed,
	/// attacked, strength or ALost fields change.
	/// </summary>
	public class RaidLocation : INote, IUpdatable<RaidLocation>
	{
		[Json("t")] 
		public RaidLocationTypeId TypeId;

		[Json("i")]
		public long Id { get; set; }

		[Json("a")]
		public DateTime TimeAdded;

		[Json("f")]
		public bool Closed;

		[Json("m")]
		public MapPos MapPos;

		[Json("l")]
		public int Level;

		[Json("s")]
		public int Strength;

		[Json("o")]
		public long ALost;
	    
	    [Json("c")] 
        public int Attacked;

        [Json("r")]
        public RaidLocationStoryInfo StoryInfo;

		/// <summary>
		/// Gets RaidLocationType
		/// </summary>
		public bool IsStoryLocation
		{
			get { return StoryInfo != null; }
		}

		public RaidLocationType Type
		{
			get { return StaticData.GetRaidLocationType(TypeId); }
		}

		public RaidLocationKindId KindId
		{
			get { return Type.KindId; }
		}

		/// <summary>
		/// The other assigned fields replace the current values without raising a change event.
		/// </summary>
		public void Update(UserEditContext user, RaidLocation other)
		{
			TypeId = other.TypeId;
			TimeAdded = other.TimeAdded;
			MapPos = other.MapPos;
			Level = other.Level;
		    StoryInfo = other.StoryInfo;

			bool changed = false;
			changed |= UpdatableUtils.Update(ref Closed, other.Closed);
            changed |= UpdatableUtils.Update(ref Attacked, other.Attacked);
			changed |= UpdatableUtils.Update(ref Strength, other.Strength);
			changed |= UpdatableUtils.Update(ref ALost, other.ALost);

			if (changed)
				user.Raids.LocationChanged.Enqueue(this);
		}

		/// <summary>
		/// Combines the fields as hash * 397 ^ field, starting from Level. For example, Level 2 and
		/// Strength 5 give 2*397 ^ 5 = 794 ^ 5 = 799.
		/// </summary>
		public int CalcHash()
		{
			int hash = Level;
			hash = hash * 397 ^ Strength;
            hash = hash * 397 ^ Attacked;
			hash = hash * 397 ^ (int)TypeId;
			hash = hash * 397 ^ Id.GetHashCode();
			hash = hash * 397 ^ ALost.GetHashCode();
			hash = hash * 397 ^ Closed.GetHashCode();
			hash = hash * 397 ^ TimeAdded.GetHashCode();
			hash = hash * 397 ^ (MapPos != null ? MapPos.GetHashCode() : 0);
            hash = hash * 397 ^ (StoryInfo != null ? StoryInfo.StoryId * 397 ^ StoryInfo.StepId : 0);

			return hash;
		}
	}
}
