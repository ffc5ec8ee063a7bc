/*
 * View form for VipStatusContext, identified by FormType.VipStatusForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.VipStatus;

namespace Assets.Views.Forms
{
    public class VipStatusForm : Base.Common.Form<VipStatusContext>
    {
        public override FormType Type
        {
            get { return FormType.VipStatusForm; }
        }
    }
}
