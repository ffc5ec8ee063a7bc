/*
 * Builds localized texts for the emitter conversion tab from the emitter level, rank, permission
 * and antigen values. It caps how many of each troop can be sent by the antigen still unused, and
 * decides whether a mutation may start, showing a message box when the selection is empty.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Popups;

using JetBrains.Annotations;

namespace Assets.Model.Base.Common.Misc
{
	public static class TroopsConversionHelper
	{
		/// <summary>
		/// Groups accumulate with level: level 4 lists three groups and level 5 lists four, joined
		/// by ", " after the localized capability text.
		/// </summary>
		public static string GetAvailavleTroopsGroupText(int emitterlevel)
		{
			if (emitterlevel == 1) return Localizer.Instance.Localize("forms-emitter-convertionTab-lowEmitterLevel");

			var textList = new List<int>();
			if (emitterlevel >= 2) textList.Add((int)TroopsGroupId.DarkCatmash);
			if (emitterlevel >= 3) textList.Add((int)TroopsGroupId.DarkGerwullf);
			if (emitterlevel >= 4) textList.Add((int)TroopsGroupId.DarkLamaar);
			if (emitterlevel >= 5) textList.Add((int)TroopsGroupId.Devilka);

			var text = string.Empty;
			foreach (var group in textList.Select((value, index) => new { value, index }))
			{
				var value = Localizer.Instance.Localize(group.value.GetTroopsGroupIdTitle());
                // The index lets the first title start the text with no leading separator.
                text = (group.index == 0) ? value : string.Format("{0}, {1}", text, value);
			}

			var valueText = Localizer.Instance.Localize("forms-emitter-convertionTab-emitterConvertionCapability", emitterlevel);
			return string.Format("[FEDBA9]{0}[-] {1}", valueText, text);
		}

		/// <summary>
		/// Checks run in order: low rank, then missing permission, then antigen. The format places
		/// the localized label ({2}) before troops/emitter, as in "label 30/100".
		/// </summary>
		public static string GetAntigenText(bool hasLowLevel, double emitterAntigen, double troopsAntigen, bool permitionExistance)
		{
			if (hasLowLevel) return Localizer.Instance.Localize("forms-emitter-convertionTab-lowRangForConversion");
			
			if (!permitionExistance) return Localizer.Instance.Localize("forms-emitter-convertionTab-nopermitionForTroopsConvertion");

			var antigenString = Localizer.Instance.Localize("forms-emitter-convertionTab-bloodOfChaos");
			var text = (emitterAntigen > 0)
				? string.Format("[FEDBA9]{2}[-] {0}/{1}", troopsAntigen, emitterAntigen, antigenString)
				: Localizer.Instance.Localize("forms-emitter-convertionTab-noBloodOfChaos");
			return text;
		}

		public static void RestrictrTroopsAmount(UserReadContext user,Collection<TroopItemContext> troops, Location emitter, int selectedSot)
		{
			// Remaining antigen is the emitter's total minus what the given troops use, floored at
			// 0. Example: 100 minus 120 is -20, which caps at 0.
			var troopsAntigen = emitter.GameData.TowerData.Antigen - TroopsParametersHelper.GetTroopsAntigen(user, troops);
			var maxTroopsAntigen = troopsAntigen >= 0 ? troopsAntigen : 0;

			// A negative selectedSot caps every troop; otherwise the troop with that id is left
			// uncapped.
			var troopsForRestict = troops.Where(t => selectedSot < 0 || t.Id != selectedSot);
			foreach (var troopItem in troopsForRestict)
			{
				troopItem.SendTroop.RestictMaxToopsAmount(user, maxTroopsAntigen);
			}
			
		}

		public static bool CheckIsMutationAllowed([CanBeNull] Gameplay.Troops.Troops selectedTroops, bool isConversionInProgress)
		{
			// A null selection or a running conversion refuses silently; only an empty selection
			// opens the message box.
			if (selectedTroops == null || isConversionInProgress) return false;
			if (!selectedTroops.IsEmpty) return true;
			Assets.ViewModel.Base.AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsWereSelected"), DialogResult.Ok);
			return false;
		}
	}
}
