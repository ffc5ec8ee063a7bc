using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Views.Forms
{
    using Views.Base.Common;


    /// <summary>
    /// The form listing alliance candidates, bound to AllianceCandidatesContext.
    /// </summary>
    public class AllianceCandidatesForm : Form<AllianceCandidatesContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceCandidatesForm; }
        }
    }
}
