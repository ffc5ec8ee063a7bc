/*
 * View form for TowerTroopsPermissionsContext; its Type returns
 * FormType.TowerTroopsPermissionsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

namespace Assets.Views.Forms
{
    public class TowerTroopsPermissionsForm : Base.Common.Form<TowerTroopsPermissionsContext>
    {
        public override FormType Type
        {
            get { return FormType.TowerTroopsPermissionsForm; }
        }
    }
}
