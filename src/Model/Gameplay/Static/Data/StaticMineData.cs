/*
 * Holds mine types from JSON; GetMineType throws when no type has the id.
 */
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticMineData
	{
		[Json("t")] 
		public MineType[] MineTypes;

		public MineType GetMineType(int typeId)
		{
			return MineTypes.First(m => m.TypeId == typeId);
		}
	}
}
