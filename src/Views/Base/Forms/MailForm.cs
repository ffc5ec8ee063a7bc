/*
 * Form view typed on MailContext through the generic Form base; its only member reports
 * FormType.MailForm as the form's type.
 */
using Assets.Model.Base;
using Assets.Model.Common.Events;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Extensions;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
    public class MailForm : Form<MailContext>
    {
        public override FormType Type
        {
            get { return FormType.MailForm; }
        }
    }
}
