/*
 * Ties FormType.TournamentSelectorForm to a form bound to TournamentSelectorContext, with no
 * behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TournamentSelectorForm : Form<Assets.ViewModel.Base.Forms.Tournaments.TournamentSelectorContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TournamentSelectorForm;
			}
		}
	}
}
