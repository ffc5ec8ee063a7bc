/*
 * Tracks a command's lifecycle and calls the handlers registered for it. The state moves to Active
 * on OnStarting, to Finishing on OnOk or OnError, and back to Inactive on OnFinished. A call out
 * of order is logged and ignored, and OnCancelled is accepted only while Inactive and leaves the
 * state unchanged. Each handler can be set once. Handlers run at once, or are queued to the main
 * thread's event queue when the notifier was created on the main thread and is called from another
 * thread.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;

namespace Assets.Model.Network.GameServer.Utils
{
   public class CmdNotifier<TCmd>
      where TCmd : ICmd
   {
      private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

      private readonly TCmd _cmd;

      private CmdState _state;

      private Action<TCmd> _onCancelled;
      private Action<TCmd> _onStarting;
      private Action<TCmd> _onOk;
      private Action<TCmd> _onError;
      private Action<TCmd> _onFinished;

      /// <summary>
      /// True when the notifier was created on the main thread; handlers are then delivered on the
      /// main thread.
      /// </summary>
      private bool _enqueueToMainThread;

      public CmdNotifier (TCmd cmd)
      {
         _cmd = cmd;
         _enqueueToMainThread = AppModel.MainThread.IsCurrent;
      }
      /// <summary>
      /// After this, handlers run on whichever thread reports the state change.
      /// </summary>
      public void SwitchToSyncMode ()
      {
         _enqueueToMainThread = false;
      }

      #region Subscription

      public void SetOnCancelled (Action<TCmd> action)
      {
         if (action == null) throw new ArgumentNullException ("action");

         // A second registration throws instead of replacing or chaining the first handler.
         if (_onCancelled != null) throw new InvalidOperationException ("OnCancelled action is already set");

         _onCancelled = action;
      }
      public void SetOnStarting (Action<TCmd> action)
      {
         if (action == null) throw new ArgumentNullException ("action");

         if (_onStarting != null) throw new InvalidOperationException ("OnStarting action is already set");

         _onStarting = action;
      }
      public void SetOnOk (Action<TCmd> action)
      {
         if (action == null) throw new ArgumentNullException ("action");

         if (_onOk != null) throw new InvalidOperationException ("OnOk action is already set");

         _onOk = action;
      }
      public void SetOnError (Action<TCmd> action)
      {
         if (action == null) throw new ArgumentNullException ("action");

         if (_onError != null) throw new InvalidOperationException ("OnError action is already set");

         _onError = action;
      }
      public void SetOnFinished (Action<TCmd> action)
      {
         if (action == null) throw new ArgumentNullException ("action");

         if (_onFinished != null) throw new InvalidOperationException ("OnFinished action is already set");

         _onFinished = action;
      }

      #endregion

      #region State

      public void OnCancelled ()
      {
         if (_state != CmdState.Inactive)
         {
            Log.ErrorFormat ("{0}: invalid command state {1}, OnCancelled() expected Inactive", _cmd.Tag, _state);
            return;
         }

         Dispatch (_onCancelled);
      }

      public void OnStarting ()
      {
         if (_state != CmdState.Inactive)
         {
            Log.ErrorFormat ("{0}: invalid command state {1}, OnStarting() expected Inactive", _cmd.Tag, _state);
            return;
         }

         _state = CmdState.Active;
         Dispatch (_onStarting);
      }

      public void OnOk ()
      {
         if (_state != CmdState.Active)
         {
            Log.ErrorFormat ("{0}: invalid command state {1}, OnOk() expected Active", _cmd.Tag, _state);
            return;
         }

         // Finishing lets OnFinished follow either OnOk or OnError, and rejects a second OnOk or
         // OnError.
         _state = CmdState.Finishing;
         Dispatch (_onOk);
      }

      public void OnError ()
      {
         if (_state != CmdState.Active)
         {
            Log.ErrorFormat ("{0}: invalid command state {1}, OnError() expected Active", _cmd.Tag, _state);
            return;
         }

         _state = CmdState.Finishing;
         Dispatch (_onError);
      }

      public void OnFinished ()
      {
         if (_state != CmdState.Finishing)
         {
            Log.ErrorFormat ("{0}: invalid command state {1}, OnFinished() expected Finishing", _cmd.Tag, _state);
            return;
         }

         // Back to Inactive, so the same notifier can track another run.
         _state = CmdState.Inactive;
         Dispatch (_onFinished);
      }

      private void Dispatch (Action<TCmd> action)
      {
         // With no handler registered there is nothing to call; the state change has already been
         // made by the caller.
         if (action == null)
            return;

         try
         {
            // For example, if the notifier was created on the main thread and is called from a
            // worker, the handler is queued under the command's tag; if it is called on the main
            // thread, the handler runs immediately.
            if (!_enqueueToMainThread || AppModel.MainThread.IsCurrent)
               action (_cmd);
            else
            {
               EventQueue queue = AppModel.MainThread.EventQueue;
               // Without an event queue, the notification is dropped.
               if (queue == null) return;
               queue.Enqueue (_cmd.Tag, action, _cmd);
            }
         }
         catch (Exception ex)
         {
            // Handler exceptions are logged here and do not reach the code that reported the state
            // change.
            Log.Error (string.Format ("{0}: notification error - {1}", _cmd.Tag, ex.Message), ex);
         }
      }

      #endregion
   }
}
