/*
 * Debug hooks for command processing. The setters, callable from any thread, raise one-shot flags
 * or toggle a permanent pause under one lock. CommandProcess, run on the command path, consumes
 * those flags to inject delays or errors.
 */
using System;
using System.Threading;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Common.Debugging
{
    public class DebugManager
    {
        private readonly object _syncObject = new object();

        private bool _commandWithPause;
        private bool _commandWithPauseAndError;
        private bool _allCommandsWithPause;
        private ErrorCode? _nextLogicExceptionCode;

        public void SetPauseForNextCommand()
        {
            lock (_syncObject)
            {
                _commandWithPause = true;
            }
        }

        public void SetPauseAndErrorForNextCommand()
        {
            lock (_syncObject)
            {
                _commandWithPauseAndError = true;
            }
        }

        public void ToggleAllCommandsPause()
        {
            lock (_syncObject)
            {
                _allCommandsWithPause = !_allCommandsWithPause;
            }
        }

        public void SetNextLogicException(ErrorCode code)
        {
            lock (_syncObject)
            {
                _nextLogicExceptionCode = code;
            }
        }

        /// <summary>
        /// Snapshots and clears the one-shot flags in a single lock, so each request affects only
        /// the next call, while the all-commands toggle stays. Precedence: a pending ErrorCode
        /// throws ClientLogicException; else the toggle sleeps 2 s; else a pause sleeps 5 s; else
        /// pause-and-error sleeps 5 s and then throws. One-shot pauses requested while the toggle
        /// is on are cleared without effect. The sleeps block the calling thread.
        /// </summary>
        public void CommandProcess()
        {
            bool commandWithPause;
            bool commandWithPauseAndError;
            bool allCommandWithPause;
            ErrorCode? nextLogicExceptionCode;
            lock (_syncObject)
            {
                commandWithPause = _commandWithPause;
                commandWithPauseAndError = _commandWithPauseAndError;
                allCommandWithPause = _allCommandsWithPause;
                nextLogicExceptionCode = _nextLogicExceptionCode;
                _commandWithPause = false;
                _commandWithPauseAndError = false;
                _nextLogicExceptionCode = null;
            }

            if (nextLogicExceptionCode.HasValue)
            {
                throw new ClientLogicException(nextLogicExceptionCode.Value, "dummy error");
            }

            if (allCommandWithPause)
            {
                Thread.Sleep(2000);
            }
            else if (commandWithPause)
            {
                Thread.Sleep(5000);
            }
            else if (commandWithPauseAndError)
            {
                Thread.Sleep(5000);
                throw new Exception("dummy error");
            }
        }

        public static void DebugHelper()
        {
        }
    }
}
