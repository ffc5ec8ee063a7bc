/*
 * Drives the popup for a moving unit on the global map. Set stores the unit context passed in
 * through State and resubscribes. Both actions read the context before calling ClosePopup, because
 * ClosePopup nulls it after running the caller's OnClose callback.
 */
using System;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Forms.TroopsInfo;

namespace Assets.ViewModel.Popups.GlobalMap
{
	public class GlobalMapUnitMenuContext : PopupContextRefreshable<GlobalMapUnitMenuContext.State>
	{
		public readonly VariableContext<GlobalMapUnitContext> Context = new VariableContext<GlobalMapUnitContext>(null);

		public GlobalMapUnitMenuContext()
		{
		}

		protected override bool NullableState
		{
			get { return false; }
		}

		protected override void Set()
		{
			Context.SetValue(CurrentState.Context);
			MarkAsDirtyAndResubscribe();
		}

		public void OnShowTroops()
		{
			// The context is captured before ClosePopup, because ClosePopup sets it to null.
			GlobalMapUnitContext unitCtx = Context.Value;
			ClosePopup();

			// Caravans open no troop info; the popup only closes.
			if (unitCtx.CurrentStaticState.Value.UnitType != GlobalMapUnitContext.UnitType.Caravan)
			{
				AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
				{
					OwnerId = unitCtx.OwnerUserId,
					UnitId = unitCtx.UnitId,
					TargetId = unitCtx.TargetId,
					FilterCategory = TroopsFilterCategories.Moving,
					OrderId = unitCtx.CurrentStaticState.Value.TroopsOrderId,
					MapObjectType = unitCtx.TargetTypeId,
				});
			}
		}

		public void OnShowTarget()
		{
			GlobalMapUnitContext unitCtx = Context.Value;
			ClosePopup();
			unitCtx.OnShowTarget();
		}

		public void ClosePopup()
		{
			Close(true);
			// OnClose runs after Close and before the context is cleared.
			if (CurrentState.OnClose != null)
				CurrentState.OnClose();
			Context.SetValue(null);
		}

		public class State
		{
			public GlobalMapUnitContext Context;
			public Action OnClose;
		}
	}
}
