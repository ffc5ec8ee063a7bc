/*
 * Buys a timed mining boost for titanite, uranium or money. The constructor rejects any other
 * boost type. Validate resolves the static boost definition from the type and
 * ResourceBoostPercentage. PreEdit adds a boost starting at the current time before the base class
 * takes payment, and Undo removes it again.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyResourceMiningBoostCmd : BuyBoostCmd
    {
        private readonly BoostTypeId _boostTypeId;
        /// <summary>
        /// Resolved in Validate and then used by PreEdit and Undo.
        /// </summary>
        private ResourceMiningBoostType _boostType;

        public BuyResourceMiningBoostCmd(BoostTypeId boostTypeId, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:
                    _boostTypeId = boostTypeId;
                    break;
                default:
                    throw new ArgumentException("boostType");
            }
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            // Only TypeId is set; ObjectId stays null for the price lookup.
            input.TypeId = _boostTypeId;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            // Try to find boostType so we can know which miningBoost we should add
            _boostType = StaticData.GetResourceMiningBoostType(input.TypeId, input.ResourceBoostPercentage);

            // The lookup uses TypeId with ResourceBoostPercentage, which is -1 unless changed
            // after construction. No match rejects the purchase.
            if (_boostType == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "Could not found boost");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.ConstructionData.AddMiningBoost(user.Normalization.Time, _boostType, input.AutoRenewal);
            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user,Input input)
        {
            // Removes every boost with this type id, not only the one PreEdit added.
            user.ConstructionData.ResourceMiningBoosts.RemoveAll(b => b.TypeId == _boostType.BoostTypeId);
            base.Undo(user,input);
        }
    }
}
