/*
 * Opens the newest battle report by itself when new messages arrive, for low-level users.
 * Initialize sets a flag so the first Refresh after setup is skipped. Later refreshes, triggered
 * by OnMessagesAdded, take the message with the latest body time and open it in the battle result
 * form unless a filter rejects it. Subclasses can change the level range and handle the report
 * themselves through TryShowBattle. OnAutoReportOpen fires after the form opens.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene
{
  public class AutoReportOpeningContext : RefreshableContext
  {
    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action OnAutoReportOpen = () => { };

    [UsedImplicitly]
    private bool _isFirstRefresh;

    [UsedImplicitly]
    public AutoReportOpeningContext()
    { }

    protected override void Initialize(UserReadContext user)
    {
      _isFirstRefresh = true;
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(user.Messages.OnMessagesAdded);
    }

    protected override void Refresh(UserReadContext user)
    {
      // Игнорируем первый вызов Refresh().
      if(_isFirstRefresh)
      {
        _isFirstRefresh = false;
        return;
      }

      var report = user.Messages.Repository.Messages
        .OrderByDescending(m => m.Body == null ? null : (object)m.Body.Time)
        .FirstOrDefault();
      // Rejects a missing message, one without battle result data, one already read, one already
      // on screen, a user outside the level range, and an attacker id equal to the negated current
      // user id.
      if(report == null
        || !report.HasBattleResultData
        || report.Header.IsRead
        || CheckIfReportIsOpened(report.Header.Id)
        || !CheckIfUserLevelSuitsRange(user)
        || report.Body.BattleResult.AttackerUserId == -1 * AppModel.UserId)
        return;

      // When a subclass handles the report itself and returns true, the form is not opened.
      if(TryShowBattle(user, report))
        return;

      OpenReport(report.Header.Id);
    }

    protected virtual bool TryShowBattle(UserReadContext user, Message report)
    {
      return false;
    }

    protected virtual bool CheckIfUserLevelSuitsRange(UserReadContext user)
    {
      // Default range is level 20 or below: level 20 passes, level 21 does not.
      return user.Experience.Level <= 20;
    }

    /// <summary>
    /// Prevents reopening a report that the battle result form is already showing.
    /// </summary>
    private static bool CheckIfReportIsOpened(long reportId)
    {
      var form = AppViewModel.Forms.CurrentForm;
      if(form == null
        || form.Type != FormType.BattleResultForm)
        return false;

      var formState = form.CurrentContextState as BattleResultContext.State;
      return formState != null
        && formState.MessageId == reportId;
    }

    private void OpenReport(long reportId)
    {
      AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = reportId });
      OnAutoReportOpen();
    }
  }
}
