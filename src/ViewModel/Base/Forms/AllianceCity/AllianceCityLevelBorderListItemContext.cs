/*
 * One downgrade-level marker in the city tab: FillBorders builds a State for each level, and Set
 * copies its level and checked flag into the bound properties.
 */
#region Using

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

#endregion

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityLevelBorderListItemContext : SimpleContext, ISettableContext<AllianceCityLevelBorderListItemContext.State>
    {

        #region Properties

        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsChecked = new BoolProperty();

        #endregion


        #region Set

        public void Set(State state)
        {
            Level.Set(state.Level);
            IsChecked.Set(state.IsChecked);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A plain data carrier; FillBorders sets IsChecked when the city level is at or above
        /// Level.
        /// </summary>
        public class State
        {

            #region Variables

            public int Level;
            public bool IsChecked;

            #endregion

        }

        #endregion

    }
}
