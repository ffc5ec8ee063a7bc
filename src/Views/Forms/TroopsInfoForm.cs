/*
 * View form for TroopsInfoContext; its Type returns FormType.TroopsInfo.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsInfo;

namespace Assets.Views.Forms
{
    public class TroopsInfoForm : Base.Common.Form<TroopsInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.TroopsInfo; }
        }
    }
}
