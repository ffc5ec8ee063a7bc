/*
 * Names eleven defensive object kinds, numbered 0 for Wall through 10 for Mine.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum DefensiveKind
	{
		Wall,
		Gate,
		Tower,
		Road,
		DefenseObjects,
		Flag,
		Robot,
		Holidays,
		Military,
		Decor,
		Mine
	}
}
