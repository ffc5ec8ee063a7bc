using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Authorization;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The login form, bound to LoginContext.
    /// </summary>
    public class LoginForm : Form<LoginContext>
    {
        public override FormType Type
        {
            get { return FormType.LoginForm; }
        }
    }
}
