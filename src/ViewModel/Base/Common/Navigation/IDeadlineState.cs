/*
 * Holds a readable and writable nullable deadline time.
 */
#region using

using System;

#endregion

namespace Assets.ViewModel.Base.Common.Navigation {
  public interface IDeadlineState {
    DateTime? Deadline { set; get; }
  }
}
