using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.News;

namespace Assets.Views.Forms
{
    using Assets.Views.Base.Common;

    /// <summary>
    /// The news form, bound to NewsContext.
    /// </summary>
    public class NewsForm : Form<NewsContext>
    {
        public override FormType Type { get { return FormType.NewsForm; } }
    }
}
