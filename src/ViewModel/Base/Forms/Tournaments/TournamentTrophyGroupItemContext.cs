/*
 * Builds the view of one tournament reward group. Set walks the reward's optional items and asks
 * TournamentRewardHelper for each item's current prize and step index. It keeps these in two
 * private lists that run in the same order as OptionalItems. Select then shows the steps of one
 * item and, when asked to choose, records that item's prize id in BonusId. OnSelect is the tap
 * entry: it checks the index against those lists and reads a user context before calling Select.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// One reward group of a tournament: the optional rewards the player may choose between, each
    /// shown by what it gives now, and the steps of the chosen one. BonusId is the prize id the
    /// player picked, null until a reached reward is chosen.
    /// </summary>
    public class TournamentTrophyGroupItemContext : SimpleContext, ISettableContext2<TournamentTrophyGroupItemContext.Params>
    {
        public class Params
        {
            public TournamentReward Reward;
            public QuestState TournamentState;
            public double BonusScaleCoef;
            public long CollectedPoints;
        }

        public readonly Collection<TrophyItemRegularContext> Options = new Collection<TrophyItemRegularContext>();
        public readonly Collection<TournamentTrophyStepContext> Steps = new Collection<TournamentTrophyStepContext>();
        /// <summary>
        /// Starts at -1, and Select writes it only for an index within OptionalItems. With no
        /// optional items it can stay -1 or keep an older value.
        /// </summary>
        public readonly IntProperty SelectedIndex = new IntProperty(-1);
        public readonly BoolProperty IsSelectable = new BoolProperty();
        public readonly BoolProperty AllStepsCompleted = new BoolProperty();

        public int? BonusId { get; private set; }

        private Params _data;
        /// <summary>
        /// Both lists get one entry per optional item, so an index into OptionalItems is also an
        /// index into them. A null prize counts as a reward not reached.
        /// </summary>
        private readonly List<UserPrize> _currentRewards = new List<UserPrize>();
        private readonly List<int> _stepIndexes = new List<int>();

        public void Set(UserReadContext user, Params data)
        {
            _data = data;
            _currentRewards.Clear();
            _stepIndexes.Clear();
            // Reset on every Set, so a reused group reports no choice until Select runs with
            // choose set.
            BonusId = null;
            var items = data.Reward != null && data.Reward.OptionalItems != null ? data.Reward.OptionalItems : new List<TournamentReward.Item>();
            var trophies = new List<Trophies.Parameters>();
            foreach (var item in items)
            {
                UserPrize bonus;
                int stepIndex;
                TournamentRewardHelper.GetCurrentRewardItem(item, data.CollectedPoints, out bonus, out stepIndex);
                _currentRewards.Add(bonus);
                _stepIndexes.Add(stepIndex);
                var trophy = TournamentRewardHelper.GetCurrentGeneralInfoTrophy(user, item, bonus);
                if (trophy != null) trophies.Add(trophy);
            }
            Options.Set(user, trophies);

            // A reward is chosen only once the tournament is over; a single reached option is
            // taken without asking.
            var isCompleted = data.TournamentState != null && data.TournamentState.StateId == QuestStateId.Completed;
            // Example: a completed tournament with two of three prizes non-null makes the group
            // selectable with nothing chosen. With exactly one non-null prize it is not
            // selectable, and that option is chosen at once.
            IsSelectable.Set(isCompleted && _currentRewards.Count(r => r != null) > 1);
            var firstReached = _currentRewards.FindIndex(r => r != null);
            // When nothing is preselected, option 0 is still shown with its steps but not chosen,
            // so BonusId stays null.
            var preselect = isCompleted && !IsSelectable && firstReached >= 0;
            Select(user, preselect ? firstReached : 0, preselect);
        }

        public void OnSelect(int index)
        {
            // Taps are ignored before Set, while the group is not selectable, or on an option
            // whose prize is null.
            if (_data == null || !IsSelectable || index < 0 || index >= _currentRewards.Count || _currentRewards[index] == null)
                return;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                Select(user, index, true);
            }
        }

        private void Select(UserReadContext user, int index, bool choose)
        {
            var items = _data.Reward != null ? _data.Reward.OptionalItems : null;
            // No items, or an index past them, clears the steps and leaves SelectedIndex and
            // BonusId untouched.
            if (items == null || index >= items.Count)
            {
                Steps.Set(null);
                AllStepsCompleted.Set(false);
                return;
            }
            SelectedIndex.Set(index);
            if (choose)
                BonusId = _currentRewards[index].BonusesId;
            var item = items[index];
            AllStepsCompleted.Set(TournamentRewardHelper.CheckAllStepsComplated(item, _data.CollectedPoints));
            // The step index comes from the same position in _stepIndexes that Set filled for this
            // item.
            Steps.Set(user, TournamentRewardHelper.GetTrophyStepsParams(item, _data.CollectedPoints, _stepIndexes[index], _data.BonusScaleCoef));
        }
    }
}
