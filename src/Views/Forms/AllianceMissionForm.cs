using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceMission;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;



    /// <summary>
    /// The form for the alliance mission, bound to AllianceMissionContext.
    /// </summary>
    public class AllianceMissionForm : Form<AllianceMissionContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceMissionForm; }
        }
    }
}
