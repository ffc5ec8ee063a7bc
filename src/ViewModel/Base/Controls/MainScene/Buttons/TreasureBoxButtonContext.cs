/*
 * Visibility is delegated to GlobalEventsHelper. The timer shows the remaining time only while a
 * treasure or gift-discount event exists, and is empty otherwise. A click opens the treasure box
 * form with no state.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class TreasureBoxButtonContext : MainUiButtonContext
    {
        public TreasureBoxButtonContext()
        {
        }

        protected override bool GetVisibility(UserReadContext user)
        {
            return GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user);
        }

        protected override string GetTimerText(UserReadContext user)
        {
            return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null
                ? MainUiButtonContext.GetTime(GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user))
                : string.Empty;
        }

        public override void OnClick()
        {
            AppViewModel.Forms.Open(FormType.TreasureBoxForm, null);
        }
    }
}
