/*
 * Child contexts for a list binding: indexed access, a plain count and a bindable count, a change
 * event, and a placeholder context for each item index.
 */
using Assets.ViewModel.Common.Contextes.Core;
namespace Assets.ViewModel.Base.Common.Contextes.Core {
  public interface IContextCollection {
    event Collection.ItemsChanged OnItemsChanged;
    ReadProperty<int> ItemsCount { get; }
    int Count { get; }
    VariableContext GetItemPlaceholder(int collectionItemIndex);
    IContext this[int index] { get; }
  }
}
