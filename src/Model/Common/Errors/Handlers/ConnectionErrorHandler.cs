/*
 * Turns web-request faults caused by a socket failure or a cancelled request into a localized
 * error popup. IsSocketError looks for a SocketException wrapped inside a WebException and reads
 * its error code. CanProcess, GetMessage and NeedNativePopup all build on that check. An
 * unreachable network gets a short message and a native popup. Other socket faults get a message
 * picked by error source, plus steps text, technical details and a button set.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;

namespace Assets.Model.Common.Errors.Handlers
{
	public class ConnectionErrorHandler : ErrorHandler
	{
		public ConnectionErrorHandler()
		{
		}

		public override bool CanProcess( FaultDto faultDto )
		{
			int code;

			return IsSocketError( faultDto, out code ) || IsRequestCanceled( faultDto );
		}

		public override CmdErrorMessage GetMessage( FaultDto faultDto, ErrorSource source )
		{
			int code;

			bool isSocketError = IsSocketError( faultDto, out code );

			// Checked before the source switch, so an unreachable network gives the same short
			// message for every source, with no steps or exception details.
			if( isSocketError && code == (int)SocketError.NetworkUnreachable )
			{
				return new CmdErrorMessage()
				{
					MainMessage = Localizer.Instance.Localize("model-logic-errorManager-networkError")
				};
			}

			var msg = new CmdErrorMessage();

			switch ( source )
			{
				case ErrorSource.Auth:
					msg.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAuthentication");
					break;

				case ErrorSource.SignIn:
					msg.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringSingIn");
					break;

				case ErrorSource.AutoRefresh:
					msg.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAutorefreshsh");
					break;

				default:
					msg.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringGameCommandExecution");
					break;
			}

			msg.StepsMessage = GetSteps( StepsTypeId.StepsC );
			// The code stays 0 when the fault is a cancelled request rather than a socket error,
			// so that text ends in " Code: 0".
			msg.ExceptionMessage = GetExceptionMessage( faultDto ) + string.Format( " Code: {0}", code ) + Environment.NewLine + GetUserInfo();

			return msg;
		}

		public override DialogResult GetButtons( FaultDto faultDto, ErrorSource source )
		{
			DialogResult dialogResult = DialogResult.Support;

			// Example: a GameCommand source yields Support | Retry | Logoff, while SignIn yields
			// Support | Revalidate.
			dialogResult |= source == ErrorSource.GameCommand ? DialogResult.Retry : DialogResult.Revalidate;

			// Logoff is offered for every source except sign-in.
			if ( source != ErrorSource.SignIn )
			{
				dialogResult |= DialogResult.Logoff;
			}

			return dialogResult;
		}

		public override bool NeedNativePopup( FaultDto faultDto, ErrorSource source )
		{
			int outcode;

			bool isSocketError = IsSocketError( faultDto, out outcode );

			return isSocketError && outcode == (int)SocketError.NetworkUnreachable;
		}

		private static bool IsRequestCanceled(FaultDto faultDto)
		{
			var exc = faultDto != null ? faultDto.Exception as WebException : null;

			if ( exc == null )
			{
				return false;
			}

			return exc.Status == WebExceptionStatus.RequestCanceled;
		}

		private static bool IsSocketError(FaultDto faultDto, out int code)
		{
			code = 0;

			var exc = faultDto != null ? faultDto.Exception as WebException : null;

			if ( exc == null )
			{
				return false;
			}

			if ( exc.InnerException == null )
			{
				return false;
			}

			var type = exc.InnerException.GetType();
			string fullName = type.FullName;

			// Comparing the exact runtime type name means only SocketException itself matches;
			// subclasses are rejected.
			if ( fullName != "System.Net.Sockets.SocketException" )
			{
				return false;
			}

			var innerException = exc.InnerException;
			// ErrorCode is read through reflection, and callers compare the result with
			// SocketError enum values.
			var errorCodeProp = type.GetProperty( "ErrorCode" );
			var getMethod = errorCodeProp.GetGetMethod();
			code = (int)getMethod.Invoke( innerException, new object[0] );

			return true;
		}
	}
}
