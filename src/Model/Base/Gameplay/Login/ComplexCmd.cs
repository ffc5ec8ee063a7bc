using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Assets.ViewModel;
namespace Assets.Model.Base.Gameplay.Login
{
    using System;
    using System.Reflection;
    using Assets.Model.Common.Logging;
    using Assets.Model.Network.GameServer;
    using Assets.Model.Network.GameServer.Dto;
    using ViewModel.Base;

    public class ComplexCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        readonly Action<Action<Exception>>[] _steps;
        int _i;

        volatile Action _stopCallback;

        public ComplexCmd(params Action<Action<Exception>>[] steps)
            : base("ComplexCmd")
        {
            _steps = steps;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Handle(null);
        }

        public void Stop(Action callback)
        {
            _stopCallback = callback;
        }

        private void Handle(Exception ex)
        {
            if (StopIfNeed()) return;

            try
            {
                if (ex != null)
                {
                    OnError(ex);
                }
                else
                if (_i < _steps.Length)
                {
                    try
                    {
                        _steps[_i++](Handle);
                    }
                    catch (Exception ex2)
                    {
                        OnError(ex2);
                    }
                }
                else
                {
                    OnOk();
                }
            }
            catch (Exception ex2)
            {
                OnError(ex2);
            }
        }

        private void OnError(Exception ex)
        {
            if (StopIfNeed()) return;

            FaultDto = new FaultDto(ex);
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            if (StopIfNeed()) return;

            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private bool StopIfNeed()
        {
            try
            {
                if (_stopCallback == null) return false;

                AppModel.MainThread.DispatchOrEnqueue("ComplexCmd.Stop", _stopCallback);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error at execution callback! Restarting...", ex);
                AppViewModel.Restart();
                return true;
            }
        }
    }
}
