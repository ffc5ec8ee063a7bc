/*
 * Contract for notes that expose only a long identifier through Id.
 */
namespace Assets.Model.Base.Gameplay.Misc
{
	public interface INote
	{
		long Id { get; }
	}
}
