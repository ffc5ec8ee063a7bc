/*
 * Declares the chat form view bound to ChatContext; beyond that it only reports FormType.ChatForm.
 */
using UnityEngine;
using Assets.ViewModel;
using Assets.Views.Common;
using Assets.ViewModel.Forms.Chat;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Forms
{
    public class ChatForm : Form<ChatContext>
    {
        public override FormType Type { get { return FormType.ChatForm; } }
    }
}
