/*
 * Form bound to a DragonInfoContext, reporting FormType.DragonInfoForm as its type to the base
 * Form class.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.ViewModel.Base.Forms.Dragon;

namespace Assets.Views.Stormfall.Forms
{
    public class DragonInfoForm : Form<DragonInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.DragonInfoForm; }
        }
    }
}
