/*
 * Ties FormType.SideMissionForm to a form bound to SideMissionContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SideMissionForm : Form<Assets.ViewModel.Forms.SideMissions.SideMissionContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SideMissionForm;
			}
		}
	}
}
