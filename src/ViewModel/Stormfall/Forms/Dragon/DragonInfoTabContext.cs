/*
 * Two view-models for the dragon info tab. DragonInfoTabContext shows the dragon's name,
 * resources, remaining active time and a fixed number of ability slots. It also drives activation:
 * OnActivateDragon runs a chain of checks, and each check can stop the chain and open a dialog
 * whose Yes answer either opens the ability selection form or resumes activation.
 * DragonResourcesContext holds three resource amounts plus dragon points for display, marks which
 * amounts the user can afford, and keeps IsFree in step with the values through change handlers.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Stormfall.Common;
using Assets.ViewModel.Base.Forms.Dragon;

#endregion

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
    public class DragonInfoTabContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty DragonIsActive = new BoolProperty();
        public readonly ContextList<DragonBonusListItemContext> Abilities = new ContextList<DragonBonusListItemContext>();
        public readonly StringProperty LeftTime = new StringProperty();
        public readonly DragonResourcesContext UserDragonResources = new DragonResourcesContext();
        public readonly DragonResourcesContext Price = new DragonResourcesContext();
        /// <summary>
        /// These flags record storage overflows that the user has already accepted during one
        /// activation attempt, so the restarted check chain can pass them. OnActivateDragon clears
        /// them at the start of each attempt.
        /// </summary>
        private bool _ignoreUraniumOverflow = false;
        private bool _ignoreTitaniteOverflow = false;
        private bool _ignoreMoneyOverflow = false;

        /// <summary>
        /// Any dragon change triggers a refresh. The normalization tick, which moves the countdown,
        /// is subscribed only while the dragon is active.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
            if (user.Dragon.IsActive())
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        /// <summary>
        /// Runs on each normalization while subscribed. Once the dragon is no longer active, the
        /// context is marked dirty and resubscribed, so Subscribe runs again against the inactive
        /// state; the activity state is still updated on this pass.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (!user.Dragon.IsActive())
            {
                MarkAsDirtyAndResubscribe();
            }

            UpdateBonusActivityState(user);
        }

        /// <summary>
        /// Full refresh: resources with dragon points cast to int, then name, activity state and
        /// the slot list.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            UserDragonResources.Set(user.Dragon.Resources, dragonPoints:(int)user.Dragon.Points);
            Name.Set(user.Dragon.Name);
            UpdateBonusActivityState(user);
            FillBonusesList(user);
        }

        private void UpdateBonusActivityState(UserReadContext user)
        {
            var isActive = user.Dragon.IsActive();
            DragonIsActive.Set(isActive);
            // While active, the countdown is the finish time minus the normalized current time.
            // While inactive, it shows the full duration from settings, so an
            // AbilityExpirationTimeInHours of 24 shows 24 hours.
            var leftTime = isActive
                ? user.Dragon.ActivationFinishTime.Value - user.Normalization.Time
                : TimeSpan.FromHours(AppModel.Settings.Features.Dragon.AbilityExpirationTimeInHours);
            LeftTime.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.ThreeValues));
        }

        /// <summary>
        /// Builds exactly MaxActiveAbilitiesCount slot states. For example, with a count of 4,
        /// MaxActiveAbilitites of 3 and selected abilities {12, 7}, the list holds the two ids in
        /// comparer order, then two empty slots with TypeId 0, and only the fourth slot is locked.
        /// </summary>
        private void FillBonusesList(UserReadContext user)
        {
            var localContexts = new List<DragonBonusListItemContext.State>();

            var selectedAbilities = user.Dragon.SelectedAbilities;
            // When the model already exposes a List<int>, that same list is used, so the Sort
            // below reorders it in place; any other sequence is copied first.
            var source = selectedAbilities == null
                             ? null
                             : selectedAbilities as List<int> ?? selectedAbilities.ToList();

            if (source == null)
            {
                // With no selection there is nothing to pay, so the price shows zero.
                Price.Set(DragonResources.Zero);
            }
            else
            {
                var price = user.Dragon.GetActivationPrice(source);
                // missingResources is the price minus what the dragon holds, and a positive
                // component marks that resource as unaffordable in DragonResourcesContext. When
                // the dragon's resources are null, every price component is shown as affordable.
                Price.Set(price, missingResources: user.Dragon.Resources == null ? null : price.Clone().Substract(user.Dragon.Resources));
                // Sort
                source.Sort(DragonHelpers.ActivationSelectionDragonAbilitiesComparer);
            }
            for (var i = 0; i < AppModel.Settings.Features.Dragon.MaxActiveAbilitiesCount; i++)
            {
                // Slots past the end of the selection, or every slot when nothing is selected, get
                // TypeId 0 and skip the level lookup.
                var typeId = source == null || i >= source.Count ? 0 : source[i];
                var currentLevel = 0;
                if (typeId > 0)
                {
                    // For an id with no recorded level, TryGetValue leaves currentLevel at 0.
                    user.Dragon.SelectedAbilitiesLevelById.TryGetValue(typeId, out currentLevel);
                }
                // A forced level is passed only while the dragon is active and a level above 0 is
                // known; otherwise it stays null.
                localContexts.Add(
                    new DragonBonusListItemContext.State
                        {
                            IsLocked = i >= user.Dragon.MaxActiveAbilitites,
                            TypeId = typeId,
                            LevelInfoByForce = user.Dragon.IsActive() && currentLevel > 0 ? currentLevel : default(int?)
                        }
                    );
            }

            Abilities.Set(user, localContexts);
        }

        public void OnChangeName()
        {
            AppViewModel.Popups.Open(PopupType.ChangeDragonNamePopup, null);
        }

        public void OnSelectAbilities()
        {
            DragonHelpers.OpenSelectAbilitiesForm();
        }

        /// <summary>
        /// First check in the activation chain. It fails when nothing is selected and offers to
        /// open the selection form.
        /// </summary>
        private bool CheckIfSelected(UserReadContext user)
        {
            if (user.Dragon.SelectedAbilities != null && user.Dragon.SelectedAbilities.Any())
            {
                return true;
            }

            AppViewModel.Popups.Open(
                PopupType.AlertPopup, new AlertPopupContext.State
                                          {
                                              Buttons = DialogResult.Yes | DialogResult.No,
                                              Message =
                                                  Localizer.Instance.Localize(
                                                      "popup-dragonInfo-noSelectedAbilities"),
                                              IsCancellable = true,
                                              OnDialogResult = result =>
                                                               {
                                                                   // Any other answer just closes the dialog, and
                                                                   // activation stays stopped.
                                                                   if (result == DialogResult.Yes || result == DialogResult.Ok)
                                                                   {
                                                                       DragonHelpers.OpenSelectAbilitiesForm();
                                                                   }
                                                               }
                                          });
            return false;
        }

        /// <summary>
        /// Second check. It compares the activation price of the current selection with the
        /// dragon's resources; on a shortfall it offers the selection form instead of activating.
        /// </summary>
        private bool CheckIfResourcesEnough(UserReadContext user)
        {
            if (user.Dragon.IsEnoughResources(user.Dragon.GetActivationPrice(user.Dragon.SelectedAbilities)))
            {
                return true;
            }

            AppViewModel.Popups.Open(
                PopupType.AlertPopup, new AlertPopupContext.State
                                          {
                                              Buttons = DialogResult.Yes | DialogResult.No,
                                              Message =
                                                  Localizer.Instance.Localize(
                                                      "popup-dragonInfo-notEnoughDragonResources"),
                                              IsCancellable = true,
                                              OnDialogResult = result =>
                                                               {
                                                                   if (result == DialogResult.Yes || result == DialogResult.Ok)
                                                                   {
                                                                       DragonHelpers
                                                                           .OpenSelectAbilitiesForm();
                                                                   }
                                                               }
                                          });
            return false;
        }

        /// <summary>
        /// Third check. It asks DragonHelpers which selected abilities would overflow storage, and
        /// stops at the first overflow that involves a resource the user has not yet accepted. A
        /// null selection passes.
        /// </summary>
        private bool CheckStoreCapacity(UserReadContext user)
        {
            if (user.Dragon.SelectedAbilities == null)
            {
                return true;
            }
            var losses = DragonHelpers.CheckStoreCapacity(
                user.Dragon.SelectedAbilities.Select(i => user.Dragon.GetAbility(i)),
                false);

            foreach (var overflow in losses)
            {
                if (overflow.Res.Uranium > 0 && !_ignoreUraniumOverflow
                    || overflow.Res.Titanite > 0 && !_ignoreTitaniteOverflow
                    || overflow.Res.Money > 0 && !_ignoreMoneyOverflow)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-resource-loss", overflow.Message, overflow.BuildingName),
                                                        DialogResult.Yes | DialogResult.No,
                                                        true,
                                                        result =>
                                                        {
                                                            // Yes marks only one resource as accepted, checked
                                                            // in the order money, uranium, titanite, and then
                                                            // restarts the whole chain. An overflow that
                                                            // involves another resource therefore raises its own
                                                            // dialog. No leaves activation stopped.
                                                            if (result == DialogResult.Yes)
                                                            {
                                                                if (overflow.Res.Money > 0) _ignoreMoneyOverflow = true;
                                                                else if (overflow.Res.Uranium > 0) _ignoreUraniumOverflow = true;
							                                    else if (overflow.Res.Titanite > 0) _ignoreTitaniteOverflow = true;
                                                                CheckAndExecuteActivation();
                                                            }
                                                        },
                                                        null,
                                                        null,
                                                        false,
                                                        ButtonColor.Red);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Entry point for the activate button. Clearing the accepted-overflow flags first means
        /// each press asks again about every overflow.
        /// </summary>
        public void OnActivateDragon()
        {
            _ignoreUraniumOverflow = false;
            _ignoreTitaniteOverflow = false;
            _ignoreMoneyOverflow = false;
            CheckAndExecuteActivation();
        }

        /// <summary>
        /// Runs the four checks in order and stops at the first failure; that check has already
        /// opened its dialog. The user read context is disposed before the activation command is
        /// sent.
        /// </summary>
        private void CheckAndExecuteActivation()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckIfSelected(user) || !CheckIfResourcesEnough(user) || !CheckStoreCapacity(user) || !CheckIfNoEmptySlots(user))
                {
                    return;
                }
            }
            ExecuteActivation();
        }

        /// <summary>
        /// Last check: it warns when fewer abilities are selected than the dragon can hold.
        /// SelectedAbilities is non-null here because CheckIfSelected ran first. Yes activates
        /// directly, since no check follows this one.
        /// </summary>
        private bool CheckIfNoEmptySlots(UserReadContext user)
        {
            if (user.Dragon.SelectedAbilities.Count() == user.Dragon.MaxActiveAbilitites)
            {
                return true;
            }
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("popup-dragonInfo-emptySlotWarning"),
                DialogResult.Yes | DialogResult.No, true, result => {
                                                                        if (result == DialogResult.Yes)
                                                                        {
                                                                            ExecuteActivation();
                                                                        }
                                                                    },
                null, null, false, ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Sends the activation command. Once it finishes, the tab is marked dirty so that it
        /// refreshes and resubscribes for the new dragon state.
        /// </summary>
        private void ExecuteActivation()
        {
            var cmd = new ActivateAbilitiesCmd();
            cmd.IfFinished(_ => MarkAsDirtyAndResubscribe()).Execute();
        }
    }

    /// <summary>
    /// Display block for a DragonResources value plus a dragon point count, used for the user's
    /// stock, the activation price and a single ability's price.
    /// </summary>
    public class DragonResourcesContext : SimpleContext
    {
        /// <summary>
        /// Last values passed to Set, kept so that OnValuesChanged can compute IsFree.
        /// </summary>
        DragonResources _resources;
        double? _dragonPoints;

        public readonly ResourceContext Jade = new ResourceContext(true);
        public readonly ResourceContext Ruby = new ResourceContext(true);
        public readonly ResourceContext Opal = new ResourceContext(true);
        public readonly ResourceContext DragonPoints = new ResourceContext(true);
        public readonly BoolProperty IsFree = new BoolProperty();

        bool _isHideEmpty = true;

        /// <summary>
        /// Setting this pushes the same flag to all four resource displays.
        /// </summary>
        public bool IsHideEmpty
        {
            get{ return _isHideEmpty; }
            set
            {
                _isHideEmpty = value;
                Jade.IsHideEmpty = _isHideEmpty;
                Ruby.IsHideEmpty = _isHideEmpty;
                Opal.IsHideEmpty = _isHideEmpty;
                DragonPoints.IsHideEmpty = _isHideEmpty;
            }
        }

        /// <summary>
        /// True when at least one of the four displays is visible.
        /// </summary>
        public bool IsVisible{
            get{ return Jade.IsVisible || Ruby.IsVisible || Opal.IsVisible || DragonPoints.IsVisible;}
        }

        /// <summary>
        /// A change to any of the four values recomputes IsFree.
        /// </summary>
        public DragonResourcesContext()
        {
            Jade.Value.OnChange += OnValuesChanged;
            Ruby.Value.OnChange += OnValuesChanged;
            Opal.Value.OnChange += OnValuesChanged;
            DragonPoints.Value.OnChange += OnValuesChanged;
        }

        void OnValuesChanged()
        {
            // Free means the resources are null or GetAny is zero, and the dragon points are null
            // or zero. _dragonPoints is null only until the first Set.
            IsFree.Set((_resources == null || Math.Abs(_resources.GetAny()) <= double.Epsilon) && (!_dragonPoints.HasValue || Math.Abs(_dragonPoints.Value) <= double.Epsilon));
        }

        /// <summary>
        /// The fields are stored before the values are pushed, because each SetValue can fire
        /// OnValuesChanged, which reads them. The third SetValue argument is true when the amount
        /// is affordable. With null resources every amount shows 0, and with no missingResources
        /// every amount counts as affordable. Otherwise an amount is affordable when its missing
        /// part is 0 or less, so a Ruby price of 30 against 50 held gives -20 missing.
        /// </summary>
        public void Set(DragonResources resources, string postValue = "", DragonResources missingResources = null, int dragonPoints = 0, int missingDragonPoints = 0)
        {
            _resources = resources;
            _dragonPoints = dragonPoints;
            if (resources == null)
            {
                Jade.SetValue(0, postValue, true);
                Ruby.SetValue(0, postValue, true);
                Opal.SetValue(0, postValue, true);
            }
            else if (missingResources == null)
            {
                Jade.SetValue(resources.Jade, postValue, true);
                Ruby.SetValue(resources.Ruby, postValue, true);
                Opal.SetValue(resources.Opal, postValue, true);
            }
            else
            {
                Jade.SetValue(resources.Jade, postValue, missingResources.Jade <= 0);
                Ruby.SetValue(resources.Ruby, postValue, missingResources.Ruby <= 0);
                Opal.SetValue(resources.Opal, postValue, missingResources.Opal <= 0);
                DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
            }
            DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
        }
    }
}
