/*
 * View form for TreasureBoxContext, identified by FormType.TreasureBoxForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.TreasureBox;

namespace Assets.Views.Forms
{
    public class TreasureBoxForm : Base.Common.Form<TreasureBoxContext>
    {
        public override FormType Type
        {
            get { return FormType.TreasureBoxForm; }
        }
    }
}
