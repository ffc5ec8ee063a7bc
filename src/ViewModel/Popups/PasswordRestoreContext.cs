/*
 * Shows a gold amount, rounded to a whole number, with a text, and offers to open the bank form
 * only while the app model is active.
 */
using System;

using Assets.Model;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Popups
{
    public class PasswordRestoreContext : PopupContext<PasswordRestoreContext.State>
    {
        public class State
        {
            public double GoldMoneyCount;
            public string Text;
        }

        public readonly DoubleProperty GoldMoneyCount = new DoubleProperty();
        public readonly StringProperty Text = new StringProperty();

        protected override void Set()
        {
            // Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5 becomes 4.
            GoldMoneyCount.Set(Math.Round(CurrentState.GoldMoneyCount));
            Text.Set(CurrentState.Text);
        }

        public void ClosePopup()
        {
            Close();
        }

        public void OnOpenBank()
        {
            // When the model is not active nothing happens and the popup stays open.
            if (AppModel.IsActive)
            {
                AppViewModel.Forms.Open(FormType.BankForm);
                ClosePopup();
            }
        }
    }
}
