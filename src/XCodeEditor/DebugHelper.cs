/*
 * Forwards log messages to three public static delegates, one per severity, which a host assigns.
 * While a delegate is unset, messages of that level are silently dropped.
 */
using System;

namespace Assets.XCodeEditor
{
	public static class DebugHelper
	{
		public static Action<string> LogAction;
		public static Action<string> LogWarningAction;
		public static Action<string> LogErrorAction;

		public static void Log( string str )
		{
			if (LogAction != null)
			{
				LogAction(str);
			}
		}
		
		public static void LogWarning( string str )
		{
			if (LogWarningAction != null)
			{
				LogWarningAction(str);
			}
		}
		
		public static void LogError( string str )
		{
			if (LogErrorAction != null)
			{
				LogErrorAction(str);
			}
		}
	}
}
