/*
 * Adds a money-balance check shared by the troops boosts, and a helper that requires an object id.
 * Validate runs the base checks, then computes the sector's hourly resources at the current
 * normalization time and adds the troops' hourly resources. It rejects the boost when money per
 * hour is at or below StaticData's MinimalMoneyBalance, unless that setting is 0.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Shared check of the troops boosts: the hourly money income, troops included, must stay
    /// above the minimal money balance (0 turns the check off).
    /// </summary>
    public abstract class BuyTroopsBoostCmd : BuyBoostCmd
    {
        protected BuyTroopsBoostCmd(int? blackMarketItemId)
            : base(blackMarketItemId)
        {
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            var res = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
            res.RealPerHour.Add(NEventBase.CalculateTroopsResources(user));

            // Example: with a minimum of 100, an income of 100 per hour is rejected and 101
            // passes.
            if (StaticData.Current.MinimalMoneyBalance != 0 && res.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
                throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");

            // A currency boost must also afford its price; a market-item boost skips this check.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        protected static long RequireObjectId(Input input)
        {
            // A missing id is an error rather than a skipped step, so subclasses can pass the
            // result straight to their lookups.
            if (input.ObjectId == null)
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            return input.ObjectId.Value;
        }
    }
}
