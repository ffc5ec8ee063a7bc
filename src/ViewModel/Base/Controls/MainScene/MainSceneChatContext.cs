using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Chat.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// The main scene's chat: the tab the chat shows and the tabs the player has, with the room
    /// behind each tab.
    /// </summary>
    public class MainSceneChatContext : RefreshableContext
    {
        public readonly Property<ChatTab> CurrentTab = new Property<ChatTab>(ChatTab.Global);
        public readonly EventNoExcept TabsChanged = new EventNoExcept();

        private List<ChatTab> _activeTabs = new List<ChatTab> { ChatTab.Global };

        public IEnumerable<ChatTab> ActiveTabs
        {
            get { return _activeTabs; }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        /// <summary>
        /// The alliance tab is there only while the player is in an alliance; leaving it moves the
        /// chat back to the global tab.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var tabs = new List<ChatTab> { ChatTab.Global };
            if (user.Alliance.UserInAlliance)
                tabs.Add(ChatTab.Alliance);
            if (tabs.SequenceEqual(_activeTabs))
                return;

            _activeTabs = tabs;
            if (!_activeTabs.Contains(CurrentTab.Value))
                CurrentTab.Set(ChatTab.Global);
            TabsChanged.Dispatch();
        }

        public bool IsAllianceChatTab(ChatTab tab)
        {
            return tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted;
        }

        /// <summary>
        /// Null when the tab has no room yet.
        /// </summary>
        public ChatRoom GetRoom(ChatTab tab)
        {
            if (IsAllianceChatTab(tab))
                return AppModel.Chat.AllianceRoom;
            return tab == ChatTab.Global ? AppModel.Chat.RadioRoom : null;
        }
    }
}
