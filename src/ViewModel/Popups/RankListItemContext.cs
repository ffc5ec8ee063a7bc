/*
 * A rank row holds its rank, a localized name and a selected flag that Check and Uncheck set
 * directly. OnClick either passes the rank to the handler given in Set, leaving selection to that
 * handler, or, with no handler, flips the flag itself.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Popups
{
    /// <summary>
    /// One rank row in the change-rank and chat-settings popups. A click hands the rank to the
    /// popup; a row without a handler toggles its own check mark.
    /// </summary>
    public class RankListItemContext : SimpleContext
    {
        public AllianceMemberRankId Rank { get; private set; }
        public readonly BoolProperty Selected = new BoolProperty();
        public readonly StringProperty RankName = new StringProperty();
        public readonly IntProperty RankIndex = new IntProperty();
        private Action<AllianceMemberRankId> _onClick;

        public bool IsSelected
        {
            get { return Selected.Value; }
        }

        /// <summary>
        /// Returns itself for one-expression building. A null onClick makes the row toggle its own
        /// check mark.
        /// </summary>
        public RankListItemContext Set(AllianceMemberRankId rank, bool selected, Action<AllianceMemberRankId> onClick)
        {
            Rank = rank;
            _onClick = onClick;
            Selected.Set(selected);
            // The text key is "ranks-" plus the lowercased enum name, so an enum value Foo looks
            // up ranks-foo.
            RankName.Set(Localizer.Instance.Localize(string.Format("ranks-{0}", rank.ToString().ToLower())));
            RankIndex.Set((int)rank);
            return this;
        }

        public void Check()
        {
            Selected.Set(true);
        }

        public void Uncheck()
        {
            Selected.Set(false);
        }

        public void OnClick()
        {
            // With a handler, Selected is left unchanged here.
            if (_onClick != null)
                _onClick(Rank);
            else
                Selected.Set(!Selected.Value);
        }
    }
}
