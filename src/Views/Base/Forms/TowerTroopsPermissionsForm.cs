/*
 * Ties FormType.TowerTroopsPermissionsForm to a form bound to TowerTroopsPermissionsContext, with
 * no behavior beyond the base Form.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class TowerTroopsPermissionsForm :Form<Assets.ViewModel.Forms.TowerTroopsPermissionsForm.TowerTroopsPermissionsContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.TowerTroopsPermissionsForm;
			}
		}
	}
}
