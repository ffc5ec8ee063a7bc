/*
 * Backs one threshold marker in the VIP progress list. Set copies the Params, converts the
 * achieved flag to an int through ProgressItemType, and flags the item with serial number 0.
 */
namespace Assets.ViewModel.Forms.VipStatus
{
    using Assets.ViewModel.Common.Contextes;
    using Assets.ViewModel.Common.Contextes.Core;

    public class VipProgressItemContext
         : SimpleContext, ISettableContext<VipProgressItemContext.Params>
    {
        public struct Params
        {
            public long RangeValue;
            public bool AchievedLevel;
            public int SerialNamber;
            public bool CurrentLevel;
        }

        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty AchievedLevel = new IntProperty();
        public readonly IntProperty SerialNamber = new IntProperty();
        public readonly BoolProperty CurrentLevel = new BoolProperty();
        public readonly BoolProperty ZeroLevel = new BoolProperty();

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            AchievedLevel.Set((int)GetProgressItemType(data.AchievedLevel));
            SerialNamber.Set(data.SerialNamber);
            // The flag depends on the table index, not the level value. In VipInfoControlContext's
            // reversed list, that item is the last one.
            ZeroLevel.Set(SerialNamber.Value == 0);
            CurrentLevel.Set(data.CurrentLevel);
        }

        /// <summary>
        /// The declaration order fixes the values bound through AchievedLevel: DidntAchieved is 0
        /// and Achieved is 1.
        /// </summary>
        enum ProgressItemType
        {
            DidntAchieved,
            Achieved
        }

        static ProgressItemType GetProgressItemType(bool achieved)
        {
            return achieved ? ProgressItemType.Achieved : ProgressItemType.DidntAchieved;
        }
    }
}
