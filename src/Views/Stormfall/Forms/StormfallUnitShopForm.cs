/*
 * Form bound to a UnitShopContext whose Type reports FormType.UnitShopForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Views.Base.Common;

namespace Assets.Views.Stormfall.Forms
{
    public class StormfallUnitShopForm : Form<UnitShopContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitShopForm; }
        }
    }
}
