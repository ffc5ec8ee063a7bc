/*
 * Sends "MarkTriggerPromotionRead" with a promotion id and, once the server accepts it, marks that
 * promotion read in the local user model.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Triggers.Commands
{
	public class MarkTriggerPromotionsAsReadCmd : GameCmdNoResult<long>
	{
		/// <summary>
		/// Kept so OnOk marks the same promotion the request sent.
		/// </summary>
		private readonly long _promotionId;

		public MarkTriggerPromotionsAsReadCmd(long promotionId)
		{
			_promotionId = promotionId;

			Init("MarkTriggerPromotionRead", _promotionId);
		}

		protected override void OnOk()
		{
			using (var context = AppModel.EditUser())
			{
				context.Triggers.MarkPromotionAsRead(_promotionId);
			}
		}
	}
}
