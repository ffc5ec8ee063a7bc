/*
 * One tech tree row: three cell contexts fed by X values 1, 2 and 3, created with the row and
 * never replaced.
 */
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Forms.ScientificCenter
{
    public class TechTreeRowContext : SimpleContext
    {
        public readonly TechTreeElementContext First = new TechTreeElementContext();
        public readonly TechTreeElementContext Second = new TechTreeElementContext();
        public readonly TechTreeElementContext Third = new TechTreeElementContext();
    }
}
