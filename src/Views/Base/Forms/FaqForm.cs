using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	/// <summary>
	/// The FAQ screen, bound to FaqFormContext.
	/// </summary>
	public class FaqForm : Form<Assets.ViewModel.Base.Forms.Faq.FaqFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.FaqForm;
			}
		}
	}
}
