using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.MailDialog;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for a mail dialog, bound to MailDialogContext.
    /// </summary>
    public class MailDialogForm : Form<MailDialogContext>
    {
        public override FormType Type
        {
            get { return FormType.MailDialogForm; }
        }
         
    }
}
