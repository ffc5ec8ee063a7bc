using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.MailForm;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    using Assets.ViewModel.Forms.MailForm;

    /// <summary>
    /// The form for battle results, bound to BattleResultContext.
    /// </summary>
    public class BattleResultForm : Form<BattleResultContext>
    {
        public override FormType Type { get { return FormType.BattleResultForm; } }
    }
}
