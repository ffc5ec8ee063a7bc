/*
 * Automatically opens the blue light popup at priority 1, the lowest of the defaults, when any
 * blue light state lists at least one obtained bonus id.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenBluelightPopupQuery : AutoOpenPopupQuery
  {
    public AutoOpenBluelightPopupQuery()
      : base(PopupType.BlueLightPopup, 1)
    {
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      // Null and empty id lists are treated alike. The matching state is only tested for
      // existence; it is not passed to the popup.
      var conditionsSatisfied = user.Bluelight.States
        .FirstOrDefault(s => s.ObtainedBonusIds != null && s.ObtainedBonusIds.Count > 0);
      if(conditionsSatisfied == null)
        return false;

      AppViewModel.Popups.Open(PopupType.BlueLightPopup, new BlueLightPopupContext.State());
      return true;
    }
  }
}
