/*
 * View form for SideMissionContext, identified by FormType.SideMissionForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.SideMissions;

namespace Assets.Views.Forms
{
    public class SideMissionForm : Base.Common.Form<SideMissionContext>
    {
        public override FormType Type
        {
            get { return FormType.SideMissionForm; }
        }
    }
}
