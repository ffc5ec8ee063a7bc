/*
 * Declares the scientific center view as a page over ScientificCenterContext, reporting
 * FormType.ScientificCenterForm as its type.
 */
using Assets.ViewModel;
using Assets.Views.Common;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class ScientificCenterForm : Page<ScientificCenterContext>
    {
        public override FormType Type { get { return FormType.ScientificCenterForm; } }
    }
}
