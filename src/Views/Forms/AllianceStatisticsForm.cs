using Assets.ViewModel.Base;


namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;
    using Assets.Views.Controls;
    using Assets.ViewModel.Forms.AllianceStatistics;
    using UnitId = System.Int32;
    using UnitCount = System.Int32;

    public class AllianceStatisticsForm : Form<AllianceStatisticsContext>
    {
        public override FormType Type
        {
            // The enum member is spelled AllianceStatiscticsForm, and it must match that spelling.
            get { return FormType.AllianceStatiscticsForm; }
        }
    }
}
