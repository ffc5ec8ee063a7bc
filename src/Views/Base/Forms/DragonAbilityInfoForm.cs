using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	/// <summary>
	/// The dragon ability info screen, bound to DragonAbilityInfoContext.
	/// </summary>
	public class DragonAbilityInfoForm : Form<Assets.ViewModel.Base.Forms.Dragon.DragonAbilityInfoContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.DragonAbilityInfoForm;
			}
		}
	}
}
