/*
 * Backs one row in a VIP bonus list. Set stores the icon index, localizes the explanation key, and
 * formats the counter by icon index as "+N", as a percentage, or hidden.
 */
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Forms.VipStatus
{
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;

    public class VipStatusBonusItemContext
        : SimpleContext, ISettableContext<VipStatusBonusItemContext.Params>
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty BonusCounter = new StringProperty();
        public readonly StringProperty Explanation = new StringProperty();
        /// <summary>
        /// Starts as true; each Set hides the counter only for icon 12
        /// or 13 and shows it otherwise.
        /// </summary>
        public readonly BoolProperty ShowBonusCounter = new BoolProperty(true);

        public struct Params
        {
            public int IconIndex;
            public int BonusCounter;
            public string Explanation;
        }

        public void Set(Params data)
        {
            IconIndex.Set(data.IconIndex);
            Explanation.Set(Localizer.Instance.Localize(data.Explanation));
            // Reset on every call so that an item last set with icon 12 or 13 shows its counter
            // again when it gets another icon.
            ShowBonusCounter.Set(true);
            switch (IconIndex.Value)
            {
                // Count-type bonuses, e.g. 3 becomes "+3".
                case 9:
                case 10:
                case 11:
                case 14:
                    BonusCounter.Set("+" + data.BonusCounter);
                    break;
                case 12:
                case 13:
                    // BonusCounter keeps whatever text it already held, because only visibility
                    // changes.
                    ShowBonusCounter.Set(false);
                    break;
                default:
                    // Every other index, including the default 0, e.g. 15 becomes "15%".
                    BonusCounter.Set(data.BonusCounter + "%");
                    break;
            }
        }
    }
}
