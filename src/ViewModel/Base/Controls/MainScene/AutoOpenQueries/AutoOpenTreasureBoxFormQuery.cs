/*
 * Automatically opens the treasure box form at priority 4, with no state. It needs a previous
 * sign-in time, no blocking intro quests, and either a treasure event without a gift discount or a
 * gift discount on the first sign-in today.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenTreasureBoxFormQuery : AutoOpenFormQuery
  {
    /// <summary>
    /// Computed at construction, as in the aggressive pack query, so a message that appears later
    /// does not change it.
    /// </summary>
    private readonly bool _notShow;

    public AutoOpenTreasureBoxFormQuery()
      : base(FormType.TreasureBoxForm, priority: 4)
    {
      using(var user = AppModel.ReadUserOrUseCurrent())
      {
        if(AppModel.Settings.Features.GlobalMessageShowMode.DisablePromoIfMessageExist)
          _notShow = user.Messages.GetShowingMessage() != null;
      }
    }

    [UsedImplicitly]
    protected override bool TryOpenImpl(UserReadContext user)
    {
      if(_notShow)
        return false;

      var registrationAt = user.Stats.LastSignInTimePrev;
      // Example: with a gift discount but not the first sign-in today, the last line rejects this
      // query, while the aggressive pack query's event checks pass.
      if(registrationAt == null
        || QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user)
        || user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null
        || user.GlobalEvents.GiftDiscount != null && !user.Stats.IsFirstSignInToday)
        return false;

      AppViewModel.Forms.Open(Type, null);
      return true;
    }
  }
}
