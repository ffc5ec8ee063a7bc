/*
 * Uses a plain string as its popup state and shows it unchanged through the bound Text property.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class FormWizardHelperSimplePopupContext : PopupContext<string>
	{
		public readonly StringProperty Text = new StringProperty();

		protected override void Set()
		{
			Text.Set(CurrentState);
		}
	}
}
