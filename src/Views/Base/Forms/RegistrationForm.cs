/*
 * Ties FormType.RegistrationForm to a form bound to RegistrationContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class RegistrationForm : Form<Assets.ViewModel.Forms.Authorization.RegistrationContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.RegistrationForm;
			}
		}
	}
}
