/*
 * Fills one bonus row of the building info form: a name, a value text, optional resource amounts
 * and visibility flags. Each setter writes the fields for one kind of bonus. These are a plain
 * defence number, an extractor rig bonus that shows titanite and uranium even when empty, a
 * functional percentage bonus, or a general bonus whose visibility follows its content. SetFake
 * writes fixed sample content instead.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.BuildingInfo
{

    public class BuildingBonusContext : SimpleContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly BoolProperty ValueVisibility = new BoolProperty();

        public readonly ResourcesContext Resources = new ResourcesContext();

        public readonly BoolProperty BonusVisibility = new BoolProperty();

        public readonly BoolProperty IsResourceProduction = new BoolProperty();

        public void SetFake()
        {
            Name.Set((string.Format("{0}:", "Производит")));
            Value.Set("150%");
            ValueVisibility.Set(true);
            Resources.Set(new Model.Gameplay.Common.Resources(100, 100, 100, 100, 0, 0), string.Empty);
            BonusVisibility.Set(true);
        }

        /// <summary>
        /// Writes a defence bonus as a plus-prefixed number, such as +15 for 15, and clears the
        /// resources.
        /// </summary>
        public void Set(int bonus)
        {
            Name.Set(Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceBonus"));
            Value.Set("+" + bonus);
            ValueVisibility.Set(true);
            BonusVisibility.Set(true);
            Resources.Set(null, string.Empty);
            IsResourceProduction.Set(false);
        }

        public void SetExtractorRigBonus(BuildingBonus buildingBonus)
        {
            // Writes the percent sign into the bonus object passed in, so the caller's object
            // changes too.
            buildingBonus.PostValue = "%";
            Name.Set(buildingBonus.Name);
            Value.Set(buildingBonus.Value);
            ValueVisibility.Set(true);
            BonusVisibility.Set(true);
            Resources.Set(buildingBonus.Resources, buildingBonus.PostValue);

            // Titanite and uranium stay visible even when empty for this bonus kind.
            Resources.Titanite.IsHideEmpty = false;
            Resources.Uranium.IsHideEmpty = false;
            IsResourceProduction.Set(false);
        }

        public void SetFunctionalBonus(BuildingBonus buildingBonus)
        {
            // Unlike the extractor case, this leaves Resources as an earlier call set it.
            buildingBonus.PostValue = "%";
            Name.Set(buildingBonus.Name);
            Value.Set(buildingBonus.Value);
            ValueVisibility.Set(true);
            BonusVisibility.Set(true);
            IsResourceProduction.Set(false);
        }

        public void Set(BuildingBonus buildingBonus, bool isResourceProduction)
        {
            Name.Set(buildingBonus.Name);
            Value.Set(buildingBonus.Value);
            // The value is shown only when it is non-empty. The whole row is shown when either the
            // value or the resources are visible.
            ValueVisibility.Set(!string.IsNullOrEmpty(Value.Value));
            Resources.Set(buildingBonus.Resources, buildingBonus.PostValue);
            BonusVisibility.Set((Resources.IsVisible) || ValueVisibility);
            IsResourceProduction.Set(isResourceProduction);
            Resources.IsHideEmpty = true;
        }
    }
}
