using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for sending an alliance broadcast message.
    /// </summary>
    public class AllianceBroadcastMessageForm : Form<AllianceBroadcastMessageContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceBroadcastMessageForm; }
        }
    }
}
