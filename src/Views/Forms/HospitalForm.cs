using Assets.ViewModel.Base;


namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.ViewModel.Forms.HospitalForm;
    using UnitIdentifier = System.Int32;
    using UnitCount = System.Int32;

    /// <summary>
    /// The hospital form, bound to HospitalFormContext.
    /// </summary>
    public class HospitalForm : Form<HospitalFormContext>
    {
        public override FormType Type { get { return FormType.HospitalForm; } }
    }
}
