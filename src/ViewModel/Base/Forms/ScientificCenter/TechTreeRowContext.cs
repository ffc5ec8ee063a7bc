/*
 * Holds three tech tree element contexts as one row of the tree, either supplied by the caller or,
 * through the parameterless constructor, three new ones.
 */
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
    public class TechTreeRowContext : SimpleContext
    {
        public readonly TechTreeElementContext First;
        public readonly TechTreeElementContext Second;
        public readonly TechTreeElementContext Third;

        /// <summary>
        /// Delegates to the three-element constructor with fresh elements.
        /// </summary>
        public TechTreeRowContext() : this(new TechTreeElementContext(), new TechTreeElementContext(), new TechTreeElementContext())
        {
        }

        public TechTreeRowContext(TechTreeElementContext first, TechTreeElementContext second, TechTreeElementContext third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }
}
