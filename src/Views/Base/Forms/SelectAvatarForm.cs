/*
 * Ties FormType.SelectAvatarForm to a form bound to SelectAvatarFormContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Forms
{
	public class SelectAvatarForm : Form<Assets.ViewModel.Base.Forms.SelectAvatar.SelectAvatarFormContext>
	{
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.SelectAvatarForm;
			}
		}
	}
}
