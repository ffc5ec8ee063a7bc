/*
 * Chat preview for one tab in the bottom bar: holds the tab, its last two messages as item
 * contexts, and a placeholder text used when there are none. Set marks the context dirty only when
 * the tab changes. Refreshes follow chat updates and chat settings changes. OnClick switches the
 * main chat to this tab and opens the chat form.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Chat;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene
{
  public class BottomChatItemContext : RefreshableContext, ISettableContext<ChatTab>
  {
    public ChatTab Tab { get; private set; }
    /// <summary>
    /// How many of the newest messages are shown; EnumerateMessages takes this many from the end of
    /// the room's list.
    /// </summary>
    public const int ChatItemsCount = 2;

    public readonly StringProperty Text = new StringProperty();
    public readonly ContextList<ChatFormItemContext> Messages = new ContextList<ChatFormItemContext>();

    [UsedImplicitly]
    public BottomChatItemContext()
    { }

    public void Set(ChatTab value)
    {
      // Same tab as before: nothing needs refreshing.
      if(Tab == value)
        return;

      Tab = value;
      MarkAsDirty();
    }

    protected override void Subscribe(UserReadContext user)
    {
      Subscriber.Enable(AppModel.Chat.OnChatUpdated);
      Subscriber.Enable(user.ChatSettings.ChatChanged);
    }

    protected override void Refresh(UserReadContext user)
    {
      var messages = GetMessages(Tab);
      Messages.Set(user, messages);
      // The placeholder appears only when the list is empty; otherwise it is cleared so stale text
      // does not remain.
      Text.Set(Messages.Count == 0 ? GetTextForEmptyItem() : string.Empty);
    }

    private string GetTextForEmptyItem()
    {
      var textKey = string.Empty;
      switch(Tab)
      {
      // All three alliance tabs share one placeholder message.
      case ChatTab.Alliance:
      case ChatTab.AllianceMain:
      case ChatTab.AllianceTrusted:
        textKey = "forms-chatForm-emptyAllianceChatMessage";

        break;
      case ChatTab.Global:
        textKey = "forms-chatForm-emptyGlobalChatMessage";

        break;
      case ChatTab.Regional:
        textKey = "forms-chatForm-emptyRegionalChatMessage";

        break;
      }

      return Localizer.Instance.Localize(textKey);
    }

    private static IEnumerable<ChatFormItemContext.State> GetMessages(ChatTab tab)
    {
      var chatRoom = AppViewModel.MainScene.Context.Chat.GetRoom(tab);
      var isAlliance = AppViewModel.MainScene.Context.Chat.IsAllianceChatTab(tab);

      // A tab with no room gives null rather than an empty sequence.
      if(chatRoom == null)
      {
        return null;
      }

      return EnumerateMessages(chatRoom.Messages, isAlliance, chatRoom.RoomId);
    }

    /// <summary>
    /// A lazy iterator: the list is read when Messages.Set enumerates it, not when GetMessages
    /// returns.
    /// </summary>
    private static IEnumerable<ChatFormItemContext.State> EnumerateMessages(List<ChatMessage> list, bool isAlliance, string roomId)
    {
      // Example: with 5 messages, begin is 5 - 2 = 3, so indices 3 and 4 are yielded. With 1
      // message, Max keeps begin at 0 and that one message is yielded.
      var begin = System.Math.Max(0, list.Count - ChatItemsCount);
      for(var i = begin; i < list.Count; i++)
        yield return new ChatFormItemContext.State
        {
          IsAllianceMessage = isAlliance, Message = list[i], RoomId = roomId
        };
    }

    public void OnClick()
    {
      // The tab is selected before the form opens, so it is already current when the chat form
      // appears.
      AppViewModel.MainScene.Context.Chat.CurrentTab.Set(Tab);
      AppViewModel.Forms.Open(FormType.ChatForm, null);
    }
  }
}
