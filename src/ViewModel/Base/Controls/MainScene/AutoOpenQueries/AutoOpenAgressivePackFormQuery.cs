/*
 * Automatically opens the aggressive pack form at priority 3, passing the first-deposit quest
 * state, when the feature is enabled and the sign-in, quest and event checks allow it.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
  public class AutoOpenAgressivePackFormQuery : AutoOpenFormQuery
  {
    /// <summary>
    /// Computed when the query is constructed, that is when the queue is built, not when it runs.
    /// It is true only if the settings disable promos while a global message is showing.
    /// </summary>
    private readonly bool _notShow;

    public AutoOpenAgressivePackFormQuery()
      : base(FormType.AggressivePackItemsForm, priority: 3)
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

      if(!AppModel.Settings.Features.AggressivePacks.Enabled)
        return false;

      var registrationAt = user.Stats.LastSignInTimePrev;
      // Since && binds tighter than ||, each line is one rejection case. The event checks are the
      // inverse of the treasure box query's: with no events, or with a gift discount after the
      // first sign-in today, this query passes and that one fails; in the other cases it is the
      // reverse.
      if(registrationAt == null
        || QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user)
        || user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null
        || user.GlobalEvents.GiftDiscount != null && user.Stats.IsFirstSignInToday)
        return false;

      var state = user.Quests.GetFirstDepositState();
      // Without a first-deposit quest state there is nothing to show in the form.
      if(state == null)
        return false;

      AppViewModel.Forms.Open(Type, new AggressivePackFormContext.State
      {
        QuestStateRef = UserRef.Make(user, state),
        ShowBackButton = false,
      });
      return true;
    }
  }
}
