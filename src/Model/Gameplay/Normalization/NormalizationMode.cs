/*
 * Three normalization modes; Full is 0 and the default, then Light 1, Normal 2.
 */
namespace Assets.Model.Gameplay.Normalization
{
	public enum NormalizationMode
	{
		Full,

		Light,
		Normal
	}
}
