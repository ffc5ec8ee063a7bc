/*
 * Gives the context of a tab by its string name.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes.Tabs {
  public interface ITabsContext {
    IContext this[string name] { get; }
  }
}
