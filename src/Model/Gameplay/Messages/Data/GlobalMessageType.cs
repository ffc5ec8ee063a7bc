/*
 * Two global message kinds: UrgentMessage is 0 and News is 1.
 */
namespace Assets.Model.Gameplay.Messages.Data
{
	public enum GlobalMessageType
	{
		UrgentMessage,

		News
	}
}
