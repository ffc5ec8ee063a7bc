/*
 * Shows one personal quest as an entry in the global event selector. It keeps a user reference to
 * the quest state, sets a category icon from the quest, counts down to the quest deadline, and
 * opens the quest info form when clicked.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventPersonalEventItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Stays unset when Set got no state. The duration and click methods check IsNull before
        /// using it.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        public override void Set(UserReadContext user, Params data)
        {
            // A null state returns before base.Set, leaving this item unfilled.
            if (data.State == null)
                return;

            _questStateRef = new UserRef<QuestState>(user,data.State);

            base.Set(user, data);
            var quest = user.Quests[data.State.QuestId];

            // If the quest is not found, the icon is left unchanged.
            if (quest == null)
                return;

            IconIndex.Set((int) QuestItemHelper.GetQuestCategoryIconType(user, quest, data.State));
        }

        protected override TimeSpan GetDurationTime(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return default(TimeSpan);

            var questState = _questStateRef.Get(user);

            // Failed quests, completed quests and quests without a deadline show zero. Otherwise
            // the time shown is the deadline minus the normalized time.
            return user.Quests.IsFailed(questState) || questState.StateId == QuestStateId.Completed || !questState.TimeDeadline.HasValue
              ? default(TimeSpan)
              : questState.TimeDeadline.Value - user.Normalization.Time;
        }

        protected override void ClickListItem()
        {
            if(_questStateRef.IsNull)
                return;

            AppViewModel.Forms.Open(FormType.QuestInfoForm,
                new Questinfo.QuestInfoContext.State(_questStateRef));
        }
    }
}
