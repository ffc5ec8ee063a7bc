/*
 * Builds a generic error message for any fault. CanProcess accepts everything, null included, so
 * this handler matches every fault. The main text and steps depend on the error source, and the
 * dialog always offers Ok, Relogin and Support.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;
using DialogResult = Assets.ViewModel.Popups.DialogResult;

namespace Assets.Model.Common.Errors.Handlers
{
    public class UnknownErrorHandler : ErrorHandler
    {
        public override bool CanProcess(FaultDto faultDto)
        {
            return true;
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            // Only authentication and sign-in have their own text and steps A. Auto-refresh and
            // every other source get the game-command text and steps D.
            switch (source)
            {
                case ErrorSource.Auth:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringAuthentication");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsA);
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringSingIn");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsA);
                    break;
                default:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringGameCommandExecution");
                    result.StepsMessage = GetSteps(StepsTypeId.StepsD);
                    break;
            }

            result.ExceptionMessage =
                GetExceptionMessage(faultDto) +
                Environment.NewLine +
                GetUserInfo();

            return result;
        }

        public override DialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // The flags combine, so the dialog shows all three buttons whatever the source.
            return DialogResult.Ok | DialogResult.Relogin | DialogResult.Support;
        }
    }
}
