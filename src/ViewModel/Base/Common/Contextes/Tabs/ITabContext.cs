/*
 * Tab selection keyed by an IConvertible value: Data is the current tab, TrySetData attempts a
 * change, and DataChangedByUser reports changes made by the user.
 */
#region using

using System;

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

#endregion

namespace Assets.ViewModel.Base.Common.Contextes.Tabs {
  public interface ITabContext<T>: IContext where T: IConvertible {
    event Action<T> DataChangedByUser;
    T Data { get; }
    bool TrySetData(T cat);
  }
}
