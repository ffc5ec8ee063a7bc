/*
 * Base for error handlers that each decide whether they can process a FaultDto and then build its
 * popup message and buttons. The static helpers build the shared text parts: a timestamp with user
 * info, localized troubleshooting steps and a technical exception summary.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;

namespace Assets.Model.Common.Errors.Handlers
{
	public abstract class ErrorHandler
	{
		public abstract bool CanProcess( FaultDto faultDto );

		public abstract CmdErrorMessage GetMessage( FaultDto faultDto, ErrorSource source );

		public abstract DialogResult GetButtons( FaultDto faultDto, ErrorSource source );

		public virtual bool NeedNativePopup( FaultDto faultDto, ErrorSource source )
		{
			return false;
		}

		protected static string GetUserInfo()
		{
			DateTime time;
			string utcText;

			// Server time is used only while AppModel is active; otherwise the local clock is
			// used, and the label says which clock the timestamp came from.
			if ( AppModel.IsActive )
			{
				time = AppModel.ServerTime.UtcNow;
				utcText = " UTC (server)\n";
			}
			else
			{
				time = DateTime.UtcNow;
				utcText = " UTC (client)\n";
			}

			return time.ToString("yyyy-MM-dd HH:mm:ss") + utcText + AppModel.Settings.ToUserInfoString();
		}

		protected enum StepsTypeId
		{
			StepsA = 0,
			StepsB = 1,
			StepsC = 2,
			StepsD = 3,
		}

		protected static string GetSteps(StepsTypeId typeId)
		{
			string title = Localizer.Instance.Localize("model-logic-errorManager-stepsTitle");
			// The key is built from the enum member name, so StepsC looks up
			// "model-logic-errorManager-StepsC" and renaming a member changes the key.
			string stepsForType = Localizer.Instance.Localize("model-logic-errorManager-" + typeId);

			return title + Environment.NewLine + stepsForType;
		}

		protected static string GetExceptionMessage(FaultDto faultDto)
		{
			string logicCode = string.Empty;
			Exception nativeException = null;

			if ( faultDto != null && faultDto.Code != 0 )
			{
				logicCode += string.Format( "LogicCode:{0}", faultDto.Code );
			}

			nativeException = faultDto != null ? faultDto.Exception : null;

			if ( nativeException != null )
			{
				// Walks to the innermost exception, so only its Message is reported and the outer
				// exception texts are dropped.
				for ( var current = nativeException; current != null; current = current.InnerException )
				{
					nativeException = current;
				}

				// No separator is added, so a fault with Code 5 and inner message "X" gives
				// "LogicCode:5X".
				logicCode += nativeException.Message;
			}

			return logicCode;
		}
	}
}
