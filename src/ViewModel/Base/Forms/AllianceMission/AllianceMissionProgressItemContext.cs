/*
 * View model for one marker on the mission progress bar. It holds the threshold value, whether to
 * show a separator, and an item type id that is 1 for the last item in the list and 0 otherwise.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceMission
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
            // The enum is private, so views see only the int: Regular is 0 and Last is 1, from the
            // enum's declaration order.
            ProgressItemTypeId.Set((int) GetProgressItemType(data.IsLastInList));
        }

        private static ProgressItemType GetProgressItemType(bool isLast)
        {
            return isLast ? ProgressItemType.Last : ProgressItemType.Regular;
        }

        private enum ProgressItemType
        {
            Regular,
            Last
        }

        public struct Params
        {
            public double RangeValue;
            public bool IsLastInList;
            public bool ShowSeparator;
        }
    }
}
