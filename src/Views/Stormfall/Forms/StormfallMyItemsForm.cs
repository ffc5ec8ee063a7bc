/*
 * Form bound to a StormfallMyItemsContext whose Type reports FormType.MyItemsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms.MyItems;
using Assets.Views.Base.Common;

namespace Assets.Views.Stormfall.Forms
{
    public class StormfallMyItemsForm : Form<StormfallMyItemsContext>
    {
        public override FormType Type
        {
            get { return FormType.MyItemsForm; }
        }
    }
}
