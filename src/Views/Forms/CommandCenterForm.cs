using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.CommandCenter;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.CommandCenter;

    public class CommandCenterForm : Form<CommandCenterContext>
    {
        /// <summary>
        /// The enum member is CommandCenter, without the Form suffix.
        /// </summary>
        public override FormType Type { get { return FormType.CommandCenter; } }
    }
}
