using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers
{
	/// <summary>
	/// One defender slot of a tower: who holds it and whether its price has been paid.
	/// </summary>
	public partial class TowerUnitSlot
	{
		// The keys are this build's choice (no copy holds them).
		[Json("i")] public int SlotId;
		[Json("u")] public long? UserId;
		[Json("b")] public bool Bought;
	}

	/// <summary>
	/// Static description of a tower defender slot; a slot with no price is free.
	/// </summary>
	public class TowerUnitSlotInfo
	{
		[Json("i")] public int Id;
		[Json("p")] public Common.Resources Price;

		public bool IsPayFree()
		{
			return Price == null || Price.IsEmpty();
		}

		public bool IsPaid()
		{
			return !IsPayFree();
		}
	}
}
