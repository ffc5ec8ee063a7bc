/*
 * Ties FormType.SettingsForm to a form bound to SettingsContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SettingsForm : Form<Assets.ViewModel.Forms.Settings.SettingsContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SettingsForm;
			}
		}
	}
}
