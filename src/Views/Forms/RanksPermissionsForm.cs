/*
 * View form for RanksPermissionsContext; its Type returns FormType.RankPermissionsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.RanksPermissions;

namespace Assets.Views.Forms
{
    public class RanksPermissionsForm : Base.Common.Form<RanksPermissionsContext>
    {
        public override FormType Type
        {
            get { return FormType.RankPermissionsForm; }
        }
    }
}
