/*
 * Ties FormType.VipStatusExplanationForm to a form bound to VipStatusExplanationContext, with no
 * behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class VipStatusExplanationForm : Form<Assets.ViewModel.Forms.VipStatus.VipStatusExplanationContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.VipStatusExplanationForm;
			}
		}
	}
}
