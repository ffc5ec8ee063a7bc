/*
 * Sends antigen from one of the user's towers to another tower. The constructor resolves the
 * source reference to an id in a read context and routes the request to that note's segment. OnOk
 * resolves the same reference again in an edit context, appends the server's transfer record, and
 * lowers the source tower's antigen.
 */
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers.Commands
{
	public class SendAntigenCmd : GameCmd<SendAntigenCmd.Input, SendAntigenCmd.Output>
	{
		public class Input
		{
			[Json("s")] public long SourceTowerId;
			[Json("d")] public long DestinationTowerId;
			[Json("a")] public double Antigen;
		}

		public class Output
		{
			[Json("t")] public AntigenTransfer Transfer;
		}

		private readonly double _antigen;
		/// <summary>
		/// Kept as a reference rather than an object, so it can be resolved in both the read
		/// context and the edit context.
		/// </summary>
		private UserRef<Location> _location;

		public SendAntigenCmd(UserRef<Location> sourceLocation, long destinationId, double antigen)
		{
			_location = sourceLocation;
			_antigen = antigen;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var sourceLocationId = _location.Get(user).Id;
				var note = AppModel.LocationNotes[sourceLocationId];
				Init("SendAntigen", new Input
				{
					SourceTowerId = sourceLocationId,
					DestinationTowerId = destinationId,
					Antigen = antigen
				}).SetSegment(note.SegmentId);
			}
		}

		protected override void OnOk(Output result)
		{
			using (var user = AppModel.EditUser())
			{
				var location = _location.Get(user);
				location.GameData.TowerData.AntigenTransferHistory.Add(result.Transfer);
				// The deduction uses the amount requested at construction, not a value from the
				// server output.
				location.GameData.TowerData.Antigen -= _antigen;
				user.Notifications.AntigenSent();
			}
		}
	}
}
