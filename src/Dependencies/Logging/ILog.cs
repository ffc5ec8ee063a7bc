/*
 * Defines a logging contract with four levels: debug, info, warn and error. Each level has the
 * same members: a plain message, a message with an exception and an optional Unity object context,
 * and several format-string variants.
 */
using System;
using UnityEngine;

namespace Assets.Dependencies.Logging
{
    public interface ILog
    {
        // debug
        void Debug(object message);
        /// <summary>
        /// The context parameter defaults to null, so callers may pass only the message and the
        /// exception.
        /// </summary>
        void Debug(object message, Exception exception, UnityEngine.Object context = null);
        void DebugFormat(string format, params object[] args);
        /// <summary>
        /// These one-, two- and three-argument overloads let callers format without the array that
        /// the params overload needs.
        /// </summary>
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        /// <summary>
        /// The IFormatProvider controls culture-specific formatting of the arguments, such as
        /// number and date styles.
        /// </summary>
        void DebugFormat(IFormatProvider provider, string format, params object[] args);

		// info
		void Info(object message);
        void Info(object message, Exception exception, UnityEngine.Object context = null);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);

        // warn
        void Warn(object message);
        void Warn(object message, Exception exception, UnityEngine.Object context = null);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

		// error
		void Error(object message);
        void Error(object message, Exception exception, UnityEngine.Object context = null);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
    }
}
