/*
 * Two pending kinds, 0 and 1, unlike MessageTypeId's 110 and 120, so casting between them doesn't
 * map.
 */
namespace Assets.Model.Gameplay.Messages
{
	public enum PendingMessageType
	{
		GlobalMissionRating,

		PvPRating
	}
}
