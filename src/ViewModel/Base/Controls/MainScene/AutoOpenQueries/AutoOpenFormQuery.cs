/*
 * Opens its form type with the stored state and no conditions; subclasses override TryOpenImpl to
 * add checks. Its Type field is what IsContains(FormType) matches.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenFormQuery : AutoOpenQuery
  {
    public readonly FormType Type;
    public readonly object State;

    public AutoOpenFormQuery(FormType type, int priority = 0, object state = null)
      : base(priority)
    {
      Type = type;
      State = state;
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      AppViewModel.Forms.Open(Type, State);

      // Always reports success, so the queue stops and waits for this form to close.
      return true;
    }
  }
}
