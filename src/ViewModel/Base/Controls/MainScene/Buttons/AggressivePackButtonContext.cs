/*
 * Drives the main-scene button for first-deposit quest packs. GetVisibility requires the feature
 * flag and at least one first-deposit quest state, and it stores the state with the earliest
 * deadline in a shared reference. GetTimerText later reads that reference. Set runs the base
 * visibility and timer steps first, then fills the icon and the count. Once the deadline passes,
 * the timer marks the context dirty so it gets recomputed. A click opens a list form when several
 * states exist, otherwise the single-pack form.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class AggressivePackButtonContext : MainUiButtonContext
    {
        /// <summary>
        /// Earliest-deadline state picked by GetAggressivePackRef. GetVisibility and Set write it,
        /// and GetTimerText reads it.
        /// </summary>
        private UserRef<QuestState> _aggressivePackState;

        public AggressivePackButtonContext()
        {
        }

        public override void Set(UserReadContext user)
        {
            base.Set(user);

            // base.Set has just run GetVisibility, which also refreshed _aggressivePackState, so a
            // hidden button skips the icon and count.
            if (!IsVisible.ReadValue())
                return;

            var states = user.Quests.GetFirstDepositStates();

            if (states == null || _aggressivePackState.IsNull)
                return;

            int index;
            _aggressivePackState = GetAggressivePackRef(user, states, out index);

            if (_aggressivePackState.IsNull)
                return;

            // Amount counts every entry in the list, including null entries that the scan skipped.
            IconIndex.Set(index);
            Amount.Set(states.Count);
        }

        /// <summary>
        /// The index lookup repeats for each non-null state while index is 0, so it ends up 1 if
        /// any state's quest has ConstructionWorkers above zero. The kept state moves only when
        /// both deadlines are set and the new one is earlier. For example, deadlines 5, none, 3
        /// keep the 3 entry, but a first state without a deadline is never replaced. Empty or
        /// all-null input returns a reference to null.
        /// </summary>
        private static UserRef<QuestState> GetAggressivePackRef(UserReadContext user, IEnumerable<QuestState> states, out int index)
        {
            index = 0;
            QuestState minQuestState = null;

            foreach (var state in states)
            {
                if (state == null)
                    continue;

                if (index == 0)
                {
                    var quest = user.Quests[state.QuestId];
                    if (quest != null && quest.Bonuses.ConstructionWorkers > 0)
                        index = 1;
                }

                if (minQuestState == null)
                {
                    minQuestState = state;
                    continue;
                }

                if (minQuestState.FirstDepositDeadline.HasValue &&
                    state.FirstDepositDeadline.HasValue &&
                    minQuestState.FirstDepositDeadline > state.FirstDepositDeadline)
                {
                    minQuestState = state;
                }
            }

            return new UserRef<QuestState>(user, minQuestState);
        }

        protected override bool GetVisibility(UserReadContext user)
        {
            if (!Model.AppModel.Settings.Features.AggressivePacks.Enabled)
                return false;

            int index;
            _aggressivePackState = GetAggressivePackRef(user, user.Quests.GetFirstDepositStates(), out index);

            return !_aggressivePackState.IsNull;
        }

        protected override string GetTimerText(UserReadContext user)
        {
            var state = _aggressivePackState.Get(user);

            if (state == null || state.FirstDepositDeadline == null)
                return string.Empty;

            // Once the deadline has passed, the text stays empty and the refresh can pick another
            // state or hide the button.
            if (state.FirstDepositDeadline.Value < user.Normalization.Time)
                MarkAsDirty();
            else
                return MainUiButtonContext.GetTime(state.FirstDepositDeadline.Value - user.Normalization.Time);

            return string.Empty;
        }

        public override void OnClick()
        {
            if (!Model.AppModel.Settings.Features.AggressivePacks.Enabled)
                return;

            bool statesCountMoreThenOne;
            // The count is read in a short read scope that is disposed before any form opens.
            using (var user = Model.AppModel.ReadUser())
            {
                statesCountMoreThenOne = user.Quests.GetFirstDepositStates().Count > 1;
            }

            if (statesCountMoreThenOne)
                AppViewModel.Forms.Open(FormType.AggressivePacksForm, null);
            else
                AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State { ShowBackButton = true });
        }
    }
}
