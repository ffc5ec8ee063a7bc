/*
 * Drives a troops info form: it shows the troops for the current filter and decides which action
 * buttons are visible. The form also opens follow-up forms or sends commands from those buttons.
 * OnEnabled and OnDisabled attach and detach the drop-down handlers, which mark the form dirty so
 * Refresh runs again. Refresh reads State to find the target location, its note and any unit. It
 * then fills TroopsInfo, the title and the visibility flags. The click handlers read the same
 * State to open the troops sending form, ask for confirmation before returning troops from an
 * emitter slot, or collect from a dynamic mine.
 */
#region Using directives

using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Troops.Order;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

#endregion

namespace Assets.ViewModel.Base.Forms.TroopsInfo
{
    public class TroopsInfoContext : FormContext<TroopsInfoContext.State>
    {
        /// <summary>
        /// Set while a ReturnUnitFromTowerSlotCmd runs, between its start and finish callbacks, so
        /// repeated clicks cannot start a second command.
        /// </summary>
        private bool _returnFromSlotInProgress;

        /// <summary>
        /// Written by Refresh and read by OnCollectClick, so collecting only works after at least
        /// one Refresh has found a location id.
        /// </summary>
        private long? _locationId;

        public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();

        /// <summary>
        /// Its selected index is cast straight to TroopsFilterCategories in Refresh, so the item
        /// order must match that enum's values.
        /// </summary>
        public readonly DropDownContext OwnerDropDown = new DropDownContext();

        /// <summary>
        /// Its index is passed to TroopsInfoHelper.GetKindIdFilterIndex rather than used directly
        /// as a filter value.
        /// </summary>
        public readonly DropDownContext KindIdDropDown = new DropDownContext();

        public readonly AutoHideContext AutoHide = new AutoHideContext();

        public readonly BoolProperty HeaderVisibility = new BoolProperty();

        public readonly BoolProperty TroopsButtonsVisibility = new BoolProperty();

        public readonly BoolProperty OwnerFilterVisibility = new BoolProperty();

        public readonly BoolProperty IsEmpltySquad = new BoolProperty();

        public readonly BoolProperty ShowRecallTroopsFromSlotButton = new BoolProperty();

        public readonly BoolProperty SendButtonVisibility = new BoolProperty();

        public readonly BoolProperty TroopsInSectorExistance = new BoolProperty();

        public readonly BoolProperty ShowDynamicMinesButtons = new BoolProperty();

        /// <summary>
        /// The kind filter is always reset to index 0 and hooked up. The owner filter starts at the
        /// category from State, but only when State enables the drop-down filter.
        /// </summary>
        protected override void OnEnabled()
        {
            KindIdDropDown.Set(TroopsLocalizationHelper.TypeFilterStr, 0);
            KindIdDropDown.OnItemSelected += MarkAsDirty;
            if (!CurrentState.TurnOnDropDownFilter)
            {
                return; //means that we do not want to enable this filter at all
            }
            OwnerDropDown.Set(TroopsLocalizationHelper.OwnerFilterStr, (int)CurrentState.Filter.CategoryFilter);
            OwnerDropDown.OnItemSelected += MarkAsDirty;
        }

        /// <summary>
        /// Must mirror OnEnabled. It reads the same TurnOnDropDownFilter flag so it only unhooks
        /// the owner handler that OnEnabled attached.
        /// </summary>
        protected override void OnDisabled()
        {
            KindIdDropDown.OnItemSelected -= MarkAsDirty;
            if (!CurrentState.TurnOnDropDownFilter)
            {
                return; //means that we do not want to disable this filter at all
            }
            OwnerDropDown.OnItemSelected -= MarkAsDirty;
        }

        /// <summary>
        /// Unit state changes are the only model event this form subscribes to for refreshing.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        /// <summary>
        /// Runs on every dirty mark. The order matters: location lookup comes before the unit
        /// lookup, which needs the tower data, and the unit check comes before anything is shown.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            //preserve unitId before we modify filterSettings
            var sourceUnitId = CurrentState.FilterSettings.UnitId;

            //we need to check if it is city or tower or mine or noting
            Location location;
            LocationNote locationNote;
            GetLocationInfo(user, CurrentState.FilterSettings.TargetId, out location, out locationNote);

            //Retrieve unit info
            var unit = GetUnit(user, CurrentState.FilterSettings, locationNote, location);

            // A unit that was asked for but is gone leaves the previous display, _locationId and
            // flags untouched.
            if (sourceUnitId.HasValue && unit == null)
            {
                return; //means that we actually need to open tower troops info but the unit has been killed
            }

            // A dynamic location note in State wins over the looked-up note, which wins over the
            // tower location. With none of these, the id becomes null and collecting is skipped.
            _locationId = GetLocationId(locationNote, CurrentState.DynamicLocationNote, location);
            // With the drop-down off, the category comes fixed from State. With it on, the user's
            // owner selection decides, e.g. index 0 maps to the enum member with value 0.
            var filter = CurrentState.TurnOnDropDownFilter ? (TroopsFilterCategories)OwnerDropDown.Index : CurrentState.Filter.CategoryFilter;
            TroopsInfo.Set(new TroopsInfoControlContext.Data
                                       {
                                           FilterSettings = CurrentState.FilterSettings,
                                           Filter = new TroopsFilterHelper.Filter
                                                        {
                                                            CategoryFilter = filter,
                                                            KindIdfilter = TroopsInfoHelper.GetKindIdFilterIndex(KindIdDropDown.Index)
                                                        },
                                           OrderId = CurrentState.OrderId
                                       });

            TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsInfoTitle(filter, unit, CurrentState.FilterSettings.TargetId, IsDynamicMine(user)));
            SetUiVisibility(user);
            TroopsInSectorExistance.Set(!user.Troops.Get().IsEmpty || user.Units.GetTroopsInBunkerAmount() > 0);
            // The auto-hide element is allowed only when the form was opened for the bunker order.
            AutoHide.AllowToShowAutohide(CurrentState.OrderId == TroopsOrderId.Bunker);
        }

        /// <summary>
        /// Both outputs stay null for a null target id. Otherwise, the tower list and the location
        /// notes are searched independently, so either, both or neither may be found.
        /// </summary>
        private void GetLocationInfo(UserReadContext user, long? targetId, out Location location, out LocationNote locationNote)
        {
            location = null;
            locationNote = null;
            if (targetId == null)
            {
                return; //means that we actually need to refresh window about troops in the home base
            }
            // The sign of the target id is dropped for lookups, so ids -7 and 7 both resolve
            // location 7. Elsewhere the sign is still checked (SendButtonVisibility, OnClickSend).
            long targetIdValue = Math.Abs(targetId.Value);
            //try to find the target between player towers
            if (user.Locations.CachedLocations != null)
                location = user.Locations.CachedLocations.FirstOrDefault(l => l.Id == targetIdValue && l.GameData.TowerData != null);

            locationNote = AppModel.LocationNotes[targetIdValue];
        }

        private static long? GetLocationId(LocationNote locationNote, LocationNote dynamicLocationNote, Location location)
        {
            if (dynamicLocationNote != null)
                return dynamicLocationNote.Id;
            
            if (locationNote != null)
                return locationNote.Id;
         
            if (location != null)
                return location.Id;

            return null;
        }

        /// <summary>
        /// Returns null when no unit id is set. Otherwise the unit is searched in one of three
        /// places: the tower's world units, the alliance city's units, or the user's own units.
        /// </summary>
        private static Unit GetUnit(UserReadContext user, TroopsFilterHelper.FilterSettings data, LocationNote locationNote, Location location)
        {
            if (data.UnitId == null)
                return null;

            if (location != null && location.GameData.TowerData != null)
            {
                return location.GameData.WorldData.Units.FirstOrDefault(u => u.UnitId == data.UnitId.Value);
            }
            // The alliance city branch applies only when the owner is not the current user and the
            // note is a city whose id equals the user's alliance city id.
            var isAllianceCity = (data.OwnerId != AppModel.UserId && locationNote != null && locationNote.IsCity && user.Alliance.City != null && user.Alliance.City.Id == locationNote.Id);
            if (isAllianceCity == true)
            {
                var calculations = user.Alliance.City.GetUnits();
                return calculations == null ? null : calculations.FirstOrDefault(u => u.UnitId == data.UnitId); //means that we need to open the city troops info window
            }
            return user.Units.GetUnit(data.UnitId.Value);
        }

        /// <summary>
        /// The dynamic note from State takes priority. Without it, the referenced location is read
        /// only if LocationRef is set; otherwise the result is false.
        /// </summary>
        private bool IsDynamicMine(UserReadContext user)
        {
            if (CurrentState.DynamicLocationNote != null)
                return CurrentState.DynamicLocationNote.IsDynamicMine;
            return !CurrentState.LocationRef.IsNull && CurrentState.LocationRef.Get(user).IsDinamicMine;
        }

        /// <summary>
        /// Returns false unless slotId has a value different from the current user id. In that case
        /// it returns true if the user is in the permitted-members list, or in any case if the user
        /// is the alliance lead.
        /// </summary>
        private static bool CheckReturnFromEmitterSlotRights(UserReadContext user, long? slotId)
        {
            var isSlotOwner = (slotId.HasValue && slotId.Value != AppModel.UserId);
            if (isSlotOwner == false) return false;
            var isAbleToReturnTroopsFromSlots = (user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots != null && user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots.Contains(AppModel.UserId) || user.Alliance.IsAllianceLead);
            return isAbleToReturnTroopsFromSlots;
        }

        /// <summary>
        /// Every flag here comes from State.Filter, not from the owner drop-down selection.
        /// </summary>
        private void SetUiVisibility(UserReadContext user)
        {
            var filter = CurrentState.Filter;
            var data = CurrentState.FilterSettings;
            var userFilter = data.OwnerId == AppModel.UserId;
            var isAbleToReturnTroopsFromSlot = CheckReturnFromEmitterSlotRights(user, data.TowerUnitSlotId);
            // The recall button needs three things: an owner other than the current user, return
            // rights, and the AllyUnitInEmitter category.
            var showRecallTroopsFromSlotButton = !userFilter && isAbleToReturnTroopsFromSlot && filter.CategoryFilter == TroopsFilterCategories.AllyUnitInEmitter;
            // Send is shown only for the user's own troops, either in the bunker category or when
            // the target id is negative, e.g. target -5 with owner equal to the user id.
            var sendButtonVisibility = userFilter && (filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker || (data.TargetId != null && data.TargetId.Value < 0));
            ShowRecallTroopsFromSlotButton.Set(showRecallTroopsFromSlotButton);
            SendButtonVisibility.Set(sendButtonVisibility);
            var troopsButtonVisibility = TroopsInfoHelper.CheckIfUnitCompoundCanBeChanged(filter.CategoryFilter, data.OwnerId); //means unit is private and may be operated by current user    
            // The troop buttons row stays visible when only the recall button applies, so that
            // button is not hidden inside an invisible row.
            TroopsButtonsVisibility.Set(troopsButtonVisibility || showRecallTroopsFromSlotButton);
            IsEmpltySquad.Set(TroopsInfoHelper.CheckIsSquadEmpty(user, filter.CategoryFilter, data.TargetId));
            HeaderVisibility.Set(TroopsInfoHelper.GetTroopsInfoHeaderVisibility(filter.CategoryFilter));
            OwnerFilterVisibility.Set(filter.CategoryFilter == TroopsFilterCategories.AllFriendly);
            ShowDynamicMinesButtons.Set(IsDynamicMine(user));
        }

        /// <summary>
        /// Opens the troops sending form with a fresh filter that carries only owner, target and
        /// slot. The current mine reference and note go along through DynamicMineInfo.
        /// </summary>
        private void Send(TroopsFilterCategories filter, TroopsOrderId orderId, long? ownerId, long? targetId, int? slotId)
        {
            AppViewModel.Forms.Open(FormType.TroopsSending, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = ownerId,
                    TargetId = targetId,
                    TowerUnitSlotId = slotId
                },
                Filter = new TroopsFilterHelper.Filter { CategoryFilter = filter },
                OrderId = orderId,
                MineInfo = new TroopsSendingContext.DynamicMineInfo(CurrentState.LocationRef, CurrentState.DynamicLocationNote, orderId)
            });
        }

        private void ClickSendCallback()
        {
            // Troops viewed in the bunker are sent with MoveOut; any other category sends
            // Reinforcement.
            var orderId = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker ? TroopsOrderId.MoveOut : TroopsOrderId.Reinforcement;
            // A missing owner defaults to the current user, so the sending form always receives an
            // owner id.
            var ownerId = CurrentState.FilterSettings.OwnerId == null ? AppModel.UserId : CurrentState.FilterSettings.OwnerId;
            Send(TroopsFilterCategories.ThisUserAll, orderId, ownerId, CurrentState.FilterSettings.TargetId, CurrentState.FilterSettings.TowerUnitSlotId);
        }

        /// <summary>
        /// Unlike ClickSendCallback, this passes the owner unchanged (possibly null) and never
        /// passes a slot.
        /// </summary>
        public void SendToBunker()
        {
            Send(TroopsFilterCategories.ThisUserAll,
                 TroopsOrderId.Bunker,
                 CurrentState.FilterSettings.OwnerId,
                 CurrentState.FilterSettings.TargetId,
                 null);
        }

        /// <summary>
        /// Reuses the order the form was opened with, so the sending form continues the same
        /// action.
        /// </summary>
        public void SendToLocation()
        {
            Send(TroopsFilterCategories.ThisUserAll,
                 CurrentState.OrderId,
                 CurrentState.FilterSettings.OwnerId,
                 CurrentState.FilterSettings.TargetId,
                 null);
        }

        public void OnReinforcementClick()
        {
            Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement, CurrentState.FilterSettings.OwnerId, CurrentState.FilterSettings.TargetId, null);
        }
        /// <summary>
        /// Does nothing without a target. A non-negative target goes through the newbie check
        /// against that user's note, which receives ClickSendCallback to run. A negative target
        /// sends at once.
        /// </summary>
        public void OnClickSend()
        {
            if (CurrentState.FilterSettings.TargetId == null) return;

            if (CurrentState.FilterSettings.TargetId != null && CurrentState.FilterSettings.TargetId.Value >= 0)
            {
                TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[CurrentState.FilterSettings.TargetId.Value], CurrentState.OrderId, ClickSendCallback);
            }
            else
            {
                ClickSendCallback();
            }
        }

        /// <summary>
        /// If another player owns the troops, the return target becomes the current user's id
        /// instead of the State target. The category and slot from State are kept.
        /// </summary>
        public void OnClickReturnFromBunker()
        {
            if (CurrentState == null) return;
            var ownerId = CurrentState.FilterSettings.OwnerId == null ? AppModel.UserId : CurrentState.FilterSettings.OwnerId;
            var targetId = ownerId != AppModel.UserId ? AppModel.UserId : CurrentState.FilterSettings.TargetId;
            Send(CurrentState.Filter.CategoryFilter,
                 TroopsOrderId.Return,
                 ownerId,
                 targetId,
                 CurrentState.FilterSettings.TowerUnitSlotId);
        }

        /// <summary>
        /// Asks for confirmation first; the return command is sent only when the user presses Ok.
        /// </summary>
        public void ClickReturnAllTroopsFromEmitterSlot()
        {
            if (_returnFromSlotInProgress)
                return;
            var messageText = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnTroopsFromEmitterSlotConfirmation");
            AppViewModel.Dialogs.OpenMessageBox(messageText, DialogResult.Ok | DialogResult.Cancel, true, result =>
            {
                if (result == DialogResult.Ok)
                {
                    ReturnAllTroopsFromEmitterSlot();
                }
            }, null, null, false, ButtonColor.Red);
        }

        /// <summary>
        /// Collects from the dynamic mine under the id stored by the last Refresh. OnBackClick is
        /// passed to the collect call.
        /// </summary>
        public void OnCollectClick()
        {
            if (_locationId != null)
                LocationsHelper.CollectResourcesFromDynamicMine(_locationId.Value, OnBackClick);
        }

        /// <summary>
        /// Needs both a slot id and a target id. The target's sign is dropped before building the
        /// command. On success, a message box is shown and the form goes back.
        /// </summary>
        private void ReturnAllTroopsFromEmitterSlot()
        {
            if (CurrentState.FilterSettings.TowerUnitSlotId == null) return;
            if (CurrentState.FilterSettings.TargetId == null) return;
            var cmd = new ReturnUnitFromTowerSlotCmd(Math.Abs(CurrentState.FilterSettings.TargetId.Value), CurrentState.FilterSettings.TowerUnitSlotId.Value);
            cmd.IfStarting(cmd1 => _returnFromSlotInProgress = true)
                .IfFinished(cmd1 => _returnFromSlotInProgress = false)
                .IfOk(cmd1 =>
                    {
                        var messageText = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-troopsFromEmitterSlotReturned");
                        AppViewModel.Dialogs.OpenMessageBox(messageText, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                        OnBackClick();
                    })
                .Execute();
        }

        /// <summary>
        /// Opening parameters of the form. They are read by Refresh, the visibility logic and every
        /// click handler.
        /// </summary>
        public class State
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;

            public TroopsFilterHelper.Filter Filter;

            public TroopsOrderId OrderId;

            /// <summary>
            /// Also controls whether the owner drop-down is wired up in OnEnabled and OnDisabled
            /// and whether its index overrides Filter.CategoryFilter.
            /// </summary>
            public bool TurnOnDropDownFilter;

            public UserRef<Location> LocationRef; // mine info

            public LocationNote DynamicLocationNote; // mine info
        }
    }
}
