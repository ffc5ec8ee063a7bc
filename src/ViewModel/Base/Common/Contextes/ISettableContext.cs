/*
 * Setter contracts for contexts, one of which also takes a user context; T is contravariant, so an
 * ISettableContext<object> serves where an ISettableContext<string> is expected.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Contextes {
  public interface ISettableContext2<in T> {
    void Set(UserReadContext user, T value);
  }

  public interface ISettableContext<in T> {
    void Set(T value);
  }
}
