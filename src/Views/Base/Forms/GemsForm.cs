using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
    // The plainest view: the layout and bindings the engine's prefab would hold are not shipped.
    public class GemsForm : Form<GemsFormContext>
    {
        public override FormType Type
        {
            get { return FormType.GemsForm; }
        }
    }
}
