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

		/// <summary>
		/// Without updateNotes the notes only come back in the response, as UserGetNotesCmd does.
		/// </summary>
		public AllianceGetNotesCmd(List<long> ids, bool updateNotes)
			: this(ids)
		{
			_updateNotes = updateNotes;
		}

		private readonly bool _updateNotes = true;

		protected override void OnOk(List<AllianceNote> result)
		{
			if (_updateNotes)
				AppModel.AllianceNotes.Update(result);
		}
	}
}
