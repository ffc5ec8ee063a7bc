using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	/// <summary>
	/// The FAQ article screen, bound to FaqArticleFormContext.
	/// </summary>
	public class FaqArticleForm : Form<Assets.ViewModel.Base.Forms.Faq.FaqArticleFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.FaqArticleForm;
			}
		}
	}
}
