/*
 * Speeds up a dragon ability that is in progress. It is paid either with resources at the instant
 * price or with one black market item, which shortens the ability by that item's boost seconds.
 * Validate checks the dragon feature flags and requires the ability to have both a start and a
 * finish time. PreEdit saves those times, moves them, keeps the ability's local notification in
 * step, and only then lets the base class take payment. Undo puts the saved times back and clears
 * the notification.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyAbilityBoostCmd : BuyBoostCmd
    {
        /// <summary>
        /// Saved in PreEdit so Undo can restore the exact earlier times; they hold nothing useful
        /// before PreEdit has run.
        /// </summary>
        private DateTime _prevStartTime;
        private DateTime _prevFinishTime;
        private readonly UserRef<Ability> _abilityRef;

        public BuyAbilityBoostCmd(UserRef<Ability> ability, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _abilityRef = ability;
        }

        /// <summary>
        /// Reports the ability's TypeId as the boosted object, so the base Validate can look up the
        /// instant price for it.
        /// </summary>
        protected override void FillInput(UserReadContext user, Input input)
        {
            var ability = _abilityRef.Get(user);
            input.ObjectId = ability.TypeId;
            input.TypeId = Assets.Model.Gameplay.Common.BoostTypeId.InstantDragonAbility;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            if (!AppModel.Settings.Features.Dragon.Enabled)
            {
                throw new ClientLogicException(ErrorCode.Dragon_Disabled, "Dragon functionality is disabled");
            }

            if (!AppModel.Settings.Features.Dragon.AbilityInstantEnabled)
            {
                throw new ClientLogicException(ErrorCode.Dragon_Disabled, "Instant ability disabled");
            }

            var ability = _abilityRef.Get(user);
            // PreEdit reads both times with .Value, so this check is what stops it failing on a
            // missing time.
            if (!ability.ConstructionInfo.ConstructionStartTime.HasValue || !ability.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityInstantIsNotInProgress, "Ability instant is not in progress");
            }

            // Only the resource path needs a balance check; base.Validate filled in the price just
            // above.
            if (input.BlackMarketItemId == null)
            {
                if (!user.Resources.IsEnough(input.Price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var ability = _abilityRef.Get(user);

            _prevStartTime = ability.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = ability.ConstructionInfo.ConstructionFinishTime.Value;

            if (input.BlackMarketItemId == null)
            {
                // Paying with resources finishes the ability at once: the finish time becomes the
                // current normalized time and the pending notification is dropped.
                ability.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                CancelLocalNotification(ability);
            }
            else
            {
                // Example: finish 12:00, start 11:00, boost 1800 s and now 11:10 give 11:30, which
                // is after now, so both times move back 30 minutes and a notification is set for
                // 11:30. With a 3600 s boost the result is 11:00, which is not after now, so the
                // ability finishes now.
                var newFinishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                if (newFinishTime <= user.Normalization.Time)
                {
                    ability.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(ability);
                }
                else
                {
                    ability.ConstructionInfo.ConstructionFinishTime = newFinishTime;
                    // The start time moves by the same amount, so the total duration stays the
                    // same.
                    ability.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                    ScheduleLocalNotification(ability);
                }

             }

            // True only when the ability finishes at once; a partial market boost leaves time remaining.
            ability.ConstructionInfo.InstantFinish = ability.ConstructionInfo.ConstructionFinishTime <= user.Normalization.Time;

            // Runs last so the base acceleration, worker and buying updates see the new times.
            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var ability = _abilityRef.Get(user);

            ability.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            ability.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            ability.ConstructionInfo.InstantFinish = false;
            CancelLocalNotification(ability);

            base.Undo(user, input);
        }

        /// <summary>
        /// Does nothing when there is no finish time. Otherwise it schedules by the ability TypeId,
        /// which is also the key CancelLocalNotification uses.
        /// </summary>
        private void ScheduleLocalNotification(Ability ability)
        {
            if (!ability.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }

            var finishTime = ability.ConstructionInfo.ConstructionFinishTime.Value;
            AppModel.LocalNotifications.ScheduleAbility(ability.TypeId, finishTime);
        }

        private void CancelLocalNotification(Ability ability)
        {
            AppModel.LocalNotifications.CancelAbility(ability.TypeId);
        }

    }
}
