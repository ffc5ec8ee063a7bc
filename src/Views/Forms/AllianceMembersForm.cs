using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Views.Forms
{
    using Views.Base.Common;

    /// <summary>
    /// The form listing alliance members, bound to AllianceMembersContext.
    /// </summary>
    public class AllianceMembersForm : Form<AllianceMembersContext>
    {
        
        public override FormType Type
        {
            get { return FormType.AllianceMembersForm; }
        }
    }
}
