using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UserInfo;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for changing a name, bound to ChangeNameContext.
    /// </summary>
    public class ChangeNameForm : Form<ChangeNameContext>
    {
        public override FormType Type
        {
            get { return FormType.ChangeNameForm; }
        }
    }
}
