using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.Bank;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The bank form, bound to BankContext.
    /// </summary>
    public class BankForm : Form<BankContext>
    {
        public override FormType Type { get { return FormType.BankForm; } }
    }
}
