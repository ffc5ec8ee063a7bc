/*
 * Plays the open or close animation of a form for a given open method, taking a callback for when
 * it has opened or closed, and can switch click handling on or off.
 */
#region using

using System;
using Assets.ViewModel.Common.Navigation;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IAnimationFormController {
    void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened);
    void AnimateCloseForm(IAnimatedForm form, FormOpenMethod method, Action onClosed);
    void SetClickActive(bool active);
  }
}
