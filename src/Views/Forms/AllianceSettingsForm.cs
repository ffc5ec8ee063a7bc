using Assets.ViewModel.Base;


namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.AllianceSettings;

    /// <summary>
    /// The form for alliance settings, bound to AllianceSettingsContext.
    /// </summary>
    public class AllianceSettingsForm : Form<AllianceSettingsContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceSettingsForm; }
        }
    }
}
