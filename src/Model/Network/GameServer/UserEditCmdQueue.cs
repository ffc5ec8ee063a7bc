/*
 * Serializes user edit commands: at most one runs and one more may wait, and a further request
 * while one is waiting throws. Commands call ExecutePendingCommand when they succeed, UndoCommands
 * on error and CancelCommands when their local step fails. While a command is active, background
 * game commands are disallowed and StateChanged reports how blocked the UI is.
 */
using System;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Model.Network.GameServer
{
   public static class UserEditCmdQueue
   {
      public static event Action<UserEditState> StateChanged;

      private static IUserEditCmdQueueable _executingCmd;
      private static IUserEditCmdQueueable _pendingCmd;

      public static void ExecuteCommand(IUserEditCmdQueueable cmd)
      {
         // For example, with A running and B pending, a call for C throws and leaves A and B as
         // they are.
         if (_pendingCmd != null)
            throw new Exception("User Editing is blocked");

         if (_executingCmd != null)
         {
            // The pending command is not started now; ExecutePendingCommand starts it once the
            // running one succeeds.
            _pendingCmd = cmd;
            OnStateChanged (UserEditState.ClickersBlocked);
            return;
         }

         OnStateChanged(cmd.IsUiBlocker ? UserEditState.Blocked : UserEditState.ClickersBlocked);
         AppModel.BackgroundGameCmdAllowed = false;

         _executingCmd = cmd;
         _executingCmd.ExecuteImpl();
      }

      public static void ExecutePendingCommand()
      {
         // Promotes the pending command. With none waiting, editing is unblocked and background
         // commands are allowed again.
         _executingCmd = _pendingCmd;

         if (_executingCmd == null)
         {
            OnStateChanged(UserEditState.Unblocked);
            AppModel.BackgroundGameCmdAllowed = true;
            return;
         }

         _pendingCmd = null;
         OnStateChanged(_executingCmd.IsUiBlocker ? UserEditState.Blocked : UserEditState.ClickersBlocked);

         _executingCmd.ExecuteImpl();
      }

      public static void CancelCommands()
      {
         // The running command is dropped without Undo, while the pending one gets its cancel
         // notification.
         _executingCmd = null;

         if (_pendingCmd != null)
         {
            _pendingCmd.CancelImpl();
            _pendingCmd = null;
         }
      }

      public static void UndoCommands()
      {
         if (_executingCmd != null)
         {
            _executingCmd.UndoImpl();
            _executingCmd = null;
         }

         if (_pendingCmd != null)
         {
            _pendingCmd.CancelImpl();
            _pendingCmd = null;
         }

         OnStateChanged(UserEditState.Unblocked);
         AppModel.BackgroundGameCmdAllowed = true;
      }

      public static void OnStateChanged (UserEditState value)
      {
         // Copying the event to a local avoids a race with unsubscription between the null check
         // and the call.
         var handler = StateChanged;
         if (handler != null)
            handler (value);
      }
   }
}
