/*
 * Sends the "MarkUserSkippedTutorial" command with no input; a successful reply changes nothing
 * locally.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Tracking
{
	public class TrackUserSkippedTutorialCmd : GameCmdNoResult<Void>
	{
		public TrackUserSkippedTutorialCmd()
		{
			Init("MarkUserSkippedTutorial", null);
		}

		protected override void OnOk()
		{
			// nothing to do here
		}
	}
}
