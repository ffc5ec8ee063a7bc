/*
 * Emitter window context with two tabs over the same emitter location. The constructor registers
 * the info and garrison tab contexts with TabsContext in Tab order, so a tab index casts directly
 * to Tab and back. Refresh sets the title and both tabs from the state's location, then selects
 * the stored tab. OnTabChange writes the user's choice back into the state, so a later Refresh
 * reopens that tab.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    /// <summary>
    /// Emitter window: an info tab and a garrison tab, both showing the emitter location of the
    /// state. TabsContext indexes follow the Tab enum.
    /// </summary>
    public class EmitterInfoContext : FormContext<EmitterInfoContext.State>
    {
        public enum Tab
        {
            Info = 0,
            Units = 1,
        }

        public class State
        {
            public UserRef<Location> LocationRef;
            public Tab TabToOpen;
        }

        public readonly TabsContext Tabs;

        public readonly EmitterInfoTabContext EmitterInfoTabContext = new EmitterInfoTabContext();
        public readonly EmitterGarrisonNoLimitsContext EmitterUnitsTabContext = new EmitterGarrisonNoLimitsContext();

        public EmitterInfoContext()
        {
            Tabs = new TabsContext(new IContext[]
            {
                EmitterInfoTabContext,
                EmitterUnitsTabContext,
            });
            Tabs.OnTabIndexChange += OnTabChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            // A null location leaves the title and both tabs unchanged, and only the tab index is
            // applied.
            if (!CurrentState.LocationRef.IsNull)
            {
                TitleText.Set(CurrentState.LocationRef.Get(user).GameData.Name);
                EmitterInfoTabContext.Set(CurrentState.LocationRef);
                EmitterUnitsTabContext.Set(CurrentState.LocationRef);
            }
            Tabs.Index = (int)CurrentState.TabToOpen;
        }

        private void OnTabChange()
        {
            // Keeping the choice in the state is what makes the next Refresh select the same tab
            // again instead of the one the form was opened with.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
        }
    }
}
