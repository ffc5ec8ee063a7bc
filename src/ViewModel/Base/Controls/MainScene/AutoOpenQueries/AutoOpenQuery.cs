/*
 * Base class for auto-open queries: the priority sets the queue order, and TryOpen lets each query
 * run its check at most once.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public abstract class AutoOpenQuery
  {
    public readonly int Priority;
    protected bool Tried;

    protected AutoOpenQuery(int priority)
    {
      Priority = priority;
    }

    [UsedImplicitly]
    protected abstract bool TryOpenImpl(UserReadContext user);

    public bool TryOpen(UserReadContext user)
    {
      // A repeat call returns false without running the check, even if the first call opened
      // something.
      if(Tried)
        return false;

      Tried = true;
      return TryOpenImpl(user);
    }
  }
}
