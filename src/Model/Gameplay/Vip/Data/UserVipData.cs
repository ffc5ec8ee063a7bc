/*
 * Serialized VIP progress of a user: points, reached level, the active VIP period, pending point
 * additions and the days-in-series counter.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Vip.Data
{
    public class UserVipData
    {
        [Json("p")]
        public int VipPoints;

        [Json("l")]
        public int VipLevel;

        [Json("a")]
        public VipState ActiveState;

        [Json("y")]
        public int VipPointsToAdd;

        [Json("t")]
        public int VipPointsToAddNext;

        [Json("d")]
        public int DaysInSerie;
    }
}
