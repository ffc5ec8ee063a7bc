/*
 * Decides when to leave the loading scene for the intro, using one timer with two stages and an
 * intro-testing command. The intro opens once 2000 ms have passed and the command is done. If the
 * command is still not done 10000 ms after the start, the intro opens with forceDefault set to
 * true. Its state is static and is reset on each call to Switch.
 */
using System;
using System.Threading;
using Assets.Dependencies.Helpers;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Gameplay.ABTesting;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// При переключении со сцены загрузки, задает таймер размышления
    /// </summary>
    public static class IntroLoadingSwitcher
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Минимальный таймаут перед открытием интро без остановки анимации
        /// </summary>
        public const int MinTimeout = 2000;

        /// <summary>
        /// Максимальный таймаут после которого будет показано интро
        /// </summary>
        public const int MaxTimeout = 10000;

        /// <summary>
        /// Callback run once on switching; its argument is true when the maximum timeout forced the
        /// switch.
        /// </summary>
        private static Action<bool> _onSceneSwitching;

        private static Timer _timer;
        /// <summary>
        /// Also set when there is no device id or when the switch has already happened, so a late
        /// command result does nothing.
        /// </summary>
        private static bool _cmdIsFinished;
        private static bool _timerMinTimeout;
        private static bool _timerMaxTimeout;

        public static void ResumeTimer()
        {
            if (_timer == null)
                return;

            _timerMinTimeout = false;
            // Clears the first stage and restarts the full 2000 ms wait, so the next firing counts
            // as the first one again.
            _timer.Change(MinTimeout, Timeout.Infinite);

            Log.Info("Resume timer");
        }

        public static void SuspendTimer()
        {
            if (_timer == null)
                return;

            _timerMinTimeout = false;
            // Pauses the timer without disposing it, so ResumeTimer can restart it.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            Log.Info("Suspend timer");
        }

        public static void StopTimer()
        {
            if (_timer == null)
                return;

            // After disposal the field is null, and Resume and Suspend do nothing.
            _timer.Dispose();
            _timer = null;

            Log.Info("Stop timer");
        }

        public static void Switch(Action<bool> action)
        {
            _onSceneSwitching = action;
            _cmdIsFinished = false;
            _timerMinTimeout = false;
            _timerMaxTimeout = false;

            // Таймер будет работать до открытия любого диалога! 
            _timer = new Timer(state => AppModel.MainThread.DispatchOrEnqueue("TimerCallback", TimerCallback), null, MinTimeout, Timeout.Infinite);

            // With no device id the command is skipped and counted as finished, so the first timer
            // firing switches at once.
            string deviceId = DeviceManager.GetUniqueDeviceIdentifier();
            if (string.IsNullOrEmpty(deviceId))
                _cmdIsFinished = true;
            else
                new IntroTestingCmd(deviceId.GetHashCode())
                    .IfFinished(cmd =>
                    {
                        if (_cmdIsFinished)
                            return;

                        _cmdIsFinished = true;

                        // The command only triggers the switch if the 2000 ms stage has passed and
                        // the maximum has not.
                        if (_timerMinTimeout && !_timerMaxTimeout)
                            SwitchToIntroScene();
                    })
                    .Execute();
        }

        private static void TimerCallback()
        {
            // First firing: switch now if the command is done, otherwise wait the remaining 8000
            // ms so the second firing comes at 10000 ms.
            if (!_timerMinTimeout)
            {
                _timerMinTimeout = true;
                if (_cmdIsFinished)
                    SwitchToIntroScene();
                else
                    _timer.Change(MaxTimeout - MinTimeout, Timeout.Infinite);
            }
            else
            {
                // Second firing: the command took too long, so the switch is forced with the
                // default flag.
                _timerMaxTimeout = true;
                SwitchToIntroScene(true);
            }
        }

        private static void SwitchToIntroScene(bool forceDefault = false)
        {
            // Stops the timer before the callback so no further firing can switch a second time.
            StopTimer();

            _cmdIsFinished = true;

            if (_onSceneSwitching != null)
                _onSceneSwitching(forceDefault);
        }
    }
}
