/*
 * Builds the emitter's troop-conversion tab texts and checks: which troop groups the emitter level
 * unlocks, the antigen line, a cap on troop amounts from the emitter's remaining antigen, and
 * whether a mutation can start.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel;
using Assets.ViewModel.Popups;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
namespace Assets.Model.Common.Misc
{
    public static class TroopsConversionHelper
    {
        public static string GetAvailavleTroopsGroupText(int emitterlevel)
        {
            // Level 1 has its own message. Each level from 2 to 5 unlocks one more group, so level
            // 4 lists Infantry, Armoured and Artillery.
            if (emitterlevel == 1)
            {
                return Localizer.Instance.Localize("forms-emitter-convertionTab-lowEmitterLevel");
            }

            var availableGroups = new List<TroopsGroupId>();

            if (emitterlevel >= 2)
            {
                availableGroups.Add(TroopsGroupId.Infantry);
            }
            if (emitterlevel >= 3)
            {
                availableGroups.Add(TroopsGroupId.Armoured);
            }
            if (emitterlevel >= 4)
            {
                availableGroups.Add(TroopsGroupId.Artillery);
            }
            if (emitterlevel >= 5)
            {
                availableGroups.Add(TroopsGroupId.Aerospace);
            }

            var text = string.Empty;
            // Names after the first are joined with ", ". A level of 0 or less adds no group, so
            // only the level text is shown.
            foreach (var item in availableGroups.Select((value, index) => new { value, index }))
            {
                var localizeGroupName = Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(item.value));
                text = (item.index == 0) ? localizeGroupName : string.Format("{0}, {1}", text, localizeGroupName);
            }

            var levelText = Localizer.Instance.Localize("forms-emitter-convertionTab-emitterConvertionCapability", emitterlevel);

            return string.Format("[FEDBA9]{0}[-] {1}", levelText, text); 
        }

        public static string GetAntigenText(bool hasLowLevel, double emitterAntigen, double troopsAntigen, bool permitionExistance)
        {
            // Checks run in order: too low a rank, then missing permission, then the antigen line.
            if (hasLowLevel)
            {
                return Localizer.Instance.Localize("forms-emitter-convertionTab-lowRangForConversion");
            }
            if (!permitionExistance)
            {
                return Localizer.Instance.Localize("forms-emitter-convertionTab-nopermitionForTroopsConvertion");
            }
            var bloodOfChaosText = Localizer.Instance.Localize("forms-emitter-convertionTab-bloodOfChaos");
            // The format arguments are placed out of order so the label comes first: 30 troops
            // antigen against 100 emitter antigen gives the label followed by 30/100. No emitter
            // antigen gives the no-blood message.
            var antigenText = (emitterAntigen > 0) ? string.Format("[FEDBA9]{2}[-] {0}/{1}", troopsAntigen, emitterAntigen, bloodOfChaosText) : Localizer.Instance.Localize("forms-emitter-convertionTab-noBloodOfChaos");
            return antigenText;
        }

        public static void RestrictrTroopsAmount(UserReadContext user, Collection<TroopItemContext> troops, Location emitter, int selectedSot)
        {
            // Remaining antigen is the emitter's total minus what the selected troops take,
            // floored at 0, so 100 against 120 gives 0.
            var remainingAmount = emitter.GameData.TowerData.Antigen - TroopsSendingHelper.GetTroopsAntigen(user, troops);
            var maxAmount = (remainingAmount >= 0) ? remainingAmount : 0;
            // A negative selectedSot caps every troop; otherwise the troop with that id is left
            // uncapped.
            var newTroops = troops.Where(t => (selectedSot < 0)|| t.Id != selectedSot);
            foreach (var troop in newTroops)
            {
                troop.SendTroop.RestictMaxToopsAmount(user, maxAmount);
            }
        }

        public static bool CheckIsMutationAllowed(Gameplay.Troops.Troops selectedTroops, bool isConversionInProgress)
        { 
            // A missing selection or a running conversion is refused with no message.
            if ((selectedTroops == null) || isConversionInProgress)
            {
                return false;
            }
            
            // An empty selection shows a message box, and the return below then gives false.
            if (selectedTroops.IsEmpty)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsWereSelected"), DialogResult.Ok, true, null, null, 0, null);
            }

            return !selectedTroops.IsEmpty;
        }
    }
}
