/*
 * Shortens an in-progress daily quest. Validate requires a quest that is in progress and in the
 * daily category, plus enough resources when paying with them. PreEdit records the deadline and
 * start time. A black market item moves both back by its boost seconds and reschedules the quest
 * notification, provided the deadline stays in the future. Resource payment, or a boost that would
 * pass the current time, leaves the times unchanged here and cancels the notification. Undo
 * restores the times and schedules the notification at the saved deadline.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyDailyBoostCmd : BuyBoostCmd
    {
        private readonly UserRef<QuestState> _dailyStateRef;

        /// <summary>
        /// Saved in PreEdit so Undo can restore them.
        /// </summary>
        private DateTime _prevFinishTime;

        private DateTime _prevStartTime;

        public BuyDailyBoostCmd(UserRef<QuestState> dailyStateRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _dailyStateRef = dailyStateRef;
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            var state = _dailyStateRef.Get(user);
            input.ObjectId = state.QuestId;
            input.TypeId = Assets.Model.Gameplay.Common.BoostTypeId.DailyQuest;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            var state = _dailyStateRef.Get(user);
            if (state == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");
            }

            var quest = user.Quests[state.QuestId];
            if (state.StateId != QuestStateId.InProgress || quest.CategoryId != QuestCategoryId.Daily)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");
            }

            if (input.BlackMarketItemId == null)
            {
                if (!user.Resources.IsEnough(input.Price))
                {
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var state = _dailyStateRef.Get(user);
            if (!state.TimeDeadline.HasValue || !state.TimeStarted.HasValue)
            {
                throw new InvalidOperationException("deadline must be not null");
            }

            _prevFinishTime = state.TimeDeadline.Value;
            _prevStartTime = state.TimeStarted.Value;

            // Example: deadline 18:00, start 12:00, boost 7200 s and now 15:00 give 16:00 and
            // 10:00. Because 16:00 is after now, both times are set. A 14400 s boost gives 14:00,
            // which is not after now, so control falls through to the cancel below.
            if (input.BlackMarketItemId != null)
            {
                var timeToCompensate = -Item.BoostData.TimeSeconds;
                var newFinishTime = state.TimeDeadline.Value.AddSeconds(timeToCompensate);
                var newStartTime = state.TimeStarted.Value.AddSeconds(timeToCompensate);
                if (newFinishTime > user.Normalization.Time)
                {
                    state.TimeDeadline = newFinishTime;
                    state.TimeStarted = newStartTime;
                    AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, newFinishTime);
                    // base.PreEdit still runs on this early return, so payment is taken on every
                    // path.
                    base.PreEdit(user, input);
                    return;
                }
            }
            AppModel.LocalNotifications.CancelDailyQuest(state.QuestId);
            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user,Input input)
        {
            var state = _dailyStateRef.Get(user);
            if (!state.TimeDeadline.HasValue)
            {
                throw new InvalidOperationException("deadline must be not null");
            }

            // Only the market path can have changed the times. When nothing moved, the saved
            // values equal the current ones, so restoring them changes nothing.
            if (input.BlackMarketItemId != null)
            {
                state.TimeDeadline = _prevFinishTime;
                state.TimeStarted = _prevStartTime;
                AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, _prevFinishTime);
                base.Undo(user, input);
                return;
            }
            // Resource payment never changed the times, so only the cancelled notification is put
            // back.
            AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, _prevFinishTime);
            base.Undo(user, input);
        }
    }
}
