/*
 * Contract for notes that expose a read-only long Id.
 */
namespace Assets.Model.Gameplay.Misc
{
	public interface INote
	{
		long Id
		{
			get;
		}
	}
}
