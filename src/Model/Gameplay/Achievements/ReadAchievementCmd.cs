/*
 * Builds the "ReadAchievement" user command, which identifies one achievement by type id and level
 * and has no result payload.
 */
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Achievements
{
	public class ReadAchievementCmd : UserEditCmd<ReadAchievementCmd.Input, Void>
	{
		public ReadAchievementCmd(AchievementTypeId typeId, int level)
		{
			Init("ReadAchievement",
			     new Input
			     {
			     	TypeId = typeId,
			     	Level = level
			     });
		}

		/// <summary>
		/// Request body, serialized under keys "i" and "l".
		/// </summary>
		public class Input
		{
			[Json("i")]
			public AchievementTypeId TypeId;

			[Json("l")]
			public int Level;
		}
	}
}
