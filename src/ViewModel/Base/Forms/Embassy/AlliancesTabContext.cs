/*
 * Hosts the alliance browsing tabs: a rated alliance list and a list of alliances the player can
 * enter at once. The constructor builds one tab per Tab enum value, so a tab's index equals its
 * enum value. Refresh chooses the active tab from the player's alliance state and a one-shot
 * TabToOpen request. The static JoinAllianceInProgress flag is raised by either child when a join
 * starts and cleared through UpdateCommandStatus once the alliance data has stopped loading.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AlliancesTabContext:RefreshableContext
    {
        public readonly TabsContext Tabs;
        public readonly BoolProperty ShowDefaultAlliancesList = new BoolProperty();
        private bool _userHasAlliance;

        public AlliancesTabContext()
        {
            // The enum values come back in declaration order, which is what makes tab indices
            // match the Tab values used in Refresh and TryToResetAlliances.
            Tab[] tabs =(Tab[])Tab.AlliancesList.GetType().GetEnumValues();
            TabItem[] items = new TabItem[tabs.Length];
            for (int i = 0; i < tabs.Length; i++)
            {
                items[i] = CreateTabItem(tabs[i]);
            }
            Tabs = new TabsContext(items);
        }

        /// <summary>
        /// Static, so the flag is shared by every instance of this context.
        /// </summary>
        public static bool JoinAllianceInProgress { get; private set; }

        /// <summary>
        /// The request is applied only when it equals EnterToAlliance and the player has no
        /// alliance; it is then reset to -1 so it takes effect once.
        /// </summary>
        public int TabToOpen { private get; set; }

        public enum Tab
        {
            AlliancesList,
            EnterToAlliance
        }

        private TabItem CreateTabItem(Tab tab)
        {
            switch (tab)
            {
                case Tab.AlliancesList:
                    return GetAlliancesListTab();
                case Tab.EnterToAlliance:
                    return GetEnterToAllianceTab();
                default:
                    // Every Tab value needs a case here, otherwise the constructor throws.
                    throw new System.InvalidOperationException("Tab doesn't exists");
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // The field is cached here because the tab loaders and TryToResetAlliances read it
            // later.
            ShowDefaultAlliancesList.Set(_userHasAlliance = user.Alliance.HasAlliance);

            if (user.Alliance.HasAlliance)
            {
                // A player who is already in an alliance is always shown the alliance list tab.
                Tabs.Index = 0;
            }
            else if (TabToOpen == (int)Tab.EnterToAlliance)
            {
                    Tabs.Index = TabToOpen;
                    TabToOpen = -1;
            }
        }

        protected virtual TabItem GetAlliancesListTab()
        {
            AlliancesDataContext context = new AlliancesDataContext(); 
            context.OnJoinInited += OnJoinInited;
            // The lambda reads _userHasAlliance when the tab loads, not when it is created, so it
            // picks up the value from the latest Refresh.
            return new TabItem(context, () => context.LoadRatings(_userHasAlliance, _userHasAlliance));
        }

        protected virtual TabItem GetEnterToAllianceTab()
        {
            EnterImmediatelyTabContext context = new EnterImmediatelyTabContext();
            context.OnJoinInited += OnJoinInited;
            return new TabItem(context, context.LoadAlliances);
        }

        public void UpdateCommandStatus(UserReadContext user)
        {
            // While alliance data is still loading, the join flag stays raised.
            if (user.Alliance.IsLoading) return;
            JoinAllianceInProgress = false;
        }

        private static void OnJoinInited()
        {
            JoinAllianceInProgress = true;
        }

        public void TryToResetAlliances()
        {
            switch (Tabs.Index)
            {
                case (int)Tab.EnterToAlliance:
                    // The tab content is cast to the type that CreateTabItem put at this index.
                    var enter = (EnterImmediatelyTabContext)Tabs[Tabs.Index];
                    if (enter == null) return;
                    enter.LoadAlliances();
                    break;
                case (int)Tab.AlliancesList:
                    var ratings = (AlliancesDataContext)Tabs[Tabs.Index];
                    if (ratings == null) return;
                    ratings.LoadRatings(_userHasAlliance, _userHasAlliance);
                    break;
            }
        }
    }
}
