/*
 * Drives a form showing the current user's info as tabs over a character inventory view and a
 * profile view. Initialize sets the title, loads the inventory for the app's user and selects the
 * starting tab from State. Each tab change updates the help text and hero display, then writes the
 * tab back into State for the next initialization.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Lobby;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class UserInfoContext : FormContext<UserInfoContext.State>
    {
        public readonly TabsContext Tabs;
        public readonly CharacterInventoryContext CharacterInventory = new CharacterInventoryContext();
        public readonly UserProfileContext Profile = new UserProfileContext();
        public readonly BoolProperty InventoryEnabled = new BoolProperty();

        public UserInfoContext()
        {
            Tabs = new TabsContext(CharacterInventory, Profile);
            Tabs.OnTabIndexChange += OnTabIndexChange;
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue(AppModel.Settings.Features.Inventory.Enabled ? "forms-currentUserInfo-title" : "forms-userInfo-title");
            CharacterInventory.Set(AppModel.UserId);
            
            // With the inventory feature off, the Skills tab is forced, which is index 1 given the
            // enum order Inventory, Skills, Profile; otherwise the saved TabToOpen is used.
            Tabs.Index = (int)(AppModel.Settings.Features.Inventory.Enabled ? CurrentState.TabToOpen : Tab.Skills);
            InventoryEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
        }

        protected virtual void OnTabIndexChange()
        {
            CheckEmptyState();
            // Only Inventory and Skills are handled; any other index leaves the help text and hero
            // display as they were.
            switch ((Tab)Tabs.Index)
            {
                case Tab.Inventory:
                    HelpText.Set("forms-formHero_helpEquipment");
                    CharacterInventory.Character.EnableHero.Set(true);
                    break;
                case Tab.Skills:
                    CharacterInventory.Character.EnableHero.Set(false);
                    HelpText.Set("forms-formHero_helpInfo");
                    break;
            }

            CurrentState.TabToOpen = (Tab)(Tabs.Index);
        }

        public override void OnBackClick()
        {
            // A back press that closed a popup, or that arrives while the waiting view is active,
            // is consumed without closing the form.
            if (AppViewModel.CloseOpenedPopupOnBackClick() || AppViewModel.WaitingView.Active)
                return;

            AppViewModel.Forms.Close();
        }

        public class State
        {
            public Tab TabToOpen;

            /// <summary>
            /// The default state opens the Inventory tab.
            /// </summary>
            public State() : this(Tab.Inventory)
            {
            }

            public State(Tab tab)
            {
                TabToOpen = tab;
            }
        }

        public enum Tab
        {
            Inventory,
            Skills,
            Profile
        }
    }
}
