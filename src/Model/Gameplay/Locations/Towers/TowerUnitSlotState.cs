using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Locations.Towers
{
	public partial class TowerUnitSlot
	{
		/// <summary>
		/// Empty and usable without paying: a slot that costs nothing or whose price is paid.
		/// </summary>
		public bool IsFree()
		{
			if (UserId != null)
				return false;
			if (Bought)
				return true;
			var info = StaticData.Current.TowerData.GetUnitSlotById(SlotId);
			return info != null && info.IsPayFree();
		}
	}
}
