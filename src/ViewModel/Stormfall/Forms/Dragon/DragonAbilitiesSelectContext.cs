/*
 * Form for choosing which dragon abilities to activate. It takes the activable abilities sorted by
 * DragonHelpers.DragonAbilitiesComparer and splits them into a simple list and a VIP list. Items
 * in the dragon's saved selection are marked selected. Every click recomputes counts and lock
 * flags, and saving sends a SaveAbilitiesCmd with the chosen type ids, returning to the previous
 * form on success. ResetSelection in the state reloads everything from user data and is then
 * cleared, so later refreshes keep unsaved picks.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Stormfall.Common;
using Assets.ViewModel.Base.Forms.Dragon;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
   public class DragonAbilitiesSelectContext : FormContext<DragonAbilitiesSelectContext.State>
   {
      public class State
      {
         public bool ResetSelection = true;
      }

      /// <summary>
      /// Set when the save command starts and cleared when it finishes, so repeated taps send at
      /// most one command at a time.
      /// </summary>
      private bool _saveCommandSent;

      public readonly IntProperty SelectedAbilitiesCount = new IntProperty();
      public readonly IntProperty SelectedVipAbilitiesCount = new IntProperty();
      public readonly IntProperty MaxAbilitiesCount = new IntProperty();

      public readonly ContextList<DragonBonusSelectionListItemContext> SimpleAbilities = new ContextList<DragonBonusSelectionListItemContext>();

      public readonly ContextList<DragonBonusSelectionListItemContext> VipAbilities = new ContextList<DragonBonusSelectionListItemContext>();

      public readonly BoolProperty ShowSimpleAbilities = new BoolProperty(true);
      public readonly BoolProperty ShowVipAbilities = new BoolProperty(true);

      protected override void Initialize(Model.Gameplay.UserReadContext user)
      {
         TitleText.SetLocalizedValue("forms-dragonAbilitiesSelectionForm-title");
         HelpText.Set("forms-dragonAbilitiesSelectionForm-help");

         ResetData(user);
      }

      private void ResetData(Model.Gameplay.UserReadContext user)
      {
         FillAbilities(user);
         CalculateSelectedCount(user);

         // Cleared so later refreshes do not rebuild the lists and overwrite the player's unsaved
         // choices.
         CurrentState.ResetSelection = false;
      }

      /// <summary>
      /// Both sections are expanded again each time the form is enabled, dropping earlier toggles.
      /// </summary>
      protected override void OnEnabled()
      {
         ShowSimpleAbilities.Set(true);
         ShowVipAbilities.Set(true);
      }

      protected override void Refresh(Model.Gameplay.UserReadContext user)
      {
         CheckEmptyState();

         if (CurrentState.ResetSelection)
            ResetData(user);
      }

      private void FillAbilities(Model.Gameplay.UserReadContext user)
      {
         // With no abilities, both lists keep their previous contents.
         if (user.Dragon.Abilities == null)
            return;

         var allAbilities = user.Dragon.GetActivableAbilities(true).ToList();
         // Sorting before splitting keeps each list in comparer order: higher level first, ties by
         // type id descending. The Select index restarts at 0 in each filtered list.
         allAbilities.Sort(DragonHelpers.DragonAbilitiesComparer);

         SimpleAbilities.Set(user, allAbilities
                                      .Where(ability => ability.AbilityType.GroupId != AbilityGroupId.Vip)
                                      .Select((ability, index) => new DragonBonusSelectionListItemContext.SelectionState(index)
                                                         {
                                                            TypeId = ability.TypeId,
                                                            OnSelect = OnSimpleSelect
                                                         }));

         VipAbilities.Set(user, allAbilities
                                   .Where(ability => ability.AbilityType.GroupId == AbilityGroupId.Vip)
                                   .Select((ability, index) => new DragonBonusSelectionListItemContext.SelectionState(index)
                                                      {
                                                         TypeId = ability.TypeId,
                                                         OnSelect = OnVipSelect
                                                      }));

         // Selection flags are set only when a saved selection exists; otherwise items keep the
         // value they were created with.
         if (user.Dragon.SelectedAbilities != null)
            foreach (var context in SimpleAbilities.List.Union(VipAbilities.List))
            {
               var selectedAbilities = user.Dragon.SelectedAbilities;
               bool Predicate(int i) => i == context.AbilityId.Value;

               context.IsSelected.Set(selectedAbilities.Any(Predicate));
            }
      }

      private void CalculateSelectedCount(Model.Gameplay.UserReadContext user)
      {
         // Counts are derived from the items' flags, not from user data, so they reflect unsaved
         // picks.
         var selectedSimple = SimpleAbilities.List.Count(context => context.IsSelected);
         var selectedVip = VipAbilities.List.Count(context => context.IsSelected);
         int selected = selectedSimple + selectedVip;

         SelectedAbilitiesCount.Set(selected);
         SelectedVipAbilitiesCount.Set(selectedVip);
         MaxAbilitiesCount.Set(user.Dragon.MaxActiveAbilitites);

         // With a maximum of 3, once 3 abilities are selected every unselected simple item locks;
         // at 2 none do.
         foreach (DragonBonusSelectionListItemContext context in SimpleAbilities)
            context.IsLocked.Set(!context.IsSelected && selected >= user.Dragon.MaxActiveAbilitites);

         // VIP lock flags are updated only while no VIP item is selected. After one is picked,
         // they keep their last values.
         if (selectedVip == 0)
            foreach (DragonBonusSelectionListItemContext context in VipAbilities)
               context.IsLocked.Set(!context.IsSelected && selected >= user.Dragon.MaxActiveAbilitites);
      }

      /// <summary>
      /// Only an unlocked item toggles. Counts and locks are still recomputed after every click,
      /// including ignored ones.
      /// </summary>
      private void OnSimpleSelect(DragonBonusSelectionListItemContext item)
      {
         if (!item.IsLocked)
            item.IsSelected.Set(!item.IsSelected);

         using (var user = Model.AppModel.ReadUserOrUseCurrent())
         {
            CalculateSelectedCount(user);
         }
      }

      private void OnVipSelect(DragonBonusSelectionListItemContext item)
      {
         // VIP picks are exclusive: clicking the selected one clears it. Picking an unlocked one
         // deselects every other VIP item, so at most one VIP is selected.
         if (item.IsSelected)
            item.IsSelected.Set(false);
         else if (!item.IsLocked)
            foreach (DragonBonusSelectionListItemContext context in VipAbilities)
               context.IsSelected.Set(context == item);

         using (var user = Model.AppModel.ReadUserOrUseCurrent())
         {
            CalculateSelectedCount(user);
         }
      }

      public void OnSaveChanges()
      {
         if (_saveCommandSent)
            return;

         // Collects the type ids of every selected item across both lists. An empty result shows a
         // message and sends nothing.
         var abilities = SimpleAbilities.List.Union(VipAbilities.List).Where(context => context.IsSelected.Value).Select(context => context.AbilityId.Value).ToList();
         if (abilities.Count == 0)
         {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-dragonAbilitiesSelection-noSelectedAbilities"), DialogResult.Ok);
            return;
         }

         // Returns to the previous form only on success. The sent flag blocks new saves until the
         // command finishes.
         new SaveAbilitiesCmd(abilities)
            .IfStarting(_ => { _saveCommandSent = true; })
            .IfOk(_ => { AppViewModel.Forms.OpenPrevious(); })
            .IfFinished(_ => { _saveCommandSent = false; })
            .Execute();
      }

      public void OnShowSimpleAbilities()
      {
         // Toggles the section's visibility; OnEnabled resets it to shown.
         ShowSimpleAbilities.Set(!ShowSimpleAbilities);
      }

      public void OnShowVipAbilities()
      {
         ShowVipAbilities.Set(!ShowVipAbilities);
      }
   }
}
