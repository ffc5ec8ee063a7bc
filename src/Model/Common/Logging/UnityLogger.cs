/*
 * Implements ILog for one named logger. Each public call first checks a level flag, which needs
 * both the matching process-wide LogManager flag and this logger's own IsEnabled. It then passes
 * the message to a private per-level handler. The handlers build text with WrapMessage, which
 * gives a time and thread header, the message, an optional exception and, for warnings and errors,
 * a stack trace. Info, warning and error text is left as a breadcrumb through
 * AppModel.Advertising. Errors are also reported to Crittercism as handled exceptions, either
 * directly or through the main-thread dispatcher.
 */
using Assets.Dependencies.Logging;
using System;
using System.Text;

using UnityEngine;
using Assets.Model;
using Assets.Dependencies.Advertising;
using Assets.Dependencies.Advertising.Crittercism;

namespace Assets.Model.Common.Logging
{
    public class UnityLogger : ILog
    {
        /// <summary>
        /// Shown in brackets in every wrapped header. LogManager caches this logger under the same
        /// string.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// New loggers start enabled, so only the global LogManager flags gate them until
        /// LogManager.Enable(name, false) clears IsEnabled.
        /// </summary>
        public UnityLogger(string name)
        {
            Name = name;
            // default
            IsEnabled = true;
        }

        /// <summary>
        /// Per-logger switch. Example: after LogManager.Disable(), IsWarnEnabled is false even
        /// though this stays true. After LogManager.Disable("Net"), only the logger named "Net"
        /// goes quiet.
        /// </summary>
        public bool IsEnabled { get; set; }
        public bool IsDebugEnabled { get { return LogManager.IsDebugEnabled && IsEnabled; } }
        public bool IsInfoEnabled { get { return LogManager.IsInfoEnabled && IsEnabled; } }
        public bool IsWarnEnabled { get { return LogManager.IsWarnEnabled && IsEnabled; } }
        public bool IsErrorEnabled { get { return LogManager.IsErrorEnabled && IsEnabled; } }
        
        /// <summary>
        /// Every public method has the same shape: test the level flag, then call the private
        /// handler. The Format overloads run string.Format only inside that test, so a disabled
        /// level never formats.
        /// </summary>
        public void Debug(object message)
        {
            if (IsDebugEnabled) { DebugImpl(message); }
        }

        public void Debug(object message, Exception exception, UnityEngine.Object context = null)
        {
            if (IsDebugEnabled) { DebugImpl(message, exception, context); }
        }

        // DebugFormat()'s methods need to make the call to the context underlying methods, that's why the redundant brackets is in use!

        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled) { DebugImpl((string.Format(format, args))); }
        }

        public void DebugFormat(string format, object arg0)
        {
            if (IsDebugEnabled) { DebugImpl((string.Format(format, arg0))); }
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            if (IsDebugEnabled) { DebugImpl((string.Format(format, arg0, arg1))); }
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebugEnabled) { DebugImpl((string.Format(format, arg0, arg1, arg2))); }
        }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsDebugEnabled) { DebugImpl(string.Format(provider, format, args)); }
        }

        private void DebugImpl(object message)
        {
            var wrappedMessage = WrapMessage(message, null, false);
        }

        private void DebugImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var wrappedMessage = WrapMessage(message, exception, false);
        }

        public void Info(object message)
        {
            if (IsInfoEnabled) { InfoImpl(message); }
        }

        public void Info(object message, Exception exception, UnityEngine.Object context = null)
        {
            if (IsInfoEnabled) { InfoImpl(message, exception, context); }
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled) { InfoImpl((string.Format(format, args))); }
        }

        public void InfoFormat(string format, object arg0)
        {
            if (IsInfoEnabled) { InfoImpl((string.Format(format, arg0))); }
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (IsInfoEnabled) { InfoImpl((string.Format(format, arg0, arg1))); }
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsInfoEnabled) { InfoImpl((string.Format(format, arg0, arg1, arg2))); }
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsInfoEnabled) { InfoImpl((string.Format(provider, format, args))); }
        }

        /// <summary>
        /// Info is wrapped without a stack trace and goes only to the breadcrumb trail, never to
        /// Crittercism.
        /// </summary>
        private void InfoImpl(object message)
        {
            var wrappedMessage = WrapMessage(message, null, false);
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
        }

        private void InfoImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var wrappedMessage = WrapMessage(message, exception, false);
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
        }

        public void Warn(object message)
        {
            if (IsWarnEnabled) { WarnImpl(message); }
        }

        public void Warn(object message, Exception exception, UnityEngine.Object context = null)
        {
            if (IsWarnEnabled) { WarnImpl(message, exception, context); }
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled) { WarnImpl((string.Format(format, args))); }
        }

        public void WarnFormat(string format, object arg0)
        {
            if (IsWarnEnabled) { WarnImpl((string.Format(format, arg0))); }
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (IsWarnEnabled) { WarnImpl((string.Format(format, arg0, arg1))); }
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsWarnEnabled) { WarnImpl((string.Format(format, arg0, arg1, arg2))); }
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled) { WarnImpl((string.Format(provider, format, args))); }
        }

        /// <summary>
        /// Warnings pass true, so WrapMessage adds a stack trace. Like info, they go only to the
        /// breadcrumb trail.
        /// </summary>
        private void WarnImpl(object message)
        {
            var wrappedMessage = WrapMessage(message, null, true);
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
        }

        private void WarnImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var wrappedMessage = WrapMessage(message, exception, true);
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
        }

        public void Error(object message)
        {
            if (IsErrorEnabled) { ErrorImpl(message); }
        }

        public void Error(object message, Exception exception, UnityEngine.Object context = null)
        {
            if (IsErrorEnabled) { ErrorImpl(message, exception, context); }
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled) { ErrorImpl((string.Format(format, args))); }
        }

        public void ErrorFormat(string format, object arg0)
        {
            if (IsErrorEnabled) { ErrorImpl((string.Format(format, arg0))); }
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (IsErrorEnabled) { ErrorImpl((string.Format(format, arg0, arg1))); }
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsErrorEnabled) { ErrorImpl((string.Format(format, arg0, arg1, arg2))); }
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled) { ErrorImpl(string.Format(provider, format, args)); }
        }

        /// <summary>
        /// With no exception to hand, Crittercism gets a MessageException holding only the first
        /// line of the message, while the breadcrumb keeps the full wrapped text.
        /// </summary>
        private void ErrorImpl(object message)
        {
            var wrappedMessage = WrapMessage(message, null, true);
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
            LogToCrittercism(MessageException.Make(message));
        }

        private void ErrorImpl(object message, Exception exception, UnityEngine.Object context)
        {
            var wrappedMessage = WrapMessage(message, exception, true);
			
            AppModel.Advertising.LeaveBreadcrumb(wrappedMessage);
            // A supplied exception is reported as it is, with its own stack. A MessageException is
            // built from the message only when exception is null.
            LogToCrittercism(exception ?? MessageException.Make(message));
        }

        /// <summary>
        /// Lets a plain message be reported through Crittercism.LogHandledException, which takes an
        /// exception. The private constructor routes all creation through Make.
        /// </summary>
        private class MessageException : Exception
        {
            private static readonly char[] NewLine = { '\r', '\n' };

            private MessageException(string message) : base(message) { }

            /// <summary>
            /// Cuts the text at the first CR or LF: "Save failed\r\nretry" becomes "Save failed". A
            /// null message gives an empty message.
            /// </summary>
            public static MessageException Make(object message)
            {
                string text;
                if(message == null)
                {
                    text = string.Empty;
                }
                else
                {
                    text = message.ToString();
                    var index = text.IndexOfAny(NewLine);
                    if(index >= 0)
                    {
                        text = text.Substring(0, index);
                    }
                }
                return new MessageException(text);
            }
        }

        /// <summary>
        /// Calls Crittercism at once when AppModel.MainThread.IsCurrentUnsafe is true. Otherwise it
        /// hands the same call to DispatchOrEnqueue under the name "Crittercism", capturing the
        /// exception in the lambda.
        /// </summary>
        private static void LogToCrittercism(Exception exception)
        {
            if(AppModel.MainThread.IsCurrentUnsafe)
            {
                Crittercism.LogHandledException(exception);
            } 
            else
            {
                AppModel.MainThread.DispatchOrEnqueue("Crittercism", () =>
                {
                    Crittercism.LogHandledException(exception);
                });
            }
        }

        /// <summary>
        /// Builds multi-line log text. Example for logger "Net" on thread 1 at frame 420:
        /// "12:03:05.120 (1, f.420) - [Net]" then the message line. Off the main thread, the ", f."
        /// part is left out. A null message gives an empty line.
        /// </summary>
        private string WrapMessage(object message, Exception ex, bool callstack)
        {
            var builder = new StringBuilder();

            // если это действительно Main thread UnityEngine, то всегда попадем
            var isMainThread = AppModel.MainThread.IsCurrentSafe;
            // The managed thread id lets lines from different threads be told apart, and it is
            // written on every thread.
            var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            builder
                // в любом потоке
                .Append(DateTime.Now.ToString("HH:mm:ss.fff"))
                .Append(" (").Append(threadId);
            // MainThread содержит фреймы unity
            if(isMainThread) { builder.Append(", f.").Append(Time.frameCount); }
            builder
                .Append(") - [").Append(Name).AppendLine("]")
                .AppendLine(message == null ? string.Empty : message.ToString());

            // A blank line separates the exception's ToString output, including its stack, from
            // the message.
            if(ex != null) builder.AppendLine().AppendLine(ex.ToString());

            if(callstack)
            {
                // Skips three frames: WrapMessage, the private handler and the public Warn/Error
                // method. The trace therefore starts at the code that logged. The Format overloads
                // call the handler directly, so they add no frame. The true argument asks for file
                // and line data where available.
                var st = new System.Diagnostics.StackTrace(3, true);
                builder.AppendLine().AppendLine("Logged").AppendLine(st.ToString());
            }

            return builder.ToString();
        }
    }
}
