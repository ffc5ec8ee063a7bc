/*
 * Ties FormType.VipStatusForm to a form bound to VipStatusContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class VipStatusForm : Form<Assets.ViewModel.Forms.VipStatus.VipStatusContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.VipStatusForm;
			}
		}
	}
}
