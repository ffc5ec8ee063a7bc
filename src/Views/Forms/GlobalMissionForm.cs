using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.GlobalMission;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.GlobalMission;

    /// <summary>
    /// The form for the global mission, bound to GlobalMissionContext.
    /// </summary>
    public class GlobalMissionForm : Form<GlobalMissionContext>
    {
        public override FormType Type
        {
            get { return FormType.GlobalMissionForm; }
        }
    }
}
