/*
 * Shop tabs; DefensiveBuildings is 2, so value 1 has no name.
 */
namespace Assets.Model.Gameplay.Users
{
    public enum ShopTab
    {
        RegularBuildings,
        DefensiveBuildings=2
    }
}
