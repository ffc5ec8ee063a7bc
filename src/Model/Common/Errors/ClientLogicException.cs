/*
 * Exception for client-side logic failures with an optional ErrorCode. The overloads format the
 * message with String.Format and chain down to the two base constructors.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Common.Errors
{
    public class ClientLogicException : Exception
    {
        /// <summary>
        /// Left at the default ErrorCode value by every overload that takes no code.
        /// </summary>
        public ErrorCode Code;

        public ClientLogicException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The cast picks the (message, inner) overload. A bare null would match several
        /// two-argument overloads and not compile.
        /// </summary>
        public ClientLogicException(string message)
            : this(message, (Exception) null)
        {
        }

        /// <summary>
        /// The format overloads throw FormatException, before this exception is created, when the
        /// placeholders do not match the arguments.
        /// </summary>
        public ClientLogicException(string format, object arg0) :
            this(String.Format(format, arg0))
        {
        }

        public ClientLogicException(string format, object arg0, object arg1) :
            this(String.Format(format, arg0, arg1))
        {
        }

        public ClientLogicException(string format, params object[] args) : 
            this(String.Format(format, args))
        {
        }

        public ClientLogicException(ErrorCode code, string message, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }

        public ClientLogicException(ErrorCode code, string message)
            : this(code, message, (Exception) null)
        {
        }

        public ClientLogicException(ErrorCode code, string format, object arg0) :
            this(code, String.Format(format, arg0))
        {
        }

        public ClientLogicException(ErrorCode code, string format, object arg0, object arg1) :
            this(code, String.Format(format, arg0, arg1))
        {
        }

        public ClientLogicException(ErrorCode code, string format, params object[] args) :
            this(code, String.Format(format, args))
        {
        }
    }
}
