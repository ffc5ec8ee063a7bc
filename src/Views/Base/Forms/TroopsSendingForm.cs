/*
 * Ties FormType.TroopsSendingForm to a form bound to TroopsSendingContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TroopsSendingForm : Form<Assets.ViewModel.Base.Forms.TroopsSending.TroopsSendingContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TroopsSendingForm;
			}
		}
	}
}
