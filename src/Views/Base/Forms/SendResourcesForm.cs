/*
 * Internal form tying FormType.SendResourcesForm to SendResourcesContext, with no behavior of its
 * own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	internal class SendResourcesForm : Form<Assets.ViewModel.Base.Forms.SendResources.SendResourcesContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SendResourcesForm;
			}
		}
	}
}
