/*
 * User edit commands whose local changes are rolled back through Undo if the server reports an
 * error. Execute opens an edit context and hands the command to UserEditCmdQueue, which calls
 * ExecuteImpl to send it. OnStarting runs Validate and PreEdit on the current user data. On
 * success, Edit (partial refresh) or EditOnFullUserRefresh (full refresh) runs and the queue
 * starts the pending command. On error, the queue undoes the running command and cancels the
 * pending one before HandleError reports the fault.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;
using System;

namespace Assets.Model.Network.GameServer
{
   public abstract class UserEditCmd<TIn, TOut> : UserCmd<TIn, TOut>, IUserEditCmdQueueable
   {
      /// <summary>
      /// Read by the queue so that it reports Blocked instead of ClickersBlocked while this command
      /// runs.
      /// </summary>
      private bool _isUiBlocker;

      protected UserEditCmd()
      {
      }

      bool IUserEditCmdQueueable.IsUiBlocker
      {
         get { return _isUiBlocker; }
      }

      void IUserEditCmdQueueable.ExecuteImpl()
      {
         ExecuteImpl();
      }

      void IUserEditCmdQueueable.UndoImpl()
      {
         // Runs inside the edit context that OnError opened, with Full normalization mode set
         // before Undo changes the data.
         UserEditContext context = UserEditContext.Current;
         Normalizer.SetMode(context, NormalizationMode.Full, true);
         Undo(context, Request.Value);
      }

      void IUserEditCmdQueueable.CancelImpl()
      {
         Notifier.OnCancelled();
      }

      public UserEditCmd<TIn, TOut> BlockUi()
      {
         _isUiBlocker = true;
         return this;
      }

      /// <summary>
      /// Each notifier handler can be set only once, so calling IfCancelled and then
      /// IfCancelledOrError throws InvalidOperationException.
      /// </summary>
      public UserEditCmd<TIn, TOut> IfCancelled(Action<IGameCmd> handler)
      {
         Notifier.SetOnCancelled(handler);
         return this;
      }

      public UserEditCmd<TIn, TOut> IfCancelledOrError(Action<IGameCmd> handler)
      {
         Notifier.SetOnCancelled(handler);
         Notifier.SetOnError(handler);
         return this;
      }

      protected virtual void Validate(UserReadContext user, TIn input)
      {
      }

      protected virtual void PreEdit(UserEditContext user, TIn input)
      {
      }

      protected virtual void Edit(UserEditContext user, TIn input, TOut output)
      {
      }

      protected virtual void EditOnFullUserRefresh(UserEditContext user, TIn input, TOut output)
      {
      }

      protected virtual void Undo(UserEditContext user, TIn input)
      {
      }

      protected virtual void HandleError(FaultDto faultDto)
      {
         base.OnError(faultDto);
      }

      public sealed override void Execute()
      {
         // The queue and OnStarting work on UserEditContext.Current, so an edit context has to be
         // open for the whole call.
         using (AppModel.EditUserOrUseCurrent())
            UserEditCmdQueue.ExecuteCommand(this);
      }

      protected sealed override bool OnStarting()
      {
         UserEditContext context = UserEditContext.Current;

         // If Validate or PreEdit throws, the queue is cleared before the exception propagates, so
         // a pending command gets its cancel notification.
         try
         {
            Validate(context, Request.Value);
            PreEdit(context, Request.Value);
            Normalizer.SetMode(context, NormalizationMode.Light, true);
         }
         catch (Exception)
         {
            UserEditCmdQueue.CancelCommands();
            throw;
         }

         return false;
      }

      protected sealed override void OnOkFull(TOut output)
      {
         using (var context = AppModel.EditUser())
         {
            // On a full refresh Edit is not called; EditOnFullUserRefresh handles the reloaded
            // data instead.
            Normalizer.SetMode(context, NormalizationMode.Full, false);
            EditOnFullUserRefresh(context, Request.Value, output);

            // continue in user edit mode
            UserEditCmdQueue.ExecutePendingCommand();
         }
      }

      protected sealed override void OnOkPartial(TOut output)
      {
         using (var context = AppModel.EditUser())
         {
            Normalizer.SetMode(context, NormalizationMode.Full, true);

            // Applies the server's result to local data. The next queued command starts only after
            // this, inside the same edit context.
            Edit(context, Request.Value, output);

            // continue in user edit mode
            UserEditCmdQueue.ExecutePendingCommand();
         }
      }

      protected sealed override void OnError(FaultDto faultDto)
      {
         using (AppModel.EditUserOrUseCurrent())
         {
            // Undo runs before HandleError, so error handlers see data that has already been
            // rolled back.
            UserEditCmdQueue.UndoCommands();
            HandleError(faultDto);
         }
      }

      /// <summary>
      /// Called by the queue when this command's turn comes; base.Execute starts the actual
      /// request.
      /// </summary>
      protected virtual void ExecuteImpl()
      {
         base.Execute();
      }
   }
}
