/*
 * Records which thread is the main one and lets other code run work there. DispatchOrEnqueue calls
 * an action at once when already on that thread, and otherwise queues it on EventQueue.
 * TryDispatchEventQueuesOnMainThread drains that queue from the main thread, together with
 * UserEventQueue. InitOnMainThread must be called once, on the main thread, before IsCurrent,
 * CheckCurrent, DispatchOrEnqueue or the dispatch method, all of which throw until then.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Model.Common.Threads
{
	public class MainThreadManager
	{
		private Thread _mainThread;
		public readonly EventQueue EventQueue = new EventQueue();
		public readonly UserEventQueue UserEventQueue = new UserEventQueue();

		public bool IsCurrent
		{
			get
			{
				if (_mainThread == null)
				{
					throw new InvalidOperationException("MainThread is not set");
				}
				return _mainThread == Thread.CurrentThread;
			}
		}

		/// <summary>
		/// Treats an unset main thread as current, so it never throws before initialization.
		/// IsCurrentSafe treats the same case as not current.
		/// </summary>
		public bool IsCurrentUnsafe
		{
			get { return _mainThread == null || _mainThread == Thread.CurrentThread; }
		}

		public bool IsCurrentSafe
		{
			get { return _mainThread != null && _mainThread == Thread.CurrentThread; }
		}

		public void CheckCurrent()
		{
			if (!IsCurrent)
			{
				throw new InvalidOperationException("method must be called on Main Thread\r\n" + GetCallerName());
			}
		}

		public void DispatchOrEnqueue(string tag, Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			var queue = EventQueue;
			if (queue == null)
			{
				throw new InvalidOperationException("MainThreadEventQueue is not initialized");
			}

			// An inline action that throws is logged with its tag and swallowed, so the caller
			// continues. Queued actions are left to EventQueue.
			if (IsCurrent)
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.Error(tag + ": action thrown exception - " + ex.Message, ex);
				}
			}
			else
			{
				queue.Enqueue(tag, action);
			}
		}

		/// <summary>
		/// Throws on a second call, so the recorded thread can't be replaced.
		/// </summary>
		public void InitOnMainThread()
		{
			if (_mainThread != null)
			{
				throw new InvalidOperationException("MainThreadId is already set");
			}
			_mainThread = Thread.CurrentThread;
		}

		public bool TryDispatchEventQueuesOnMainThread()
		{
			CheckCurrent();

			var eventQueue = EventQueue;
			if (eventQueue != null)
			{
				eventQueue.Dispatch();
			}

			var userEventQueue = UserEventQueue;
			if (userEventQueue != null)
			{
				// The caller gets the result of the user-event queue. With no such queue, the
				// method returns true.
				return userEventQueue.TryDispatch();
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCallerName()
		{
			try
			{
				// Skipping one frame drops GetCallerName itself, so frame 1 of the rest is the
				// caller's caller: called from CheckCurrent, it names the method that called
				// CheckCurrent. NoInlining keeps that frame count stable. The line number is 0
				// when no symbol information is available.
				var trace = new StackTrace(1, true);
				var frame = trace.GetFrame(1);
				var method = frame.GetMethod();
				return method.DeclaringType.Name + "." + method.Name + "(), line " + frame.GetFileLineNumber();
			}
			catch
			{
				// Any failure while walking the stack, such as a missing frame, yields this text
				// instead of an exception.
				return "<stack trace failed>";
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
