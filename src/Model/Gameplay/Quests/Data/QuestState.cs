/*
 * Tracks one user's progress on one quest and merges newer state into the existing object. Update
 * copies the incoming StateId, times, bonuses, completions, discounts, selectable bonuses, window
 * flag, first-deposit deadline and hide time. It keeps QuestId, PrototypeId, IsRead, IsForced and
 * the two JsonSkip fields as they were. When the state id changed, Update may raise a completion
 * notification, reports the tutorial finish for one prototype, and queues the state on
 * QuestStateChanged. CalcHash folds most of these fields into one int.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Serialization;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class QuestState : IUpdatable<QuestState>
    {
        [Json("l")]
        public int QuestId;

        [Json("i")]
        public int PrototypeId;

        [Json("r")]
        public bool IsRead;

        [Json("f")]
        public bool IsForced;

        [Json("s")]
        public QuestStateId StateId;

        [Json("a")]
        public DateTime TimeOpened;

        [Json("z")]
        public DateTime? TimeWindowOpened;

        [Json("t")]
        public DateTime? TimeStarted;

        [Json("d")]
        public DateTime? TimeDeadline;

        [Json("c")]
        public List<QuestCompletion> Completions;

        [Json("di")]
        public List<QuestDepositDiscount> DiscountItems;

        [Json("b")]
        public QuestBonuses Bonuses;

        [Json("sb")]
        public List<SelectableBonusSlot> SelectableBonuses;

        [Json("w")]
        public bool IsWindowOpened;

        /// <summary>
        /// A first-deposit offer runs until this time; null means no limit.
        /// </summary>
        [Json("fd")]
        public DateTime? FirstDepositDeadline;

        /// <summary>
        /// A skipped quest stays hidden until this time.
        /// </summary>
        [Json("hu")]
        public DateTime? HideUntil;

        [JsonSkip]
        public DateTime? LastStartedTime;

        [JsonSkip]
        public int Attempts;

        public void Update(UserEditContext user, QuestState other)
        {
            // StateId is passed by ref, and the returned flag decides whether the state-change
            // block below runs.
            bool stateChange = UpdatableUtils.Update(ref StateId, other.StateId);
            TimeOpened = other.TimeOpened;
            TimeWindowOpened = other.TimeWindowOpened;
            TimeStarted = other.TimeStarted;
            TimeDeadline = other.TimeDeadline;
            Bonuses = other.Bonuses;
            IsWindowOpened = other.IsWindowOpened;
            FirstDepositDeadline = other.FirstDepositDeadline;
            HideUntil = other.HideUntil;

            // These and Bonuses are reference assignments, so this state and other share the same
            // list and bonus objects afterwards.
            Completions = other.Completions;
            DiscountItems = other.DiscountItems;
            SelectableBonuses = other.SelectableBonuses;

            // All fields are assigned before this block, so the calls below receive this object
            // already holding the new values.
            if (stateChange)
            {
                if (StateId == QuestStateId.Completed)
                {
                    // A Completed state id alone does not raise the notification; IsCompleted must
                    // also return true.
                    if (user.Quests.IsCompleted(this))
                    {
                        user.Notifications.QuestCompleted(this);
                    }
                    // The quest can be null here, and then the tutorial report is skipped.
                    var quest = user.Quests[QuestId];
                    if (quest != null)
                    {
                        switch (quest.PrototypeId)
                        {
                            case FluentQuestId.FinishAllTutorial:
                                AppModel.MainThread.DispatchOrEnqueue("Advertising report", () => AppModel.Advertising.TryReportCompleteTutorial());
                                break;
                        }
                    }
                }
                
                // Runs on every state id change, not only on Completed.
                user.Quests.QuestStateChanged.Enqueue(this);
            }
        }

        /// <summary>
        /// Each step multiplies by 397 and XORs in the next field. Overflow wraps in the default
        /// unchecked context. IsRead and IsForced, which Update does not copy, are left out.
        /// QuestBonuses does not override GetHashCode, so Bonuses adds a reference-based hash, and
        /// a new bonuses object changes the result even with equal content.
        /// </summary>
        public int CalcHash()
        {
            int result = QuestId;
            result = (result*397) ^ PrototypeId;
            result = (result*397) ^ (int) StateId;
            result = (result*397) ^ TimeOpened.GetHashCode();
            result = (result*397) ^ TimeWindowOpened.GetHashCode();
            result = (result*397) ^ TimeStarted.GetHashCode();
            result = (result*397) ^ TimeDeadline.GetHashCode();
            result = (result*397) ^ (Bonuses != null ? Bonuses.GetHashCode() : 0);
            result = (result*397) ^ IsWindowOpened.GetHashCode();
            result = (result*397) ^ (Completions != null ? Completions.CalcHash() : 0);
            result = (result*397) ^ (DiscountItems != null ? DiscountItems.CalcHash() : 0);
            result = (result*397) ^ (SelectableBonuses != null ? SelectableBonuses.CalcHash() : 0);
            return result;
        }
    }
}
