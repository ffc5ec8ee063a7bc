/*
 * Builds the choice view of one reward entry. Set turns the trophy parameters into a list of
 * options and clears any earlier pick, and OnSelect then records the option the player chose. When
 * the parameters carry a non-empty Selectable list, each entry becomes an option; otherwise the
 * parameters themselves are the single option. The chosen option's SelectableId is kept in
 * SelectedBonusId until the next Set.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// One reward, or a group of rewards of which the player picks one; the pick's SelectableId is
    /// the bonus id sent when the reward is taken.
    /// </summary>
    public class SelectableTrophyItemGroupContext : SimpleContext, ISettableContext2<Trophies.Parameters>
    {
        /// <summary>
        /// One item context per option, filled from the same list that _options keeps.
        /// </summary>
        public readonly Collection<TrophyItemRegularContext> Options = new Collection<TrophyItemRegularContext>();
        /// <summary>
        /// -1 means nothing is picked.
        /// </summary>
        public readonly IntProperty SelectedIndex = new IntProperty(-1);
        public readonly BoolProperty IsSelectable = new BoolProperty();

        public int? SelectedBonusId { get; private set; }

        private List<Trophies.Parameters> _options = new List<Trophies.Parameters>();

        public void Set(UserReadContext user, Trophies.Parameters value)
        {
            // Three Selectable entries give three options; a null or empty Selectable list gives
            // one option, the trophy itself.
            _options = value.Selectable != null && value.Selectable.Count > 0
                ? value.Selectable
                : new List<Trophies.Parameters> { value };
            Options.Set(user, _options);
            IsSelectable.Set(_options.Count > 1);
            // A new trophy always starts with no pick, so a choice made for the previous one is
            // not carried over.
            SelectedBonusId = null;
            SelectedIndex.Set(-1);
        }

        public void OnSelect(int index)
        {
            // A single-option group ignores clicks. With three options, an index of 3 or -1 is
            // ignored and the last pick stays.
            if (!IsSelectable || index < 0 || index >= _options.Count)
                return;
            SelectedIndex.Set(index);
            SelectedBonusId = _options[index].SelectableId;
        }
    }
}
