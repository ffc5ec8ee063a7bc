/*
 * Four wizard kinds numbered 0 (PvP) to 3 (Hospital).
 */
namespace Assets.Model.Gameplay.Quests.Data
{
	public enum WizardKindId
	{
		PvP,

		GlobalMission,

		Vip,

		Hospital
	}
}
