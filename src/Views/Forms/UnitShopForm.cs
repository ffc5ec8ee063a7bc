/*
 * Declares the unit shop view as a page bound to UnitShopContext; its only member reports
 * FormType.UnitShopForm.
 */
using System;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel;
using Assets.Views.Common;
using Assets.ViewModel.Forms.UnitShop;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class UnitShopForm : Page<UnitShopContext>
    {
        public override FormType Type { get { return FormType.UnitShopForm; } }
    }
}
