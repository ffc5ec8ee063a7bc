/*
 * Three capacity boost types numbered 1 to 3; the default 0 matches none.
 */
namespace Assets.Model.Gameplay.Static.Data
{
	public enum CaravansCapacityBoostTypeId
	{
		BoostValue1 = 1,

		BoostValue2,

		BoostValue3
	}
}
