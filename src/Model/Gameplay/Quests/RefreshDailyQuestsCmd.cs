using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Quests
{
	/// <summary>
	/// Server command with no input that asks for new daily quests.
	/// </summary>
	public class RefreshDailyQuestsCmd : UserEditCmd<Void>
	{
		public RefreshDailyQuestsCmd()
		{
			Init("RefreshDailyQuests");
		}
	}
}
