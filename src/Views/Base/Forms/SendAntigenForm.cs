/*
 * Ties FormType.SendAntigenForm to a form bound to SendAntigenContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SendAntigenForm : Form<Assets.ViewModel.Base.Forms.Emitters.SendAntigenContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SendAntigenForm;
			}
		}
	}
}
