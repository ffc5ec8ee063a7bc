using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Forms
{
    /// <summary>
    /// The first intro form, bound to FirstIntroContext.
    /// </summary>
    public class FirstIntroForm : Form<FirstIntroContext>
    {
        public override FormType Type { get { return FormType.FirstIntroForm; } }
    }
}
