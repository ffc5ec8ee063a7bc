/*
 * Troop order codes; All and None are both -1 and so compare equal.
 */
namespace Assets.Model.Gameplay.Troops
{
    public enum TroopsOrderId
    {
        All = -1,
        None = -1,

        Attack = 1,
        Robbery = 2,
        Occupation = 3,
        Intelligence = 4,
        Reinforcement = 5,
        Bunker = 7,
        Return = 9,
        /// <summary>
        /// Implicit values resume here: TransferResources is 10, up to ColonyGunFire at 16.
        /// </summary>
        TransferResources,
        Raid,
        NotAVirus,
        MergeRaids,
        FromBunker,
        Delivery,
        ColonyGunFire
    }
}
