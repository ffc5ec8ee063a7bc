/*
 * Describes a failure, either with a code and message parsed from a server fault reply or built
 * from a caught exception. JsonSkip keeps the exception out of JSON.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer.Dto
{
    public class FaultDto
    {
        [Json("c")]
        public int Code;

        [Json("m")]
        public string Message;

        [JsonSkip]
        public Exception Exception;

        public FaultDto()
        {
        }

        /// <summary>
        /// Only a ClientLogicException supplies a code; any other exception leaves Code at 0.
        /// </summary>
        public FaultDto(Exception e)
        {
            var clientEx = e as ClientLogicException;
            if (clientEx != null)
            {
                Code = (int) clientEx.Code;
            }
            Exception = e;
            Message = e.Message;
        }

        public ErrorCode ErrorCode
        {
            get { return (ErrorCode) Code; }
        }

        public override string ToString()
        {
            // The exception type and stack trace are added only when an exception is held.
            return Exception == null
                ? string.Format("Code {0}: {1}", Code, Message)
                : string.Format("Code {0}: {1}\n{2}\n{3}", Code, Message, Exception.GetType().FullName,
                                Exception.StackTrace);
        }
    }
}
