using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for the aggressive pack items, bound to AggressivePackFormContext.
    /// </summary>
    public class AggressivePackItemsForm : Form<AggressivePackFormContext>
    {
        public override FormType Type
        {
            get { return FormType.AggressivePackItemsForm; }
        }
    }
}
