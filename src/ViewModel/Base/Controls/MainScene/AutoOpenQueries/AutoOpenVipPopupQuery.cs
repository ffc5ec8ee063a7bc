/*
 * Automatically opens the VIP level-up popup at priority 2 when the user gained a VIP level on
 * sign-in, passing the info for the current VIP level.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenVipPopupQuery : AutoOpenPopupQuery
  {
    public AutoOpenVipPopupQuery()
      : base(PopupType.VipLevelUpPopup, 2)
    {
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      if(!user.Vip.LevelUpOnSignIn)
        return false;

      // Opened through the alert layer rather than Popups; CheckClosedPopups watches both, so the
      // queue resumes when it closes.
      AppViewModel.Alerts.OpenSync(PopupType.VipLevelUpPopup,
        StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel));
      return true;
    }
  }
}
