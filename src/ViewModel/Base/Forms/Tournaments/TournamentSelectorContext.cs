using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// The form a tournament sector button opens: the tournaments the player can take part in,
    /// each a list item that opens its own tournament.
    /// </summary>
    public class TournamentSelectorContext : FormContext
    {
        public readonly Collection<GlobalEventSelectorItemContext> Tournaments = new Collection<GlobalEventSelectorItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            Tournaments.Set(TournamentHelper.GetTournamentsList(user));
        }
    }
}
