using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.MailForm;

    /// <summary>
    /// The main mail form, bound to MailContext.
    /// </summary>
    public class MailForm : Form<MailContext>
    {
        public override FormType Type
        {
            get
            {
                return FormType.MailForm;
            }
        }
    }
}
