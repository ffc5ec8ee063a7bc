/*
 * Decides on each Refresh whether to open the newest battle report by itself. Subscribe enables
 * OnMessagesAdded through Subscriber. The first Refresh after Initialize is ignored, so only later
 * calls can open anything. Each later Refresh takes the newest message and runs it through a chain
 * of checks. If none rejects it, OpenReport opens the battle result form for it and then raises
 * OnAutoReportOpen.
 */
using System;
using System.Linq;

using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene
{
  public class AutoReportOpeningContext : RefreshableContext
  {
    public event Action OnAutoReportOpen;

    /// <summary>
    /// Set by Initialize and cleared by the first Refresh, which then returns without looking at
    /// messages.
    /// </summary>
    private bool _isFirstRefresh;

    protected override void Initialize(Model.Gameplay.UserReadContext user)
    {
      _isFirstRefresh = true;
    }

    protected override void Subscribe(Model.Gameplay.UserReadContext user)
    {
      Subscriber.Enable(user.Messages.OnMessagesAdded);
    }

    protected override void Refresh(Model.Gameplay.UserReadContext user)
    {
      if(_isFirstRefresh)
      {
        _isFirstRefresh = false;
        return;
      }
      // Messages without a Body get a null key, which the default comparer ranks below any value,
      // so descending order puts them last.
      var message = user.Messages.Messages
        .OrderByDescending(m => m.Body == null ? null : (object)m.Body.Time)
        .FirstOrDefault();
      if (message == null)
        return;
      // A message with a body but no battle result is not opened. A message with no body at all
      // passes on to the header check.
      if (message.Body != null && message.Body.BattleResult == null)
        return;
      if(message.Header == null)
        return;
      if(CheckIfReportIsOpened(message.Header.Id))
        return;
      if(!CheckIfUserLevelSuitsRange(user))
        return;
      if(AppViewModel.MainScene.Context.Wizard.CheckIfWizardIsShown())
        return;
      OpenReport(message.Header.Id);
    }

    private static bool CheckIfUserLevelSuitsRange(Model.Gameplay.UserReadContext user)
    {
      // Automatic opening applies only to users at level 20 or below.
      return user.Experience.Level <= 20;
    }

    private static bool CheckIfReportIsOpened(long reportId)
    {
      var form = AppViewModel.Forms.CurrentForm;
      if(form == null || form.Type != FormType.BattleResultForm)
        return false;
      // The report counts as already open only when the current form is the battle result form and
      // its state holds the same message id.
      var state = form.GetRootContextState() as BattleResultContext.State;
      return state != null && state.MessageId == reportId;
    }

    private void OpenReport(long reportId)
    {
      AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = reportId });
      if (OnAutoReportOpen != null)
        OnAutoReportOpen();
    }
  }
}
