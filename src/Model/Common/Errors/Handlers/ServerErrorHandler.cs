/*
 * Recognises faults caused by HTTP 500, 404 or 503 responses and turns them into a user-facing
 * error. CanProcess relies on IsHttpError, which digs the status code out of the WebException
 * wrapped in the fault. GetMessage and GetButtons then build the message text, a steps hint, a
 * technical text and the dialog buttons from the same fault and its source.
 */
using System;
using System.Net;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;
using DialogResult = Assets.ViewModel.Popups.DialogResult;

namespace Assets.Model.Common.Errors.Handlers
{
    public class ServerErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Matches only when the fault wraps a WebException that carries an HTTP response with one
        /// of the three listed status codes; any other fault, null included, gives false.
        /// </summary>
        public override bool CanProcess(FaultDto faultDto)
        {
            return
                IsHttpError(faultDto, HttpStatusCode.InternalServerError) ||
                IsHttpError(faultDto, HttpStatusCode.NotFound) ||
                IsHttpError(faultDto, HttpStatusCode.ServiceUnavailable);
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            // Authentication, sign-in and auto-refresh share steps A. Every other source, game
            // commands included, falls to the default with steps D.
            switch (source)
            {
                case ErrorSource.Auth:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringAuthentication");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsA);
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringSingIn");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsA);
                    break;
                case ErrorSource.AutoRefresh:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringAutorefresh");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsA);
                    break;
                default:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringGameCommandExecution");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsD);
                    break;
            }

            // The technical text is the fault's exception message and the user info from the base
            // class, on separate lines.
            result.ExceptionMessage = GetExceptionMessage(faultDto) + Environment.NewLine + GetUserInfo();

            return result;
        }

        public override DialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // Support is offered only for game-command failures. The flags combine, so that case
            // shows both Ok and Support.
            return source == ErrorSource.GameCommand ? DialogResult.Support | DialogResult.Ok : DialogResult.Ok;
        }

        public bool IsHttpError(FaultDto faultDto, HttpStatusCode code)
        {
            // A null fault, an exception that is not a WebException, or a WebException without an
            // HttpWebResponse all give false rather than throwing.
            var webException = faultDto != null ? faultDto.Exception as WebException : null;
            if (webException == null)
                return false;

            var httpWebResponse = webException.Response as HttpWebResponse;
            if (httpWebResponse == null)
                return false;

            return httpWebResponse.StatusCode == code;
        }
    }
}
