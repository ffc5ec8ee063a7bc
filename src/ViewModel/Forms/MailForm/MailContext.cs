using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using MailHelper = Assets.ViewModel.Base.Common.Misc.MailHelper;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.MailForm
{
    /// <summary>
    /// Form behind the mail screen: one message tab and three adviser report tabs, with only the
    /// selected tab's context enabled.
    /// </summary>
    public class MailContext : FormContext<MailContext.State>
    {
        /// <summary>
        /// Only this tab is enabled or disabled along with the form; the other tab contexts stay
        /// idle until selected.
        /// </summary>
        private IContext _currentTab;

        public enum Tabs
        {
            Mail,
            MilitaryReports,
            SocialReports,
            ScientificReports
        }

        public class State
        {
            public Tabs Tab;
        }

        public readonly DialogsMailContext Dialogs = new DialogsMailContext();
        public readonly MilitaryMailContext MilitaryReports = new MilitaryMailContext();
        public readonly SocialMailContext SocialReports = new SocialMailContext();
        public readonly ScientificMailContext ScientificReports = new ScientificMailContext();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly IntProperty UnreadDialogsCount = new IntProperty();
        public readonly IntProperty UnreadMilitaryReportsCount = new IntProperty();
        public readonly IntProperty UnreadSocialReportsCount = new IntProperty();
        public readonly IntProperty UnreadScientificReportsCount = new IntProperty();
        public readonly DropDownContext DropDown = new DropDownContext();
        
        /// <summary>
        /// Static, so the edit mode is shared by all report tabs and survives between openings;
        /// Initialize turns it off each time the form is set up.
        /// </summary>
        public static bool MessagesEditModeEnabled { get; private set; }

        protected override void Initialize(UserReadContext user)
        {
            // Every TabIndex change goes through TabIndexOnChange, which swaps the enabled tab
            // context.
            TabIndex.OnChange += TabIndexOnChange;

            MessagesEditModeEnabled = false;
            TitleText.SetLocalizedValue("forms-MailClient-mailDefaultTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        protected override void Refresh(UserReadContext user)
        {
            UnreadDialogsCount.Set(user.Messages.UnreadDialogsCount);
            UnreadMilitaryReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Military));
            // Trade and Diplomatic are combined as flags, so the Social tab counts unread reports
            // from both advisers.
            UnreadSocialReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Trade | AdviserTypeId.Diplomatic));
            UnreadScientificReportsCount.Set(user.Messages.GetUnreadAdviserReportsCount(AdviserTypeId.Scientific));

            // A saved tab wins. Without one, the first tab with unread items is picked in order
            // Mail, Military, Social, Scientific, and Mail is the fallback when nothing is unread.
            int newTab;
            if(CurrentState != null)
                newTab = (int) CurrentState.Tab;
            else if(UnreadDialogsCount.Value > 0)
                newTab = (int)Tabs.Mail;
            else if(UnreadMilitaryReportsCount.Value > 0)
                newTab = (int) Tabs.MilitaryReports;
            else if(UnreadSocialReportsCount.Value > 0)
                newTab = (int)Tabs.SocialReports;
            else if(UnreadScientificReportsCount.Value > 0)
                newTab = (int)Tabs.ScientificReports;
            else
                newTab = (int)Tabs.Mail;

            CheckEmptyState();
            // Setting the index switches the tab through TabIndexOnChange, which writes
            // CurrentState.Tab, so that handler needs CurrentState to be non-null here.
            TabIndex.Set(newTab);

            // Runs after TabIndex.Set, so it checks the tab that is now selected.
            CheckQuestComplitions();
            // The OpenAdviser completion is attempted only when the user has no reinforcement
            // report.
            if (!MailHelper.ContainsReinforcementReport(user))
                Model.Base.Gameplay.Quests.Completions.QuestCompletionByClient.TryComplete(user, Model.Gameplay.Quests.Completions.QuestCompletionByClientCode.OpenAdviser, 1);
        }

        private void TabIndexOnChange()
        {
            // The state is written before the wizard check and the quest check, because both of
            // them read CurrentState.Tab.
            CurrentState.Tab = (Tabs) TabIndex.Value;

            AppViewModel.MainScene.Context.Wizard.Utils.CheckMailTab(CurrentState.Tab);
            CheckQuestComplitions();

            CurrentState.Tab = (Tabs) TabIndex.Value;

            // The old tab is disabled before the new one is enabled, so at most one tab context
            // listens for changes.
            if(_currentTab != null)
                _currentTab.Disable();

            // Null only for a value outside Tabs; the null checks then leave no tab enabled.
            _currentTab = GetTabContext(CurrentState.Tab);

            if(_currentTab != null)
                _currentTab.Enable();
        }

        private void CheckQuestComplitions()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                switch(CurrentState.Tab)
                {
                    case Tabs.Mail:
                        Model.Base.Gameplay.Quests.Completions.QuestCompletionByClient.TryComplete(user, Model.Gameplay.Quests.Completions.QuestCompletionByClientCode.OpenMail, 0);
                        break;
                }
            }
        }

        private IContext GetTabContext(Tabs tab)
        {
            switch(tab)
            {
                case Tabs.Mail:
                    return Dialogs;
                case Tabs.MilitaryReports:
                    return MilitaryReports;
                case Tabs.SocialReports:
                    return SocialReports;
                case Tabs.ScientificReports:
                    return ScientificReports;
                default:
                    return null;
            }
        }

        public void ShowBlackList()
        {
            AppViewModel.Forms.Open(FormType.MailBlackListForm);
        }

        public void ShowFriends()
        {
            AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriends.MailFriendsContext.State());
        }

        /// <summary>
        /// Toggles the shared edit mode and pushes it to every report item already shown. The Mail
        /// tab is not updated here.
        /// </summary>
        public void SetInEditState()
        {
            MessagesEditModeEnabled = !MessagesEditModeEnabled;
            MilitaryReports.UpdateEditMode();
            SocialReports.UpdateEditMode();
            ScientificReports.UpdateEditMode();
        }

        /// <summary>
        /// Does nothing on the Mail tab, because only report tabs have a ReadAll.
        /// </summary>
        public void ReadAllState()
        {
            switch (CurrentState.Tab)
            {
                case Tabs.MilitaryReports:
                    MilitaryReports.ReadAll();
                    break;
                case Tabs.SocialReports:
                    SocialReports.ReadAll();
                    break;
                case Tabs.ScientificReports:
                    ScientificReports.ReadAll();
                    break;
            }
        }
    }

    /// <summary>
    /// Military reports tab. The filter dropdown index is cast straight to MilitaryReportsTypes, so
    /// the filter order has to match that enum.
    /// </summary>
    public class MilitaryMailContext : RefreshableContext
    {
        public readonly Collection<MilitaryReportItemContext> Reports = new Collection<MilitaryReportItemContext>();
        /// <summary>
        /// The filter last shown, so a report opened from the list can step to its neighbours.
        /// </summary>
        public static MailHelper.MilitaryReportsTypes MilitaryType;
        public readonly DropDownContext DropDown = new DropDownContext();

        protected override void Initialize(UserReadContext user)
        {
            DropDown.Set(MailHelper.MilitaryFilters);
        }

        protected override void OnEnabled()
        {
            // The filter goes back to its first entry each time the tab is enabled.
            DropDown.SetIndex(0);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
            Subscriber.Enable(h => DropDown.OnItemSelected += h, h => DropDown.OnItemSelected -= h);
        }

        protected override void Refresh(UserReadContext user)
        {
            MilitaryType = (MailHelper.MilitaryReportsTypes)DropDown.Index;
            Reports.Set(user, MailHelper.GetMilitaryReports(user, MilitaryType));
        }

        public void UpdateEditMode()
        {
            foreach (var reportItemContext in Reports)
                reportItemContext.UpdateEditMode();
        }

        /// <summary>
        /// Only the reports that pass the current filter are marked. The items are flagged read
        /// locally first, then one model edit is made, and that edit is skipped when the list is
        /// empty.
        /// </summary>
        public void ReadAll()
        {
            var messages = new List<long>();

            foreach (var reportItemContext in Reports)
            {
                messages.Add(reportItemContext.MessageId.Value);
                reportItemContext.IsRead.Set(true);
            }

            if(messages.Count == 0)
                return;

            using (var user = AppModel.EditUser())
                user.Messages.MarkMessagesAsRead(messages);
        }
    }

    /// <summary>
    /// Scientific reports tab. It works like the military tab, and its dropdown index is cast to
    /// ScientificReportsTypes.
    /// </summary>
    public class ScientificMailContext : RefreshableContext
    {
        public readonly Collection<ScientificReportItemContext> Reports = new Collection<ScientificReportItemContext>();
        public readonly DropDownContext DropDown = new DropDownContext();

        protected override void Initialize(UserReadContext user)
        {
            DropDown.Set(MailHelper.ScientificFilters);
        }

        protected override void OnEnabled()
        {
            DropDown.SetIndex(0);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
            Subscriber.Enable(h => DropDown.OnItemSelected += h, h => DropDown.OnItemSelected -= h);
        }

        protected override void Refresh(UserReadContext user)
        {
            Reports.Set(MailHelper.GetScientificMessagesList(user, (MailHelper.ScientificReportsTypes)DropDown.Index));
        }

        public void UpdateEditMode()
        {
            foreach (var reportItemContext in Reports)
                reportItemContext.UpdateEditMode();
        }

        public void ReadAll()
        {
            var messages = new List<long>();

            foreach (var reportItemContext in Reports)
            {
                messages.Add(reportItemContext.MessageId.Value);
                reportItemContext.IsRead.Set(true);
            }

            if(messages.Count == 0)
                return;

            using (var user = AppModel.EditUser())
                user.Messages.MarkMessagesAsRead(messages);
        }
    }

    /// <summary>
    /// Social (trade and diplomatic) reports tab. Its dropdown index is cast to SocialReportsTypes.
    /// </summary>
    public class SocialMailContext : RefreshableContext
    {
        public readonly Collection<SocialReportItemContext> Reports = new Collection<SocialReportItemContext>();
        public readonly DropDownContext DropDown = new DropDownContext();

        protected override void Initialize(UserReadContext user)
        {
            DropDown.Set(MailHelper.SocialFilters);
        }

        protected override void OnEnabled()
        {
            DropDown.SetIndex(0);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
            Subscriber.Enable(h => DropDown.OnItemSelected += h, h => DropDown.OnItemSelected -= h);
        }

        protected override void Refresh(UserReadContext user)
        {
            Reports.Set(MailHelper.GetSocialReports(user, (MailHelper.SocialReportsTypes)DropDown.Index));
        }

        public void UpdateEditMode()
        {
            foreach (var reportItemContext in Reports)
                reportItemContext.UpdateEditMode();
        }

        public void ReadAll()
        {
            var messages = new List<long>();

            foreach (var reportItemContext in Reports)
            {
                messages.Add(reportItemContext.MessageId.Value);
                reportItemContext.IsRead.Set(true);
            }

            if(messages.Count == 0)
                return;

            using (var user = AppModel.EditUser())
                user.Messages.MarkMessagesAsRead(messages);
        }
    }
}
