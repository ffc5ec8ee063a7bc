/*
 * Declares the logging contract used across the code: four severity levels, Debug, Info, Warn and
 * Error, each with the same seven overloads. A caller picks a plain message, a message with an
 * exception and a Unity object, or a composite format string whose arguments are passed singly, as
 * an array, or together with a format provider.
 */
using System;

namespace Assets.Model.Base.Common.Logging
{
    public interface ILog
    {
        void Debug(object message);
        /// <summary>
        /// Carries an exception along with the message; the Unity object is optional and is null
        /// when a caller leaves it out.
        /// </summary>
        void Debug(object message, Exception exception, UnityEngine.Object context = null);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        /// <summary>
        /// The provider governs culture-specific formatting of the arguments, such as number and
        /// date separators.
        /// </summary>
        void DebugFormat(IFormatProvider provider, string format, params object[] args);

        void Info(object message);
        void Info(object message, Exception exception, UnityEngine.Object context = null);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);

        void Warn(object message);
        void Warn(object message, Exception exception, UnityEngine.Object context = null);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception, UnityEngine.Object context = null);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
    }
}
