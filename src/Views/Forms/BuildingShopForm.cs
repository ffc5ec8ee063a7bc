/*
 * Declares the building shop form over a BuildingShopContext, with container and close-button
 * widgets, and reports FormType.BuildingShopForm as its type.
 */
using Assets.Views.Common;
using Assets.ViewModel;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class BuildingShopForm : Form<BuildingShopContext>
    {
        public UIWidget Container;
        public UIWidget CloseButton;

        public override FormType Type { get { return FormType.BuildingShopForm; } }
    }
}
