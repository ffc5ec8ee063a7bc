/*
 * Serializable definition of a trigger pack: two user prizes and a gold-money price, cached by
 * TriggerPackId in TriggerManager and looked up from promotions.
 */
using Assets.Serialization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Triggers.Data
{
    public class TriggerPack
    {
        [Json("r")]
        public int PricePackId;
        [Json("p")]
        public int TriggerPackId;
        [Json("t")]
        public UserPrize PrimaryUserPrize;
        [Json("z")]
        public UserPrize SecondaryUserPrize;
        [Json("g")]
        public long GoldMoneyPrice;
    }
}
