/*
 * Turns one troop bonus into display values for a list row. Set copies the attack flag and formats
 * the current and new bonus percentages with a leading plus sign. It then maps the troop group to
 * a localized title and a group index from 0 to 3. For a group value not listed in the switch,
 * Title and GroupId keep whatever they held before.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class InventoryItemBonusListItem : SimpleContext, ISettableContext<InventoryItemBonusListItem.Params>
    {
        public readonly StringProperty NewValue = new StringProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly IntProperty GroupId = new IntProperty();
        public readonly BoolProperty EffectType = new BoolProperty();

        public void Set(Params value)
        {
            EffectType.Set(value.IsAttacking);
            // string.Format applies the default format of the current culture, so a BonusValue of
            // 12.5 shows as "+12.5%" with no rounding, and 30 shows as "+30%".
            Value.Set(string.Format("+{0}%",value.BonusValue));
            NewValue.Set(string.Format("+{0}%",value.NewValue));
            // Each group and its "2" variant share one title and index; for example, Armoured2
            // yields the same title as Armoured and GroupId 1.
            switch (value.Group)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    GroupId.Set(0);
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    GroupId.Set(1);
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    GroupId.Set(2);
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
                    GroupId.Set(3);
                    break;
            }
        }

        /// <summary>
        /// Input for Set, as plain public fields with no validation.
        /// </summary>
        public class Params
        {
            public double NewValue;
            public double BonusValue;
            public TroopsGroupId Group;
            public bool IsAttacking;
        }
    }
}
