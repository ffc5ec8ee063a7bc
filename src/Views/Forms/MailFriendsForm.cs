using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.MailFriends;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form listing mail friends, bound to MailFriendsContext.
    /// </summary>
    public class MailFriendsForm : Form<MailFriendsContext>
    {
        public override FormType Type
        {
            get { return FormType.MailFriendsForm; }
        }
    }
}
