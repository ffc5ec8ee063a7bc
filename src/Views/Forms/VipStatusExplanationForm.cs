/*
 * View form for VipStatusExplanationContext, identified by FormType.VipStatusExplanationForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.VipStatus;

namespace Assets.Views.Forms
{
    public class VipStatusExplanationForm : Base.Common.Form<VipStatusExplanationContext>
    {
        public override FormType Type
        {
            get { return FormType.VipStatusExplanationForm; }
        }
    }
}
