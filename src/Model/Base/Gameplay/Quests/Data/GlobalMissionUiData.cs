/*
 * Holds the name, description and picture URL shown for a global mission object.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class GlobalMissionUiData
	{
		[LsJson("n")]
		public string ObjectName;

		[LsJson("d")]
		public string ObjectDescription;

		[LsJson("u")]
		public string ObjectPictureUrl;
	}
}
