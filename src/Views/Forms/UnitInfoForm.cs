/*
 * View form for UnitInfoContext, identified by FormType.UnitInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.Views.Forms
{
    public class UnitInfoForm : Base.Common.Form<UnitInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.UnitInfoForm; }
        }
    }
}
