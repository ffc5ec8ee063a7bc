using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	/// <summary>
	/// The character choice screen, bound to ChooseCharacterFormContext.
	/// </summary>
	public class ChooseCharacterForm : Form<Assets.ViewModel.Base.Forms.ChooseHeroForm.ChooseCharacterFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.ChooseCharacterForm;
			}
		}
	}
}
