/*
 * Supports troop conversion at an emitter location. RestrictrTroopsAmount caps the amount each
 * troop row may send, using the emitter's antigen left after the listed troops' own antigen.
 * CheckIsMutationAllowed allows a mutation only when troops are selected and no conversion is
 * running; when the selection is empty, it shows a message box.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
	public static class TroopsConversionHelper
	{
		public static void RestrictrTroopsAmount(UserReadContext user, Collection<TroopItemContext> troops, Location emitter, int selectedSot)
		{
			var emitterAnntigen = emitter.GameData.TowerData.Antigen - TroopsParametersHelper.GetTroopsAntigen(user, troops);
			// Negative remaining antigen is clamped to zero, so for example 50 − 80 gives a cap of
			// 0 rather than a negative limit.
			double emitterAntigenWithoutUsedTroops = emitterAnntigen >= 0 ? emitterAnntigen : 0;
			// A negative selectedSot excludes no rows; otherwise the row with that id is left
			// uncapped.
			var sots = troops.Where(t => selectedSot < 0 || t.Id != selectedSot);
			foreach (var sot in sots)
			{
				sot.SendTroop.RestictMaxToopsAmount(user, emitterAntigenWithoutUsedTroops);
			}
		}

		public static bool CheckIsMutationAllowed(Troops selectedTroops, bool isConversionInProgress)
		{
			if (selectedTroops == null || isConversionInProgress)
				return false;

			if (!selectedTroops.IsEmpty)
				return true;

			// The message box is shown only when a selection exists but is empty; a null selection
			// or a running conversion returns false without it.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsWereSelected"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			return false;
		}
	}
}
