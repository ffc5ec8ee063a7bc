/*
 * View form for SendAntigenContext, identified by FormType.SendAntigenForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;

namespace Assets.Views.Forms
{
    public class SendAntigenForm : Base.Common.Form<SendAntigenContext>
    {
        public override FormType Type
        {
            get { return FormType.SendAntigenForm; }
        }
    }
}
