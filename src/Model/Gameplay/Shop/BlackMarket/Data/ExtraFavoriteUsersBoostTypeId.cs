/*
 * One boost type, BoostValue1 as 1; the default value 0 matches none.
 */
namespace Assets.Model.Gameplay.Shop.BlackMarket.Data
{
	public enum ExtraFavoriteUsersBoostTypeId
	{
		BoostValue1 = 1
	}
}
