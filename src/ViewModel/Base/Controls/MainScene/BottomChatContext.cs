/*
 * Keeps one bottom chat item context for each active chat tab, rebuilding the list from ActiveTabs
 * whenever the main scene chat reports that its tabs changed.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Chat.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Chat;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Controls.MainScene
{
  public class BottomChatContext : RefreshableContext
  {
    public readonly ContextList<BottomChatItemContext> ChatTabItems = new ContextList<BottomChatItemContext>();

    public BottomChatContext()
    { }

    protected override void Subscribe(UserReadContext user)
    {
      // Only tab changes trigger a refresh here; each item context follows message updates itself.
      Subscriber.Enable(AppViewModel.MainScene.Context.Chat.TabsChanged);
    }

    [UsedImplicitly]
    protected override void Refresh(UserReadContext user)
    {
      ChatTabItems.Set(AppViewModel.MainScene.Context.Chat.ActiveTabs);
    }
  }
}
