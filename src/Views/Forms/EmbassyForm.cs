using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Embassy;

namespace Assets.Views.Forms
{
    using Views.Base.Common;
    using Assets.ViewModel.Forms.Embassy;

    /// <summary>
    /// The embassy form, bound to EmbassyContext.
    /// </summary>
    public class EmbassyForm : Form<EmbassyContext>
    {
        public override FormType Type
        {
            get { return FormType.EmbassyForm; }
        }
    }
}
