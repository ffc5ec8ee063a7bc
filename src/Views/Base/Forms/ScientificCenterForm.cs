/*
 * Ties FormType.ScientificCenterForm to a form bound to ScientificCenterContext, with no behavior
 * of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class ScientificCenterForm : Form<Assets.ViewModel.Forms.ScientificCenter.ScientificCenterContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.ScientificCenterForm;
			}
		}
	}
}
