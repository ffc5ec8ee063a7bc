/*
 * Identifies eight gem types as 3001 to 3008; each odd value is an Attack gem and the next even
 * value its Defence pair.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public enum GemTypeId
	{
		GemTypeInfantryAttack = 3001,

		GemTypeInfantryDefence = 3002,

		GemTypeArmouredAttack = 3003,

		GemTypeArmouredDefence = 3004,

		GemTypeArtilleryAttack = 3005,

		GemTypeArtilleryDefence = 3006,

		GemTypeAerospaceAttack = 3007,

		GemTypeAerospaceDefence = 3008
	}
}
