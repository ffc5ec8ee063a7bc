/*
 * Holds one row of a technology specifics table, a property name with its current and next integer
 * values, as bindable properties that are filled in one call from a plain State object.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
    public class TechInfoSpecificTableItemContext : SimpleContext, ISettableContext<TechInfoSpecificTableItemContext.State>
    {
        public readonly StringProperty PropertyName = new StringProperty();
        public readonly IntProperty Current = new IntProperty();
        public readonly IntProperty Next = new IntProperty();

        #region Nested

        public class State
        {
            public string PropertyName;
            public int Current;
            public int Next;
        }

        #endregion

        /// <summary>
        /// Copies the three State fields into the matching properties, one after another; a null
        /// state throws before any property changes.
        /// </summary>
        public void Set(State state)
        {
            PropertyName.Set(state.PropertyName);
            Current.Set(state.Current);
            Next.Set(state.Next);
        }
    }
}
