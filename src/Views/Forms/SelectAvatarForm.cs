/*
 * View form for SelectAvatarContext, identified by FormType.SelectAvatarForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.Views.Forms
{
    public class SelectAvatarForm : Base.Common.Form<SelectAvatarContext>
    {
        public override FormType Type
        {
            get { return FormType.SelectAvatarForm; }
        }
    }
}
