/*
 * View form for RatingsContext, identified as FormType.RatingsForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.Views.Forms
{
    public class RatingsForm : Base.Common.Form<RatingsContext>
    {
        public override FormType Type
        {
            get { return FormType.RatingsForm; }
        }
    }
}
