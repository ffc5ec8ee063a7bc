using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups.ActivategemPopup
{
	/// <summary>
	/// The bonuses a gem of a type and level gives: one line for each bonus, the troops groups it
	/// acts on and whether it works in attack or defence. Without showActiveText the lines keep
	/// their values and lose their labels.
	/// </summary>
	public class GemBonusContext : SimpleContext
	{
		public readonly Collection<GemBonusItemContext> Bonuses = new Collection<GemBonusItemContext>();
		public readonly StringProperty AffectedTypes = new StringProperty();
		public readonly StringProperty AffectedFunction = new StringProperty();

		public void Set(int gemTypeId, int level, bool showActiveText)
		{
			var type = StaticData.GetObjectType(gemTypeId);
			// A type without gem data, or a level it has no entry for, shows no bonuses.
			if (type == null || type.GemInfo == null || type.GemInfo.LevelInfos == null
				|| level < 1 || level > type.GemInfo.LevelInfos.Length)
			{
				Bonuses.Set(new GemBonusItemContext.State[0]);
				AffectedTypes.Set(string.Empty);
				AffectedFunction.Set(string.Empty);
				return;
			}

			GemBonus bonus = type.GemInfo.LevelInfos[level - 1].Bonus;
			Bonuses.Set(GemsHelper.GetGroupBonusesList(bonus, showActiveText));
			AffectedTypes.Set(GemsHelper.GetAffectedTypesString(GemsHelper.GetAffectedTroopGroupsList(type.GemInfo.AffectedTypes)));
			AffectedFunction.Set(GemsHelper.GetAffectedFunctionString(bonus));
		}
	}
}
