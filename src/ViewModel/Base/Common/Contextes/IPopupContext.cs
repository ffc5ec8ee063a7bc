/*
 * A popup context that is given a close action taking a bool and is told when it has closed; the
 * derived interface also accepts an untyped state.
 */
#region using

using System;

#endregion

namespace Assets.ViewModel.Base.Common.Contextes {
  public interface IPopupContext {
    void SetCloseAction(Action<bool> action);
    void OnClosed();
  }

  public interface IPopupContextWithState : IPopupContext {
    void SetState(object state);
  }
}
