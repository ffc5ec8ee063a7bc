using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// The special offer of the main scene's offer button: the promotion it shows counts only while
    /// it is still active and is the user's active promotion.
    /// </summary>
    public class MainSceneOfferInfoContext : OfferInfoContext
    {
        /// <summary>
        /// The user's copy of the promotion shown, or null once another one is active or none is.
        /// </summary>
        public UserTriggerPromotion GetValidProtomotion(UserReadContext user)
        {
            var active = user.Triggers.GetActivePromotion();
            return IsActive && active != null && active.PromotionId == Promotion.PromotionId ? active : null;
        }

        public bool IsProtomotionValid(UserReadContext user)
        {
            return GetValidProtomotion(user) != null;
        }
    }
}
