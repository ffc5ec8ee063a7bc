using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.AllianceDescription;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;


    /// <summary>
    /// The form that shows the alliance description, bound to AllianceDescriptionContex.
    /// </summary>
    public class AllianceDescriptionForm : Form<AllianceDescriptionContex>
    {

        public override FormType Type
        {
            get { return FormType.AllianceDescriptionForm; }
        }
    }
}
