/*
 * View form for RegistrationContext, identified by FormType.RegistrationForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Authorization;

namespace Assets.Views.Forms
{
    public class RegistrationForm : Base.Common.Form<RegistrationContext>
    {
        public override FormType Type
        {
            get { return FormType.RegistrationForm; }
        }
    }
}
