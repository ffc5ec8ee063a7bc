/*
 * Ties FormType.SupportForm to a form bound to SupportFormContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SupportForm : Form<Assets.ViewModel.Base.Forms.Faq.SupportFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SupportForm;
			}
		}
	}
}
