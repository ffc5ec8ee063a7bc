using Assets.Views.Common.Animations;
using Assets.ViewModel.Base.Controls.MainScene.Sector;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Обработчик анимаций иконки подарка-квеста.
    /// </summary>
    public class PresentAnimationStateSetter : AnimationStateSetter<SessionChestLoyaltyIconContext.SessionChestState, StateKey>
    {
    }

    /// <summary>
    /// Описываем пару <c>SessionChestState</c>-<c>string</c>, чтобы выводить в ассетах.
    /// </summary>
    [System.Serializable]
    public class StateKey : Assets.Views.Common.Animations.StateKey<SessionChestLoyaltyIconContext.SessionChestState> {}
}
