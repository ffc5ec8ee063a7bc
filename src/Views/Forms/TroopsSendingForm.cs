/*
 * View form for TroopsSendingContext, identified by FormType.TroopsSendingForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.Views.Forms
{
    public class TroopsSendingForm : Base.Common.Form<TroopsSendingContext>
    {
        public override FormType Type
        {
            get { return FormType.TroopsSendingForm; }
        }
    }
}
