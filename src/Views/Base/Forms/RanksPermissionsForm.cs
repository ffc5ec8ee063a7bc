/*
 * Form for a RanksPermissionsContext that reports FormType.RankPermissionsForm as its type; all
 * other behaviour comes from Form.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.RanksPermissions;

namespace Assets.Views.Base.Forms
{
	public class RanksPermissionsForm : Form<RanksPermissionsContext> {
		public override FormType Type { get { return FormType.RankPermissionsForm; } }
	}
}
