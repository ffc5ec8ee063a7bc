/*
 * Drives the dragon info tab. It shows the dragon's name, its resources and the remaining
 * activation time, plus the slots of selected abilities with their combined price, and it runs
 * activation. Refresh rebuilds everything, while RefreshOnNormalized only updates the active flag
 * and the countdown. Subscribe listens to dragon changes, and also to normalization while the
 * dragon is active. OnActivateDragon clears the overflow flags and runs four checks in order:
 * selection, resources, store capacity, empty slots. Each check may open a dialog and stop the
 * chain; the dialog answer then opens the selection form, restarts the chain or activates
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonInfoTabContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty DragonIsActive = new BoolProperty();
        public readonly ContextList<DragonBonusListItemContext> Abilities = new ContextList<DragonBonusListItemContext>();
        public readonly StringProperty LeftTime = new StringProperty();
        public readonly DragonResourcesContext UserDragonResources = new DragonResourcesContext();
        public readonly DragonResourcesContext Price = new DragonResourcesContext();
        public readonly BoolProperty HasSelectedAbility = new BoolProperty();

        #region OnOverflowResourcesIgnore
        
        /// <summary>
        /// These flags record which resource overflows the user has already accepted during one
        /// activation attempt. When CheckStoreCapacity restarts the chain after a confirmation, the
        /// same resource is not asked about again.
        /// </summary>
        private bool _ignoreUraniumOverflow;
        private bool _ignoreTitaniteOverflow;
        private bool _ignoreMoneyOverflow;
        
        #endregion OnOverflowResourcesIgnore

        /// <summary>
        /// Normalization events are only subscribed while the dragon is active, so the countdown
        /// only ticks then.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            #region DragonSubscribe
            
            Subscriber.Enable(user.Dragon.OnChanged); // update refresh control
            if (user.Dragon.IsActive())
            {
                // Subscribe on scene object remove
                Subscriber.EnableOnNormalized(user);
            }
            
            #endregion DragonSubscribe
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            #region DragonRefreshOnScene
            
            // Once the dragon is no longer active, the context is marked dirty and resubscribed;
            // Subscribe then skips the normalization subscription because the dragon is inactive.
            if (!user.Dragon.IsActive())
                MarkAsDirtyAndResubscribe();

            UpdateBonusActivityState(user);
            
            #endregion DragonRefreshOnScene
        }

        protected override void Refresh(UserReadContext user)
        {
            #region DragonRefresh
            
            // set resources
            UserDragonResources.Set(user.Dragon.Resources, dragonPoints: user.Dragon.Points);

            Name.Set(user.Dragon.Name);

            HasSelectedAbility.Set(user.Dragon.SelectedAbilities != null
                                   && user.Dragon.SelectedAbilities.Any());

            // bonus activity state
            UpdateBonusActivityState(user);

            // update abilities info
            FillBonusesList(user);
            
            #endregion DragonRefresh
        }

        /// <summary>
        /// Shared by Refresh and RefreshOnNormalized, so both the full rebuild and the periodic
        /// tick keep the active flag and countdown current.
        /// </summary>
        private void UpdateBonusActivityState(UserReadContext user)
        {
            #region DragonUpdateBonusActivityState
            
            // set dragon state (it affects abilities)
            bool isActive = user.Dragon.IsActive();
            DragonIsActive.Set(isActive);

            // set left time 
            TimeSpan leftTime = isActive
                                ? user.Dragon.ActivationFinishTime.Value - user.Normalization.Time
                                : TimeSpan.FromHours(AppModel.Settings.Features.Dragon.AbilityExpirationTimeInHours);
            
            // While active, the countdown is the finish time minus the normalization time. While
            // inactive it shows the full configured duration: a setting of 24 hours shows a
            // 24-hour span.
            LeftTime.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.ThreeValues, false, false, false, false));
            
            #endregion DragonUpdateBonusActivityState
        }

        private void FillBonusesList(UserReadContext user)
        {
            #region DragonFillBonusesList
            
            // When SelectedAbilities already is a List<int>, that same list is used, so the Sort
            // below reorders it in place; otherwise a copy is sorted.
            var states = new List<DragonBonusListItemContext.State>();
            var activeAbilities = user.Dragon.SelectedAbilities != null
                                  ? user.Dragon.SelectedAbilities as List<int> ?? user.Dragon.SelectedAbilities.ToList()
                                  : null;
            // With nothing selected, the price shows zero and no resource is marked as missing.
            if (activeAbilities == null)
                Price.Set(DragonResources.Zero);
            else
            {
                DragonResources fullPrice = user.Dragon.GetActivationPrice(activeAbilities);
                // Missing resources are the price minus what the dragon owns, computed on a clone
                // so fullPrice stays intact for display. A price of 10 jade with 4 owned gives 6
                // missing, so jade is shown as not affordable.
                Price.Set(fullPrice, missingResources: user.Dragon.Resources == null
                                              ? null
                                              : fullPrice.Clone().Substract(user.Dragon.Resources));
                activeAbilities.Sort(DragonHelpers.ActivationSelectionDragonAbilitiesComparer);
            }

            // fill active abilities
            int abilityCount = AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled 
                                ? AppModel.Settings.Features.Dragon.MaxActiveAbilitiesCount 
                                : activeAbilities == null 
                                      ? 0 
                                      : activeAbilities.Count;
            // With the limit enabled there are always MaxActiveAbilitiesCount rows, filled ones
            // first and empty ones after; otherwise there is one row per selected ability. A
            // maximum of 4 with 2 selected gives two rows with ids and two rows with id 0.
            for (int i = 0; i < abilityCount; ++i)
            {
                // Slots past the end of the selection get type id 0, which marks an empty slot.
                int activeAbilityTypeId = activeAbilities == null || i >= activeAbilities.Count
                                              ? 0
                                              : activeAbilities[i];
                int abilityLevel = 0;
                // abilityLevel stays 0 when the id has no recorded level.
                if (activeAbilityTypeId > 0)
                    user.Dragon.SelectedAbilitiesLevelById.TryGetValue(activeAbilityTypeId, out abilityLevel);

                // With the limit on, slots at an index of at least the dragon's own maximum are
                // locked: a setting of 4 and a dragon maximum of 2 lock slots 2 and 3. A level is
                // forced only while the dragon is active and its level is known; otherwise it is
                // null.
                states.Add(new DragonBonusListItemContext.State
                {
                    IsLocked = AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled && i >= user.Dragon.MaxActiveAbilitites,
                    TypeId = activeAbilityTypeId,
                    LevelInfoByForce = user.Dragon.IsActive() && abilityLevel > 0 ? abilityLevel : (int?) null,
                });
            }

            Abilities.Set(user, states);
            
            #endregion DragonFillBonusesList
        }

        /// <summary>
        /// Returns true if at least one ability is selected. Otherwise it opens an alert offering
        /// to open the selection form and returns false, which ends the activation chain.
        /// </summary>
        private bool CheckIfSelected(UserReadContext user)
        {
            #region DragonCheckIfSelected
            
            // check if we have selected abilities
            if (user.Dragon.SelectedAbilities != null
                && user.Dragon.SelectedAbilities.Any())
            {
                return true;
            }

            // if none selected, show alert popup
            AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
            {
                Buttons = DialogResult.Yes | DialogResult.No,
                Message = Localizer.Instance.Localize("popup-dragonInfo-noSelectedAbilities"),
                IsCancellable = true,
                OnDialogResult = result =>
                {
                    // Ok is accepted as well as Yes, so any confirming button opens the selection
                    // form.
                    if (result == DialogResult.Yes
                        || result == DialogResult.Ok)
                    {
                        DragonHelpers.OpenSelectAbilitiesForm();
                    }
                }
            });

            return false;
            
            #endregion DragonCheckIfSelected
        }

        /// <summary>
        /// Compares the combined price of all selected abilities with the dragon's resources. If
        /// they are short, the alert offers the selection form.
        /// </summary>
        private bool CheckIfResourcesEnough(UserReadContext user)
        {
            #region DragonCheckIfResourcesEnough
            
            // check if user has enough dragon resources
            if (user.Dragon.IsEnough(user.Dragon.GetActivationPrice(user.Dragon.SelectedAbilities)))
                return true;

            // if not enough, show alert popup
            AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
            {
                Buttons = DialogResult.Yes | DialogResult.No,
                Message = Localizer.Instance.Localize("popup-dragonInfo-notEnoughDragonResources"),
                IsCancellable = true,
                OnDialogResult = result =>
                {
                    if (result == DialogResult.Yes
                        || result == DialogResult.Ok)
                    {
                        DragonHelpers.OpenSelectAbilitiesForm();
                    }
                }
            });
            
            return false;
            
            #endregion DragonCheckIfResourcesEnough
        }

        /// <summary>
        /// Goes through the overflow reports for the selected abilities. The first report that
        /// touches a resource not yet accepted opens a confirmation and stops the chain. Answering
        /// Yes sets one ignore flag and restarts the whole chain, so the next overflow or a later
        /// check comes up next. With no selection this check passes.
        /// </summary>
        private bool CheckStoreCapacity(UserReadContext user)
        {
            #region DragonCheckStoreCapacity
            
            if (user.Dragon.SelectedAbilities == null)
                return true;

            var overflows = DragonHelpers.CheckStoreCapacity(
                                user.Dragon.SelectedAbilities.Select(s => user.Dragon.GetAbility(s)), true);

            foreach (LostResourcesParams overflow in overflows)
            {
                if ((overflow.Res.Uranium > 0 && !_ignoreUraniumOverflow)
                    || (overflow.Res.Titanite > 0 && !_ignoreTitaniteOverflow)
                    || (overflow.Res.Money > 0 && !_ignoreMoneyOverflow))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dragonInfo-resource-loss", overflow.Message, overflow.BuildingName),
                                                 DialogResult.Yes | DialogResult.No,
                                                 true,
                                                 result =>
                                                 {
                                                     if (result == DialogResult.Yes)
                                                     {
                                                         // Only one flag is set per confirmation, checked in
                                                         // the order money, uranium, titanite. An overflow
                                                         // that touches both money and uranium is therefore
                                                         // asked about again for uranium on the next pass.
                                                         if (overflow.Res.Money > 0)
                                                             _ignoreMoneyOverflow = true;
                                                         else if (overflow.Res.Uranium > 0)
                                                             _ignoreUraniumOverflow = true;
                                                         else if (overflow.Res.Titanite > 0)
                                                             _ignoreTitaniteOverflow = true;
                                                         CheckAndExecuteActivation();
                                                     }
                                                 },
                                                 color: ButtonColor.Red);
                    return false;
                }
            }

            return true;
            
            #endregion DragonCheckStoreCapacity
        }

        /// <summary>
        /// The user read context lives only during the checks and is disposed before the command is
        /// sent. The order matters because each check may show a dialog and return false, so later
        /// checks run only once earlier ones pass.
        /// </summary>
        private void CheckAndExecuteActivation()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckIfSelected(user)
                    || !CheckIfResourcesEnough(user)
                    || !CheckStoreCapacity(user)
                    || !CheckIfNoEmptySlots(user))
                    return;
            }

            ExecuteActivation();
        }

        private bool CheckIfNoEmptySlots(UserReadContext user)
        {
            #region DragonCheckIfNoEmptySlots
            
            // Passes when there is no limit, or when the selected count equals the dragon's
            // maximum. Otherwise it warns, and a Yes activates at once without running the earlier
            // checks again.
            if (!AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled
                || null != user.Dragon.SelectedAbilities && user.Dragon.SelectedAbilities.Count() == user.Dragon.MaxActiveAbilitites)
                return true;

            // overriding default behaviors
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("popup-dragonInfo-emptySlotWarning"),
                DialogResult.Yes | DialogResult.No,
                true,
                result =>
                {
                    if (result == DialogResult.Yes)
                    {
                        ExecuteActivation();
                    }
                },
                color: ButtonColor.Red);

            return false;
            
            #endregion DragonCheckIfNoEmptySlots
        }

        private void ExecuteActivation()
        {
            #region DragonExecuteActivation

            var cmd = new ActivateAbilitiesCmd();
            // When the command finishes, the tab is marked dirty and resubscribed, so it reflects
            // the new active state.
            cmd.IfFinished(MarkAsDirtyAndResubscribe)
                .Execute();

            #endregion DragonExecuteActivation
        }

        public void OnChangeName()
        {
            #region DragonOnChangeName
            
            AppViewModel.Popups.Open(PopupType.ChangeDragonNamePopup);
            
            #endregion DragonOnChangeName
        }

        public void OnSelectAbilities()
        {
            #region DragonOnSelectAbilities
            
            DragonHelpers.OpenSelectAbilitiesForm();
            
            #endregion DragonOnSelectAbilities
        }

        public void OnActivateDragon()
        {
            #region DragonOnActivateDragon
            
            // Resetting the flags makes every press of the activate button ask about overflows
            // afresh.
            _ignoreUraniumOverflow = false;
            _ignoreTitaniteOverflow = false;
            _ignoreMoneyOverflow = false;
            CheckAndExecuteActivation();
            
            #endregion DragonOnActivateDragon
        }
    }
}
