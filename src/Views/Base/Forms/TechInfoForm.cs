/*
 * Ties FormType.TechInfoForm to a form bound to TechInfoContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TechInfoForm : Form<Assets.ViewModel.Base.Forms.TechInfo.TechInfoContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TechInfoForm;
			}
		}
	}
}
