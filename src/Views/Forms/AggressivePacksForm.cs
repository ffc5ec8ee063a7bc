using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form listing aggressive packs, bound to AggressivePacksFormContext.
    /// </summary>
    public class AggressivePacksForm : Form<AggressivePacksFormContext>
    {
        public override FormType Type
        {
            get { return FormType.AggressivePacksForm; }
        }
    }
}
