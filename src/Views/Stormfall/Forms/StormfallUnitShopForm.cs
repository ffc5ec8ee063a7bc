using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms;
using Assets.Views.Base.Common;

namespace Assets.Views.Stormfall.Forms
{
    /// <summary>
    /// Unit shop screen, identified to the form system as FormType.UnitShopForm.
    /// </summary>
    public class StormfallUnitShopForm : Form<StormfallUnitShopContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitShopForm; }
        }
    }
}
