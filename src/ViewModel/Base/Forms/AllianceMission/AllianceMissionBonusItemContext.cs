/*
 * View model for one entry in a list of alliance mission step bonuses. Set fills a localized chest
 * name, a chest with the prize items of a bonus pack, the earned state, the point value and
 * whether this is the last entry. The chest name is chosen from the black market item id: the four
 * StaticBonusPackAllianceMission step ids map to four localization keys.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceMission
{
    public class AllianceMissionBonusItemContext : SimpleContext
    {
        // is last element in list
        public readonly BoolProperty LastElemenet = new BoolProperty();
        public readonly BoolProperty StepBonusState = new BoolProperty();
        public readonly DoubleProperty Points = new DoubleProperty();
        public readonly StringProperty ChestName = new StringProperty();
        public readonly AllianceMissionChestContext Chest = new AllianceMissionChestContext();

        /// <summary>
        /// index is passed only to the chest, and earned, points and isLast map one to one onto
        /// their properties. For example, StaticBonusPackAllianceMissionStep3 sets the type3 chest
        /// name and loads the prizes of that pack into Chest.
        /// </summary>
        public void Set(UserReadContext user, bool earned, double points, BlackMarketItemId itemId, int index, bool isLast)
        {
            switch (itemId)
            {
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep1:
                    ChestName.Set(Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type1"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep2:
                    ChestName.Set(Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type2"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep3:
                    ChestName.Set(Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type3"));
                    break;
                case BlackMarketItemId.StaticBonusPackAllianceMissionStep4:
                    ChestName.Set(Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type4"));
                    break;
                // Any other item id falls back to the type1 name, while the chest still looks up
                // prizes for the id it was given.
                default:
                    ChestName.Set(Localizer.Instance.Localize("forms-allianceMissionForm-chestType-type1"));
                    break;
            }

            Chest.Set(user, index, itemId);
            StepBonusState.Set(earned);
            Points.Set(points);
            LastElemenet.Set(isLast);
        }
    }
}
