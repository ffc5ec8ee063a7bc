/*
 * Ties FormType.UnitInfoForm to a form bound to UnitInfoContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class UnitInfoForm : Form<Assets.ViewModel.Forms.UnitInfo.UnitInfoContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.UnitInfoForm;
			}
		}
	}
}
