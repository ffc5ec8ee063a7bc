/*
 * Holds one mark of the mission progress bar, copying a Params value into bindable properties: the
 * threshold text, whether a separator follows, and a numeric item type that tells the last mark
 * from the others.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionProgressItemContext : SimpleContext, ISettableContext<AllianceMissionProgressItemContext.Params>
    {
        public readonly BoolProperty ShowSeparator = new BoolProperty();
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty ProgressItemTypeId = new IntProperty();

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            ShowSeparator.Set(data.ShowSeparator);
            // The enum is private, so the view receives its integer value: Regular is 0 and Last
            // is 1 by declaration order.
            ProgressItemTypeId.Set((int) GetProgressItemType(data.IsLastInList));
        }

        private enum ProgressItemType
        {
            Regular,
            Last
        }

        private static ProgressItemType GetProgressItemType(bool isLast)
        {
            return isLast ? ProgressItemType.Last : ProgressItemType.Regular;
        }

        /// <summary>
        /// Built by AllianceMissionProgressContext.GetCollection, where only the final threshold
        /// has IsLastInList set.
        /// </summary>
        public struct Params
        {
            public double RangeValue;
            public bool IsLastInList;
            public bool ShowSeparator;
        }
    }
}
