/*
 * Ties FormType.RankPermissionsListForm to a form bound to RankPermissionsListContext, with no
 * behavior beyond the base Form.
 */
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class RankPermissionsListForm : Form<RankPermissionsListContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.RankPermissionsListForm;
			}
		}
	}
}
