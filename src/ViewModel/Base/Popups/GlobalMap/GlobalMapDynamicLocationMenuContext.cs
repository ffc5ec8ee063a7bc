/*
 * Location menu for dynamic mines. It swaps in a dynamic-mine progress context, adds dynamic-mine
 * details to every troops-sending request, and offers a collect action that closes the popup when
 * done.
 */
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapDynamicLocationMenuContext : GlobalMapLocationMenuContext
	{
		public GlobalMapDynamicLocationMenuContext() : base(new Forms.CommandCenter.Locations.DynamicMineProgressContext())
		{
		}

		protected override TroopsSendingContext.State GetState(TroopsOrderId orderId)
		{
			var state = base.GetState(orderId);
			// Extends the base state built in GetState, so each DoAction order carries details for
			// this location, note and order.
			state.MineInfo = new TroopsSendingContext.DynamicMineInfo(LocationRef, Note, orderId);
			return state;
		}

		public void OnCollect()
		{
			// ClosePopup is handed over as the completion callback, so the popup closes after the
			// collect call finishes.
			LocationsHelper.CollectResourcesFromDynamicMine(NoteId, ClosePopup);
		}
	}
}
