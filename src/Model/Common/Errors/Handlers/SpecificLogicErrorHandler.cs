/*
 * Handles four server error codes that need their own wording: an invalid client version, a banned
 * user or IP address, and another active session for the same user. CanProcess admits only those
 * codes. GetMessage then tries the three message builders in turn, and the first whose code
 * matches fills the shared CmdErrorMessage and returns true, so at most one builder writes to it.
 * The ban and session builders parse extra data as JSON from the fault's Message into the nested
 * DTOs, and GetButtons gives bans a Logoff button and everything else Ok.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization;
using Assets.ViewModel.Popups;
using DialogResult = Assets.ViewModel.Popups.DialogResult;

namespace Assets.Model.Common.Errors.Handlers
{
    public class SpecificLogicErrorHandler : ErrorHandler
    {
        public override bool CanProcess(FaultDto faultDto)
        {
            if (faultDto == null)
                return false;

            switch (faultDto.ErrorCode)
            {
                case ErrorCode.IpAddressIsBanned:
                case ErrorCode.UserIsBanned:
                case ErrorCode.AnotherUserSessionIsActive:
                case ErrorCode.Generic_InvalidClientVersion:
                    return true;
                default:
                    return false;
            }
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var errorMessage = new CmdErrorMessage();

            // The builders test disjoint codes, so for any fault CanProcess accepted exactly one
            // of them matches. If none matches, null is returned rather than an empty message.
            if (IsInvalidClientVersion(faultDto, errorMessage)
                || IsBannedUser(faultDto, errorMessage)
                || IsMoreThanOneClient(faultDto, errorMessage))
            {
                return errorMessage;
            }

            return null;
        }

        public override DialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            DialogResult result;
            // Banned users and banned addresses get Logoff in place of Ok. The two other accepted
            // codes fall through to Ok.
            switch (faultDto.ErrorCode)
            {
                case ErrorCode.UserIsBanned:
                case ErrorCode.IpAddressIsBanned:
                    result = DialogResult.Logoff;
                    break;
                default:
                    result = DialogResult.Ok;
                    break;
            }

            return result;
        }

        #region Specific error messages
        
        private bool IsInvalidClientVersion(FaultDto faultDto, CmdErrorMessage result)
        {
            if (faultDto.ErrorCode == ErrorCode.Generic_InvalidClientVersion)
            {
                result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-invalidClientVersion");
                return true;
            }

            return false;
        }

        private bool IsBannedUser(FaultDto faultDto, CmdErrorMessage result)
        {
            if (faultDto.ErrorCode != ErrorCode.UserIsBanned
                && faultDto.ErrorCode != ErrorCode.IpAddressIsBanned)
            {
                return false;
            }
            
            // The ban details come from JSON in the fault message, keyed by the short names on
            // BanMessageDto.
            var dto = faultDto.Message.FromJsonStr<BanMessageDto>();
            
            if (dto.IsPermanent)
            {
                result.MainMessage = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Localizer.Instance.Localize("model-logic-errorManager-accountBlocked")
                    : Localizer.Instance.Localize("model-logic-errorManager-ipBlocked");
            }
            else
            {
                var mainMessage = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Localizer.Instance.Localize("model-logic-errorManager-accountBlockedTill")
                    : Localizer.Instance.Localize("model-logic-errorManager-ipBlockedTill");
                // A temporary ban appends the end date in its default string form: the localized
                // "blocked till" text, then a space, then the date.
                result.MainMessage = mainMessage + " " + dto.BannedUntil;
            }
            if (!string.IsNullOrEmpty(dto.BanReason))
            {
                // A non-empty reason goes below the main text, after a blank line.
                result.MainMessage += Environment.NewLine + Environment.NewLine + dto.BanReason;
            }

            result.ExceptionMessage = GetUserInfo();

            return true;
        }
        
        [Serializable]
        public class BanMessageDto
        {
            [Json("r")]
            public string BanReason = null;

            [Json("d")]
            public DateTime? BannedUntil = null;

            public bool IsPermanent
            {
                // No end date, or an end date in the year 2100 or later, counts as permanent, so
                // the message then shows no date.
                get { return BannedUntil.HasValue == false || BannedUntil.Value.Year >= 2100; }
            }
        }

        private bool IsMoreThanOneClient(FaultDto faultDto, CmdErrorMessage result)
        {
            if (faultDto.ErrorCode != ErrorCode.AnotherUserSessionIsActive)
            {
                return false;
            }
            
            // The fallback has two steps. If localization throws, the text stays "Unknown error".
            // If parsing or formatting throws afterwards, the unformatted localized template is
            // shown as it is.
            string message = "Unknown error";
            try
            {
                message = Localizer.Instance.Localize("model-logic-errorManager-moreThanOneClient");
                var dto = faultDto.Message.FromJsonStr<MultipleClientsDto>();
                // The template gets the session start date as {0} and its time as {1}, both in the
                // current culture's short patterns, and the other client's host address as {2}.
                result.MainMessage =
                    string.Format(
                        message,
                        dto.SessionOpenedTime.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern),
                        dto.SessionOpenedTime.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern),
                        dto.LastClientHostAddress);
            }
            catch
            {
                result.MainMessage = message;
            }

            result.ExceptionMessage = GetUserInfo();

            return true;
        }

        [Serializable]
        public class MultipleClientsDto
        {
            [Json("i")]
            public string LastClientHostAddress;

            [Json("d")]
            public DateTime SessionOpenedTime;
        }

        #endregion
    }
}
