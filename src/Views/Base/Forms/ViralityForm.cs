/*
 * Ties FormType.ViralityForm to a form bound to ViralityContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class ViralityForm : Form<Assets.ViewModel.Forms.Virality.ViralityContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.ViralityForm;
			}
		}
	}
}
