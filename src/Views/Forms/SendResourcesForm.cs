/*
 * Internal view form for SendResourcesContext, identified as FormType.SendResourcesForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SendResources;

namespace Assets.Views.Forms
{
    internal class SendResourcesForm : Base.Common.Form<SendResourcesContext>
    {
        public override FormType Type
        {
            get { return FormType.SendResourcesForm; }
        }
    }
}
