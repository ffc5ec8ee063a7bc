/*
 * Cancels an ability improvement that is still within the cancellation window. Validate checks the
 * type, checks that the user owns the ability and that it is being improved, and keeps the ability
 * for the later steps, so it must run first. PreEdit saves the construction times and then either
 * removes a level-0 ability or clears its times. Edit applies the compensation from the output,
 * and Undo puts back what PreEdit changed.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    public class CancelImproveAbilityCmd : UserEditCmd<CancelImproveAbilityCmd.Input, CancelImproveAbilityCmd.Output>
    {
        /// <summary>
        /// Set by Validate and used by PreEdit and Undo.
        /// </summary>
        private Ability _ability;

        private DateTime _prevStartTime;

        private DateTime _prevFinishTime;

        public CancelImproveAbilityCmd(int abilityTypeId)
        {
            Input input = new Input();
            input.AbilityTypeId = abilityTypeId;
            this.Init("Dragon.CancelImproveAbility", input);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            AbilityType abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(input.AbilityTypeId);
            if (abilityType == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ability type");
            }
            this._ability = user.Dragon.GetAbility(input.AbilityTypeId);
            if (this._ability == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object not found");
            }
            // Rejects an ability returned by GetAbility whose type differs from the requested id.
            if (this._ability.AbilityType.Id != input.AbilityTypeId)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Invalid object type");
            }
            // A missing start time means no improvement is running, so there is nothing to cancel.
            if (!this._ability.ConstructionInfo.ConstructionStartTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityImprovementNotInProgress, "Ability improvement not in progress");
            }
            // The minutes since the start must be below the configured period; e.g. with 5
            // minutes, 4.5 elapsed passes and exactly 5 is rejected.
            double totalMinutes = (user.Normalization.Time - this._ability.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;
            if (totalMinutes >= AppModel.Settings.Features.Dragon.AbilityCancellationPerionInMinutes)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancellation period is over");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Reads the finish time's value as well, so an improvement with a start time is
            // expected to have a finish time too.
            this._prevStartTime = this._ability.ConstructionInfo.ConstructionStartTime.Value;
            this._prevFinishTime = this._ability.ConstructionInfo.ConstructionFinishTime.Value;
            // At level 0 the ability is removed from the dragon entirely; above level 0 only the
            // timing is cleared and the level is kept.
            if (this._ability.ConstructionInfo.Level == 0)
            {
                user.Dragon.RemoveAbility(this._ability);
            }
            else
            {
                this._ability.ConstructionInfo.ConstructionStartTime = default(DateTime?);
                this._ability.ConstructionInfo.ConstructionFinishTime = default(DateTime?);
            }
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Two forms of compensation come from the output: a points amount that is always
            // added, and a price-shaped compensation added as resources only when present.
            user.Dragon.Points += output.CompensationOld;
            if (output.Compensation != null)
            {
                user.Dragon.AddResources(output.Compensation);
            }
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            // Takes the same branch as PreEdit, chosen by level, and either re-adds the same
            // ability object or restores its saved times.
            if (this._ability.ConstructionInfo.Level == 0)
            {
                user.Dragon.AddAbility(this._ability);
            }
            else
            {
                this._ability.ConstructionInfo.ConstructionStartTime = new DateTime?(this._prevStartTime);
                this._ability.ConstructionInfo.ConstructionFinishTime = new DateTime?(this._prevFinishTime);
            }
            user.Dragon.OnChanged.Enqueue();
            return;
        }

        public class Input
        {
            [JsonAttribute("a")]
            public int AbilityTypeId;
        }

        /// <summary>
        /// Compensation returned for the cancel, each part under a short JSON key.
        /// </summary>
        public class Output
        {
            [JsonAttribute("c")]
            public double CompensationOld;

            [JsonAttribute("o")]
            public AbilityImprovementPrice Compensation;
        }
    }
}
