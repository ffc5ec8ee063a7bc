/*
 * Defines the "CitySearch" server command and the item each found city comes back as. The
 * constructor reads the user's own city level under a read context. It sends that level along with
 * the search level, order, direction and the StartIndex/Count range. On success, the alliance and
 * location notes in the reply are merged into the app-wide note stores.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Locations.Notes;

using Assets.Model.Gameplay;
namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
	/// <summary>
	/// One city in the search reply. On the wire the keys are the single letters in the Json
	/// attributes, not the field names.
	/// </summary>
	public class CitySearchItem
	{
		[Json("i")] public long CityId;
		[Json("a")] public long AllianceId;
		[Json("m")] public MapPos CityMapPos;
		[Json("l")] public int Level;
		[Json("x")] public double Influence;
		[Json("r")] public Dictionary<long, KnownAllianceType> RelationsByAllianceId;
		[Json("z")] public int Revision;
		[Json("s")] public int SegmentId;
	}

	public class AllianceCitySearchCmd : GameCmd<AllianceCitySearchCmd.Input,AllianceCitySearchCmd.Output>
	{
		public class Input
		{
			[Json("k")] public int CityLevel;
			[Json("l")] public int SearchLevel;
			[Json("o")] public OrderTypeId OrderTypeId;
			[Json("d")] public bool Desc;
			[Json("s")] public int StartIndex;
			[Json("e")] public int Count;
		}

		public class Output
		{
			[Json("c")] public CitySearchItem[] CitySearchItems;
			[Json("a")] public List<AllianceNote> AllianceNotes;
			[Json("l")] public List<LocationNote> LocationNotes;
			[Json("m")] public int LastIndex;
		}

		public AllianceCitySearchCmd(int searchLevel, OrderTypeId orderTypeId, bool desc, int startIndex, int count)
		{
			int cityLevel;
			// Only the city level is read, and the read context is released before Init builds the
			// input.
			using (UserReadContext user = AppModel.ReadUser())
			{
				cityLevel = user.Alliance.City.Level;
			}

			const string CMD_NAME = "CitySearch";
			Init(CMD_NAME, new Input
			{
				CityLevel = cityLevel,
				SearchLevel = searchLevel,
				OrderTypeId = orderTypeId,
				Desc = desc,
				StartIndex = startIndex,
				Count = count,
			});
		}

		/// <summary>
		/// Only the notes are stored here; CitySearchItems and LastIndex stay in the Output for the
		/// caller.
		/// </summary>
		protected override void OnOk(Output result)
		{
			AppModel.LocationNotes.Update(result.LocationNotes);
			AppModel.AllianceNotes.Update(result.AllianceNotes);
		}
	}
}
