/*
 * Internal form tying FormType.SupportTicketsManagerForm to SupportTicketsManagerContext, with no
 * behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	internal class SupportTicketsManagerForm : Form<Assets.ViewModel.Base.Forms.Faq.SupportTicketsManagerContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SupportTicketsManagerForm;
			}
		}
	}
}
