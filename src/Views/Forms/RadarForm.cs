/*
 * Declares the radar view as a page bound to RadarContext, identified by FormType.RadarForm.
 */
using Assets.ViewModel;
using Assets.Views.Common;
using Assets.ViewModel.Forms.Radar;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class RadarForm : Page<RadarContext>
    {
        public override FormType Type { get { return FormType.RadarForm; } }
    }
}
