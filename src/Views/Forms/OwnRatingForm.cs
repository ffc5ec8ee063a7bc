using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The form for the player's own rating, bound to OwnRatingContext.
    /// </summary>
    public class OwnRatingForm : Form<OwnRatingContext>
    {
        public override FormType Type
        {
            get { return FormType.OwnRatingForm; }
        }
    }
}
