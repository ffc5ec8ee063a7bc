/*
 * Resurrects troops through the shared resurrection base command, pointing it at the user's
 * free-loss lists (FreeLosses to read, RawFreeLosses to read and replace) and adding no price
 * check or charge of its own.
 */
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyFreeResurrectionCmd : ResurrectionCmd
    {
        public BuyFreeResurrectionCmd(Troops.Troops troops) : base("BuyFreeResurrection", troops)
        {
        }

        protected override List<Troops.TroopsLosses> GetLosses(UserReadContext user)
        {
            return user.Troops.FreeLosses;
        }

        protected override List<Troops.TroopsLosses> GetRawLosses(UserReadContext user)
        {
            return user.Troops.RawFreeLosses;
        }

        protected override void SetRawLosses(UserEditContext user, List<Troops.TroopsLosses> losses)
        {
            user.Troops.RawFreeLosses = losses;
        }
    }
}
