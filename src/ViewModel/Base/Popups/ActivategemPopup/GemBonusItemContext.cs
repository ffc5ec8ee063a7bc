using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups.ActivategemPopup
{
	/// <summary>
	/// One bonus line of a gem (GemsHelper.GetGroupBonusesList gives one for each nonzero bonus):
	/// its kind, value, label and the troops it acts on.
	/// </summary>
	public class GemBonusItemContext : SimpleContext, ISettableContext<GemBonusItemContext.State>
	{
		public class State
		{
			public GemsHelper.GemBonusType BonusType;
			public string Value;
			public string Text;
			public GemBonus Bonuses;
		}

		public readonly IntProperty BonusType = new IntProperty();
		public readonly StringProperty Value = new StringProperty();
		public readonly StringProperty Text = new StringProperty();
		public readonly StringProperty TroopsTypeInfluence = new StringProperty();

		public void Set(State state)
		{
			BonusType.Set((int)state.BonusType);
			Value.Set(state.Value);
			Text.Set(state.Text);
			TroopsTypeInfluence.Set(GemsHelper.GetBonusTroopsTypeInfluence(state.BonusType, state.Bonuses));
		}
	}
}
