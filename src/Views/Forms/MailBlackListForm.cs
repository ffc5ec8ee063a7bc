using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.MailBlackList;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The mail blacklist form, bound to MailBlackListContext.
    /// </summary>
    public class MailBlackListForm : Form<MailBlackListContext>
    {
        public override FormType Type { get { return FormType.MailBlackListForm; } }
    }
}
