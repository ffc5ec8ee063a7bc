/*
 * Form bound to a StormfallAllianceEmittersContext whose Type reports
 * FormType.AllianceEmittersForm for identification.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Stormfall.Forms.Embassy;
using Assets.Views.Base.Common;

namespace Assets.Views.Stormfall.Forms
{
    public class AllianceEmittersForm : Form<StormfallAllianceEmittersContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceEmittersForm; }
        }
    }
}
