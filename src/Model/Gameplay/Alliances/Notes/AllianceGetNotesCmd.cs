using System.Collections.Generic;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Notes
{
	/// <summary>
	/// Fetches notes for the given alliance ids and stores the result in AppModel.AllianceNotes.
	/// </summary>
	public class AllianceGetNotesCmd : GameCmd<List<long>, List<AllianceNote>>
	{
		public AllianceGetNotesCmd(List<long> ids)
		{
			Init("GetAllianceNotes", ids);
		}

		protected override void OnOk(List<AllianceNote> result)
		{
			AppModel.AllianceNotes.Update(result);
		}
	}
}
