/*
 * Ties FormType.TreasureBoxForm to a form bound to TreasureBoxContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TreasureBoxForm : Form<Assets.ViewModel.Forms.TreasureBox.TreasureBoxContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TreasureBoxForm;
			}
		}
	}
}
