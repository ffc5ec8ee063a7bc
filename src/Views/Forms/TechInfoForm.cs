/*
 * View form for TechInfoContext, identified by FormType.TechInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TechInfo;

namespace Assets.Views.Forms
{
    public class TechInfoForm : Base.Common.Form<TechInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.TechInfoForm; }
        }
    }
}
