/*
 * Spends one skill points discard item from the user's black market stock to refund skill points
 * by skill type id, reusing DiscardPointsCmd's input, point checks and level change. Validate runs
 * the checks before PreEdit edits the user, and Undo reverses each PreEdit step: levels go back,
 * the item is returned and the discard count is lowered.
 */
using System.Collections.Generic;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Skills.Commands
{
    /// <summary>
    /// Refunds spent skill points for one skill points discard item instead of a price.
    /// </summary>
    public class DiscardPointsByItemCmd : UserEditCmd<DiscardPointsCmd.Input, Void>
    {
        public DiscardPointsByItemCmd(Dictionary<int, int> pointsBySkillTypeId)
        {
            EventCategory = EventCategory.Skills;
            Init("DiscardPointsByItem", new DiscardPointsCmd.Input {PointsBySkillTypeId = pointsBySkillTypeId});
        }

        /// <summary>
        /// Fails with ObjectNotFound when the user holds no discard item, before the points
        /// themselves are checked.
        /// </summary>
        protected override void Validate(UserReadContext user, DiscardPointsCmd.Input input)
        {
            if (!user.BlackMarket.HasItems(BlackMarketItemId.SkillPointsDiscard))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "No item to discard points");
            }

            DiscardPointsCmd.ValidatePoints(user, input);
        }

        protected override void PreEdit(UserEditContext user, DiscardPointsCmd.Input input)
        {
            // The last argument gives the direction: 1 here and -1 in Undo, with the same input.
            DiscardPointsCmd.DiscardLevels(user, input, 1);
            user.BlackMarket.RemoveItems((int)BlackMarketItemId.SkillPointsDiscard);
            user.Skills.PointDiscardsCount++;
            // Acceleration is recomputed at the user's normalization time after the changes above;
            // Undo does the same after reversing them.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        protected override void Undo(UserEditContext user, DiscardPointsCmd.Input input)
        {
            DiscardPointsCmd.DiscardLevels(user, input, -1);
            user.BlackMarket.AddItems((int)BlackMarketItemId.SkillPointsDiscard);
            user.Skills.PointDiscardsCount--;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }
    }
}
