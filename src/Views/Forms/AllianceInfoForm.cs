using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Alliances;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form that shows alliance info, bound to AllianceInfoContext.
    /// </summary>
    public class AllianceInfoForm : Form<AllianceInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceInfoForm; }
        }
    }
}
