/*
 * View form for SettingsContext, identified by FormType.SettingsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Settings;

namespace Assets.Views.Forms
{
    public class SettingsForm : Base.Common.Form<SettingsContext>
    {
        public override FormType Type
        {
            get { return FormType.SettingsForm; }
        }
    }
}
