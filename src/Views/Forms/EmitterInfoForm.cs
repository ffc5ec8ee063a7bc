using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Emitters;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for emitter info, bound to EmitterInfoContext.
    /// </summary>
    public class EmitterInfoForm : Form<EmitterInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.EmitterInfoForm; }
        }
    }
}
