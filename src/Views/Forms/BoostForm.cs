using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;


    /// <summary>
    /// The boost form, bound to BoostContext.
    /// </summary>
    public class BoostForm : Form<BoostContext>
    {

        public override FormType Type { get { return FormType.BoostForm; } }
    }
}
