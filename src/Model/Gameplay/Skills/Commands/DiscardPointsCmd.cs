/*
 * Spends resources to take levels back from skills and return those points to the free skill pool,
 * and supports undo. Validate computes and stores the price that PreEdit charges, so Validate must
 * run first. Edit then reconciles against the price the server reports, and Undo reverses every
 * PreEdit step using the same stored price.
 */
using System.Collections.Generic;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Skills.Commands
{
    public class DiscardPointsCmd : UserEditCmd<DiscardPointsCmd.Input, DiscardPointsCmd.Output>
    {
        /// <summary>
        /// Set in Validate and reused by PreEdit, Edit and Undo, so all of them charge or refund
        /// the same amount.
        /// </summary>
        private Resources _price;

        public DiscardPointsCmd(Dictionary<int, int> pointsBySkillTypeId)
        {
            EventCategory = EventCategory.Skills;
            Init("DiscardPoints", new Input {PointsBySkillTypeId = pointsBySkillTypeId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _price = user.Skills.GetDiscardPrice();
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                    "Not enough resources to pay for points discard");
            }

            ValidatePoints(user, input);
        }

        /// <summary>
        /// The points must name skills that exist, are not improving and have that many levels.
        /// </summary>
        internal static void ValidatePoints(UserReadContext user, Input input)
        {
            // Basic validation
            if (input.PointsBySkillTypeId.Count == 0)
            {
                throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard,
                    "Empty discard list sent");
            }

            foreach (var pair in input.PointsBySkillTypeId)
            {
                if (pair.Value <= 0)
                {
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard,
                        "Zero or negative points to discard sent");
                }

                // A null skill is rejected before its construction info is read.
                Skill skill = user.Skills[pair.Key];
                if (skill == null)
                {
                    throw new ClientLogicException(ErrorCode.Skill_SkillNotFound, string.Format("Skill {0} not found", pair.Key));
                }
                // Any start time that is set means the skill is being improved, whatever its
                // progress.
                if (skill.ConstructionInfo.ConstructionStartTime != null)
                {
                    throw new ClientLogicException(ErrorCode.Skill_CouldNotDiscardPointsFromImprovingSkill,
                        "Could not discard points from improving skill");
                }
                // Example: a skill at level 3 accepts 1 to 3 points and rejects 4, so no level can
                // drop below zero.
                if (pair.Value <= 0 || skill.ConstructionInfo.Level < pair.Value)
                {
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, 
                        "Wrong points amount to discard passed");
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            DiscardLevels(user, input, 1);
            // Charged after validation confirmed the balance covers this same price.
            user.Resources.Substract(_price);
            user.Skills.PointDiscardsCount++;

            // Recomputed at the normalization time once levels have changed; Undo does the same
            // after restoring them.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // When the server's price differs, the difference between the charged price and the
            // server's price is added back to the user's resources.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // A sign of -1 raises each level again and takes the points back out of the free pool.
            DiscardLevels(user, input, -1);
            user.Resources.Add(_price);
            user.Skills.PointDiscardsCount--;

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
        }

        /// <summary>
        /// Each skill's level drops by the points taken, and the points return to the free pool;
        /// a sign of -1 gives them back.
        /// </summary>
        internal static void DiscardLevels(UserEditContext user, Input input, int sign)
        {
            int discardPoints = 0;
            foreach (var pair in input.PointsBySkillTypeId)
            {
                Skill skill = user.Skills[pair.Key];
                // Example with sign 1 and {5: 2, 7: 1}: skill 5 loses 2 levels, skill 7 loses 1,
                // and Points grows by 3.
                skill.ConstructionInfo.Level -= sign * pair.Value;
                discardPoints += pair.Value;
            }

            user.Skills.Points += sign * discardPoints;
        }

        public class Input
        {
            [Json("i")]
            public Dictionary<int, int> PointsBySkillTypeId;
        }

        public class Output
        {
            [Json("p")]
            public Resources Price;
        }
    }
}
