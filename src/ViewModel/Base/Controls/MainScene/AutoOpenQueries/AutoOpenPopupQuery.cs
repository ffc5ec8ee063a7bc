/*
 * Popup counterpart of AutoOpenFormQuery: opens its popup type with the stored state and always
 * reports success. Its Type field is what IsContains(PopupType) matches.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenPopupQuery : AutoOpenQuery
  {
    public readonly PopupType Type;
    public readonly object State;

    public AutoOpenPopupQuery(PopupType type, int priority = 0, object state = null)
      : base(priority)
    {
      Type = type;
      State = state;
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      AppViewModel.Popups.Open(Type, State);
      return true;
    }
  }
}
