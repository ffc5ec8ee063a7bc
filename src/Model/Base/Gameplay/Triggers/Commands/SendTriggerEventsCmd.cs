/*
 * Sends a batch of trigger events to the server as "NotifyAboutClientEvent" and, on success, logs
 * the event types that went out, read back from the request's own dto.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Common.Logging;

namespace Assets.Model.Base.Gameplay.Triggers.Commands
{
	public class SendTriggerEventsCmd : GameCmdNoResult<SendTriggerEventsCmd.Input>
	{
		public class Input
		{
			[JsonAttribute("l")]
			public List<TriggerEvent> Events;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public SendTriggerEventsCmd(List<TriggerEvent> events)
		{
			var dto = new Input();
			dto.Events = events;
			Init("NotifyAboutClientEvent", dto);
		}

		protected override void OnOk()
		{
			// A null or empty event list gets an error log and no success line.
			if (Request.Dto.Events == null || Request.Dto.Events.Count == 0)
			{
				Log.Error("SendTriggerEventsToServer with no events called");
				return;
			}

			var eventsTypes = new StringBuilder();
			// Each type is followed by one space, so two events give two types each trailed by a
			// space.
			foreach (var triggerEvent in Request.Dto.Events)
				eventsTypes.AppendFormat("{0} ", triggerEvent.EventType);

			Log.InfoFormat("SendTriggerEventToServer - [OK]. Event types sent - {0}", eventsTypes.ToString());
		}
	}
}
