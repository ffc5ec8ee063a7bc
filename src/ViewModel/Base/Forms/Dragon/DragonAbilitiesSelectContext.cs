/*
 * Backs a form where the player picks which of the dragon's activatable abilities are active,
 * split into a simple list and a VIP list. ResetData fills both lists from the dragon's current
 * selection and then CalculateSelectedCount works out totals and lock flags. Each item click goes
 * to OnSimpleSelect or OnVipSelect, which change selection and rerun CalculateSelectedCount.
 * OnSaveChanges sends the chosen ids with SaveAbilitiesCmd and returns to the previous form on
 * success. The state's ResetSelection flag decides whether a refresh throws away unsaved picks.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;


namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesSelectContext : FormContext<DragonAbilitiesSelectContext.State>
    {
        /// <summary>
        /// Set when the save command starts and cleared when it finishes, so repeated save clicks
        /// while a command is running send nothing.
        /// </summary>
        private bool _saveCommandSent;

        /// <summary>
        /// SelectedAbilitiesCount counts both lists; SelectedVipAbilitiesCount counts only the VIP
        /// part of that total.
        /// </summary>
        public readonly IntProperty SelectedAbilitiesCount = new IntProperty();
        public readonly IntProperty SelectedVipAbilitiesCount = new IntProperty();
        public readonly IntProperty MaxAbilitiesCount = new IntProperty();

        /// <summary>
        /// Items in both lists share one index sequence: simple abilities come first and VIP
        /// indices continue after them.
        /// </summary>
        public readonly ContextList<DragonBonusSelectionListItemContext> SimpleAbilities =
            new ContextList<DragonBonusSelectionListItemContext>();

        public readonly ContextList<DragonBonusSelectionListItemContext> VipAbilities =
            new ContextList<DragonBonusSelectionListItemContext>();

        /// <summary>
        /// Panel visibility toggles; OnEnabled sets both back to true every time the form is
        /// enabled.
        /// </summary>
        public readonly BoolProperty ShowSimpleAbilities = new BoolProperty(true);
        public readonly BoolProperty ShowVipAbilities = new BoolProperty(true);

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-dragonAbilitiesSelectionForm-title");
            HelpText.Set("forms-dragonAbilitiesSelectionForm-help");

            // Fills and counts once at startup; ResetData also clears ResetSelection, so the first
            // Refresh does not rebuild the lists a second time.
            ResetData(user);
        }

        private void ResetData(UserReadContext user)
        {
            FillAbilities(user);
            CalculateSelectedCount(user);

            // Once cleared, later refreshes keep the player's unsaved picks until something sets
            // ResetSelection back to true.
            CurrentState.ResetSelection = false;
        }

        protected override void OnEnabled()
        {
            ShowSimpleAbilities.Set(true);
            ShowVipAbilities.Set(true);
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            // Rebuilding here replaces every list item, so any selection made on screen and not
            // yet saved is lost.
            if (CurrentState.ResetSelection)
                ResetData(user);
        }

        private void FillAbilities(UserReadContext user)
        {
            // With no abilities the lists are not cleared and keep whatever they held before.
            if (user.Dragon.Abilities == null)
                return;

            var list = user.Dragon.GetActivableAbilities(true).ToList();
            list.Sort(DragonHelpers.DragonAbilitiesComparer);

            SimpleAbilities.Set(user,
                list.Where(ability => ability.AbilityType.GroupId != AbilityGroupId.Vip)
                    .Select((ability, i) => new DragonBonusSelectionListItemContext.SelectionState(i)
                    {
                        TypeId = ability.TypeId,
                        OnSelect = OnSimpleSelect,
                    }));

            // The offset makes indices continue from the simple list: with 3 simple and 2 VIP
            // abilities, the VIP items get indices 3 and 4.
            VipAbilities.Set(user,
                list.Where(ability => ability.AbilityType.GroupId == AbilityGroupId.Vip)
                    .Select((ability, i) => new DragonBonusSelectionListItemContext.SelectionState(i + SimpleAbilities.Count)
                    {
                        TypeId = ability.TypeId,
                        OnSelect = OnVipSelect,
                    }));

            if (user.Dragon.SelectedAbilities != null)
            {
                // An item is marked selected only if its ability id appears in the dragon's saved
                // selection.
                foreach (var context in SimpleAbilities.List.Union(VipAbilities.List))
                    context.IsSelected.Set(user.Dragon.SelectedAbilities.Any(i => i == context.AbilityId.Value));
            }
        }

        private void CalculateSelectedCount(UserReadContext user)
        {
            var simpleCount = SimpleAbilities.List.Count(context => context.IsSelected);
            var vipCount = VipAbilities.List.Count(context => context.IsSelected);
            var selectedCount = simpleCount + vipCount;

            SelectedAbilitiesCount.Set(selectedCount);
            SelectedVipAbilitiesCount.Set(vipCount);

            // Zero means no limit applies; when the limit feature is off, the method also returns
            // below without touching any lock flags.
            MaxAbilitiesCount.Set(!AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled ? 0 : user.Dragon.MaxActiveAbilitites);

            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled == false) return;

            // An unselected item is locked once the total reaches the limit. With a maximum of 3,
            // two selected leaves every item free; three selected locks all unselected ones.
            // Selected items are never locked, so they can still be cleared.
            foreach (var context in SimpleAbilities)
                context.IsLocked.Set(!context.IsSelected && !(selectedCount < user.Dragon.MaxActiveAbilitites));
            // VIP lock flags are recalculated only while no VIP ability is selected; otherwise
            // they keep the values from the last recalculation.
            if (vipCount == 0)
            {
                foreach (var context in VipAbilities)
                    context.IsLocked.Set(!context.IsSelected && !(selectedCount < user.Dragon.MaxActiveAbilitites));
            }
        }

        /// <summary>
        /// A locked item does not toggle, but counts and locks are still recalculated.
        /// </summary>
        private void OnSimpleSelect(DragonBonusSelectionListItemContext item)
        {
            if (!item.IsLocked)
                item.IsSelected.Set(!item.IsSelected);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                CalculateSelectedCount(user);
            }
        }

        private void OnVipSelect(DragonBonusSelectionListItemContext item)
        {
            // VIP abilities work like radio buttons: clicking the selected one clears it, and
            // clicking an unlocked one selects it and clears all the others, so at most one VIP
            // ability is selected.
            if (item.IsSelected)
                item.IsSelected.Set(false);
            else if (!item.IsLocked)
            {
                foreach (var context in VipAbilities)
                    context.IsSelected.Set(context == item);
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                CalculateSelectedCount(user);
            }
        }

        public void OnSaveChanges()
        {
            if (_saveCommandSent)
                return;

            // Ids come from both lists in display order, simple first and then VIP.
            var abilities = SimpleAbilities.List.Union(VipAbilities.List)
                .Where(context => context.IsSelected.Value)
                .Select(context => context.AbilityId.Value).ToList(); ;

            // An empty selection is never sent; the player gets a message box instead.
            if (abilities.Count == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-dragonAbilitiesSelection-noSelectedAbilities"),
                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            }
            else
            {
                new SaveAbilitiesCmd(abilities)
                    .IfStarting(() => _saveCommandSent = true)
                    .IfOk(() => AppViewModel.Forms.OpenPrevious())
                    .IfFinished(() => _saveCommandSent = false)
                    .Execute();
            }
        }

        public void OnShowSimpleAbilities()
        {
            ShowSimpleAbilities.Set(!ShowSimpleAbilities);
        }

        public void OnShowVipAbilities()
        {
            ShowVipAbilities.Set(!ShowVipAbilities);
        }

        public class State
        {
            /// <summary>
            /// Starts true in every new state, which is read as a request to rebuild the lists.
            /// </summary>
            public bool ResetSelection = true;
        }
    }
}
