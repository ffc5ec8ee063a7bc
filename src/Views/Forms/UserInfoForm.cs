/*
 * View form for UserInfoContext; its Type property reports FormType.UserInfoForm.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;

namespace Assets.Views.Forms
{
    public class UserInfoForm : Base.Common.Form<UserInfoContext>
    {
        public override FormType Type
        {
            get { return FormType.UserInfoForm; }
        }
    }
}
