/*
 * Form view typed on ChangeNameFormContext through the generic Form base; its only member reports
 * FormType.ChangeNameForm as the form's type.
 */
using Assets.Model.Common.Events;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Extensions;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
    public class ChangeNameForm : Form<ChangeNameFormContext>
    {
        public override FormType Type
        {
            get { return FormType.ChangeNameForm; }
        }
    }
}
