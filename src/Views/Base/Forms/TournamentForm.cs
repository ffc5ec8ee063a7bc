/*
 * Ties FormType.TournamentForm to a form bound to TournamentContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TournamentForm : Form<Assets.ViewModel.Base.Forms.Tournaments.TournamentContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TournamentForm;
			}
		}
	}
}
