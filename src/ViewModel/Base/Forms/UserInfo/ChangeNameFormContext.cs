/*
 * Wraps a ChangeNameContext as a full form: on initialize it sets the localized title and puts the
 * inner context into form mode, so its errors appear as message boxes.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class ChangeNameFormContext : FormContext
	{
		public readonly ChangeNameContext ChangeName = new ChangeNameContext();

		public ChangeNameFormContext(){}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-changeName-title");
			ChangeName.Set(true);
		}
	}
}
