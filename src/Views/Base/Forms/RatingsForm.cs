/*
 * Ties FormType.RatingsForm to a form bound to RatingsContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class RatingsForm : Form<Assets.ViewModel.Base.Forms.Ratings.RatingsContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.RatingsForm;
			}
		}
	}
}
