/*
 * Holds the bindable values for one marker on the tournament progress bar. Set copies the fields
 * of a Params object into properties and casts its two enums to ints.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentProgressItemContext : SimpleContext, ISettableContext<TournamentProgressItemContext.Params>
    {
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly StringProperty PointsValue = new StringProperty();
        public readonly IntProperty ProgressItemStateId = new IntProperty();
        public readonly IntProperty PositionTypeId = new IntProperty();

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            PointsValue.Set(data.PointsValue);
            // The enums are stored as ints, so the view must map those numbers back to
            // ProgressItemState and ProgressItemPositionType.
            ProgressItemStateId.Set((int)data.State);
            PositionTypeId.Set((int)data.PositionType);
        }

        public class Params
        {
            /// <summary>
            /// Both values are doubles, so the StringProperty Set overload used above must format
            /// them.
            /// </summary>
            public double RangeValue;
            public double PointsValue;
            public ProgressItemState State;
            public ProgressItemPositionType PositionType;
        } 
    }
}
