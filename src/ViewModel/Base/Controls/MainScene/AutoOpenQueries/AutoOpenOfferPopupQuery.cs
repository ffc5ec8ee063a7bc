/*
 * Automatically opens the offer popup at priority 100, the highest default, so it is tried first.
 * It opens only when triggers are enabled and the active promotion exists, is active and is still
 * in the Init state.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Triggers.Data;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenOfferPopupQuery : AutoOpenPopupQuery
  {
    public AutoOpenOfferPopupQuery()
      : base(PopupType.OfferPopup, 100)
    {
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      if(!AppModel.Triggers.Enabled)
        return false;

      var promo = user.Triggers.GetActivePromotion();
      if(promo == null
        || !promo.IsActive
        || promo.State != TriggerPromotionStateId.Init)
        return false;

      // The promotion object itself serves as the popup state.
      AppViewModel.Popups.Open(PopupType.OfferPopup, promo);
      return true;
    }
  }
}
