/*
 * Form bound to a MailContext whose Type reports FormType.MailForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.MailForm;
using Assets.Views.Base.Common;

namespace Assets.Views.Stormfall.Forms
{
    public class StormfallMailForm : Form<MailContext>
    {
        public override FormType Type
        {
            get { return FormType.MailForm; }
        }
    }
}
