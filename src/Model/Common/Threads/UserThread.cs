using System;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Normalization;

namespace Assets.Model.Common.Threads
{
    /// <summary>
    /// Runs the signed-in user's state on in time for one session: it normalizes the user every
    /// second and sends the periodic AutoRefresh request at the pace the server asks for. It makes
    /// no request while an edit command is in flight, while suspended, or while a refresh is
    /// still out.
    /// </summary>
    public sealed class UserThread : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public const int TickMs = 1000;

        private readonly Thread _thread;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private volatile bool _backgroundGameCmdAllowed = true;
        private volatile bool _suspended;
        private volatile AutoRefreshCmd _refresh;
        private DateTime _lastRefresh = DateTime.UtcNow;

        public UserThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UserThread" };
            _thread.Start();
        }

        /// <summary>
        /// False while a user edit command waits for the server, so that no refresh reply is
        /// applied in between.
        /// </summary>
        public bool BackgroundGameCmdAllowed
        {
            get { return _backgroundGameCmdAllowed; }
            set { _backgroundGameCmdAllowed = value; }
        }

        public bool Suspended
        {
            get { return _suspended; }
            set { _suspended = value; }
        }

        private void Run()
        {
            while (!_stop.WaitOne(TickMs))
            {
                if (_suspended)
                    continue;

                try
                {
                    Normalize();
                    Refresh();
                }
                catch (Exception e)
                {
                    Log.Error("UserThread tick failed", e);
                }
            }
        }

        private static void Normalize()
        {
            // The user stays locked while a command edits it; the next tick tries again.
            using (var user = AppModel.TryEditUser())
            {
                if (user != null)
                    Normalizer.Normalize(user);
            }
        }

        private void Refresh()
        {
            var settings = AppModel.Settings.GameServer;
            if (settings == null || !settings.AutoRefreshEnabled || settings.UserRefreshTimeoutSec <= 0)
                return;
            if (_refresh != null || !_backgroundGameCmdAllowed)
                return;
            if ((DateTime.UtcNow - _lastRefresh).TotalSeconds < settings.UserRefreshTimeoutSec)
                return;

            _lastRefresh = DateTime.UtcNow;
            var cmd = new AutoRefreshCmd();
            _refresh = cmd;
            cmd.IfFinished(c => _refresh = null);
            try
            {
                cmd.Execute();
            }
            catch
            {
                _refresh = null;
                throw;
            }
        }

        /// <summary>
        /// Stops the loop and aborts a refresh that is still out.
        /// </summary>
        public void Dispose()
        {
            _stop.Set();
            var cmd = _refresh;
            if (cmd != null)
                cmd.Abort();
            if (Thread.CurrentThread != _thread)
                _thread.Join(TickMs);
        }
    }
}
