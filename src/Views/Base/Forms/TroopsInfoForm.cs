/*
 * Form bound to TroopsInfoContext that reports FormType.TroopsInfo as its type, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TroopsInfoForm : Form<Assets.ViewModel.Forms.TroopsInfo.TroopsInfoContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TroopsInfo;
			}
		}
	}
}
