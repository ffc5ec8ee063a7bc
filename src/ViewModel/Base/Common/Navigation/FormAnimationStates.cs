/*
 * Form animation phase: None (0), Opening or Closing.
 */
#region using

using UnityEngine;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  using FAS = FormAnimationStates;

  public enum FormAnimationStates {
    None = 0,
    Opening = 1,
    Closing = 2
  }
}
