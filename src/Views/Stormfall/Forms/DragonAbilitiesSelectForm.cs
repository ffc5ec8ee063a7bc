/*
 * Form bound to a DragonAbilitiesSelectContext, identifying itself to the base Form as
 * FormType.DragonAbilitiesSelectForm.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms.Dragon;

namespace Assets.Views.Stormfall.Forms
{
    public class DragonAbilitiesSelectForm : Form<DragonAbilitiesSelectContext>
    {
        public override FormType Type
        {
            get { return FormType.DragonAbilitiesSelectForm; }
        }
    }
}
