/*
 * Holds a user's state for one achievement: its level, its read and prize flags and the prize
 * contents, each field stored under a short Json key.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Achievements
{
	public class Achievement : IUpdatable<Achievement>
	{
		[Json("i")]
		public AchievementTypeId TypeId;

		[Json("l")]
		public int Level;

		[Json("r")]
		public bool IsRead;

		[Json("a")]
		public bool IsPrizeAvailable;

		[Json("p")]
		public double GoldMoneyPrize;

		[Json("t")]
		public Troops.Troops Troops;

		[Json("e")]
		public int SkillPoints;

		[Json("s")]
		public Resources Resources;

		/// <summary>
		/// Copies every field except TypeId, so the entry keeps its identity while taking the
		/// other's state. Resources and Troops are shared by reference, not copied.
		/// </summary>
		public void Update(UserEditContext user, Achievement other)
		{
			Level = other.Level;
			IsRead = other.IsRead;
			IsPrizeAvailable = other.IsPrizeAvailable;
			GoldMoneyPrize = other.GoldMoneyPrize;
			SkillPoints = other.SkillPoints;
			Resources = other.Resources;
			Troops = other.Troops;
		}

		public int CalcHash()
		{
			// Folds the fields in by multiplying by 397 and then xoring the next field. Example:
			// TypeId 2 and Level 3 give 2*397 = 794, and 794 xor 3 = 793 before SkillPoints is
			// mixed in. A null Resources or Troops contributes 0.
			var hash = (int) TypeId;
			hash = (hash*397) ^ Level;
			hash = (hash*397) ^ SkillPoints;
			hash = (hash*397) ^ IsRead.GetHashCode();
			hash = (hash*397) ^ IsPrizeAvailable.GetHashCode();
			hash = (hash*397) ^ GoldMoneyPrize.GetHashCode();
			hash = (hash*397) ^ (Resources != null ? Resources.GetHashCode() : 0);
			hash = (hash*397) ^ (Troops != null ? Troops.GetHashCode() : 0);
			return hash;
		}
	}
}
