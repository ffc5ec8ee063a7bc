/*
 * Ties FormType.SupportDialogForm to a form bound to SupportDialogFormContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SupportDialogForm : Form<Assets.ViewModel.Base.Forms.Faq.SupportDialogFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SupportDialogForm;
			}
		}
	}
}
