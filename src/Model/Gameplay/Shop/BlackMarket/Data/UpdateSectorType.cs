/*
 * Sector update kinds: Rename 1 and SetAvatar 2; 0 matches none.
 */
namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
	public enum UpdateSectorType
	{
		Rename = 1,

		SetAvatar
	}
}
