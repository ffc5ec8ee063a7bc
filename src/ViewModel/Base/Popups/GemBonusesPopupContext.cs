/*
 * Shows the bonuses for a gem type at a given level. State is forwarded to a nested GemInfoContext
 * with a fixed true flag.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Popups
{
	public class GemBonusesPopupContext : PopupContext<GemBonusesPopupContext.State>
	{
		public readonly GemInfoContext GemInfo = new GemInfoContext();

		protected override void Set()
		{
			GemInfo.Set(CurrentState.GemType, CurrentState.GemLevel, true);
		}

		public class State
		{
			public SceneObjectType GemType;
			public int GemLevel;
		}
	}
}
