using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;

namespace Assets.Views.Forms
{
    using Views.Base.Common;

    /// <summary>
    /// The form listing alliance emitters, bound to AllianceEmittersContext.
    /// </summary>
    public class AllianceEmittersForm : Form<AllianceEmittersContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceEmittersForm; }
        }
    }
}
