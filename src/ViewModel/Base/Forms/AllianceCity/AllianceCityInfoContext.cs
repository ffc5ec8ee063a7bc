/*
 * Runs the alliance city form, which has four tabs: info, units, technologies and history. The
 * open tab is kept in the form's State. On Refresh, TabToOpen is applied to Tabs. When Tabs
 * reports an index change, the index is written back into the State and the matching help key is
 * set. State can therefore both choose the first tab shown and record the last tab chosen.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityInfoContext : FormContext<AllianceCityInfoContext.State>
    {
        public enum Tab
        {
            Info = 0,
            Units = 1,
            Technologies = 2,
            History = 3,
        }

        public class State
        {
            /// <summary>
            /// Defaults to Info through the parameterless constructor.
            /// </summary>
            public Tab TabToOpen;

            public State()
                : this(Tab.Info)
            {
            }

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
        }

        public TabsContext Tabs;

        public readonly AllianceCityInfoTabContext AllianceCityInfoTabContext = new AllianceCityInfoTabContext();
        public readonly AllianceCityUnitsTabContext AllianceCityUnitsTabContext = new AllianceCityUnitsTabContext();
        public readonly AllianceCityTechnologiesTabContext AllianceCityTechnologiesTabContext = new AllianceCityTechnologiesTabContext();
        public readonly AllianceCityHistoryTabContext AllianceCityHistoryTabContext = new AllianceCityHistoryTabContext();

        public AllianceCityInfoContext()
        {
            // The order of this array must follow the Tab enum values 0 to 3, because Tabs.Index
            // and Tab are cast to each other in both directions.
            Tabs = new TabsContext(new IContext[]
            {
                AllianceCityInfoTabContext,
                AllianceCityUnitsTabContext,
                AllianceCityTechnologiesTabContext,
                AllianceCityHistoryTabContext,
            });
            Tabs.OnTabIndexChange += OnTabChange;

            TitleText.SetLocalizedValue("forms-allianceCity-title");
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            // Opens the tab stored in the current state, for example History as index 3.
            Tabs.Index = (int)CurrentState.TabToOpen;
        }

        private void OnTabChange()
        {
            // Stores the chosen tab in the state, so a later Refresh reopens the same tab.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            HelpText.Set(GetHelpText(CurrentState.TabToOpen));
        }

        private static string GetHelpText(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    return "forms-allianceCityInfo-infoTabHelp";
                case Tab.Units:
                    return "forms-allianceCityInfo-unitsTabHelp";
                case Tab.Technologies:
                    return "forms-allianceCityInfo-technologiesTabHelp";
                case Tab.History:
                    return "forms-allianceCityInfo-historyTabHelp";
                default:
                    // Any index outside the four Tab values throws instead of returning a help
                    // key.
                    throw new ArgumentOutOfRangeException("tab");
            }
        }
    }
}
