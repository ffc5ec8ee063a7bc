/*
 * Drives the unit info form for buying troops: it works out a unit's price, its training time and
 * the per-group queue hour limit, then keeps a quantity slider, cost totals and a queue-limit flag
 * in step. Refresh sets the state that CheckAvailableQuantity, ChangeSelectedValue and the buy
 * path later read, so it must run once the unit type has been given through Set. OnBuy checks
 * resource consumption first, and BuyUnits then either queues the chosen count or offers a smaller
 * count that still fits under the queue limit.
 */
namespace Assets.ViewModel.Forms.UnitInfo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Model;
    using Model.Common.Localization;
    using Model.Common.Misc;
    using Model.Gameplay;
    using Model.Gameplay.Common;
    using Model.Gameplay.Common.SceneObjects;
    using Model.Gameplay.Common.SceneObjectTypes;
    using Model.Gameplay.Common.SceneObjectTypes.Info;
    using Model.Gameplay.Shop.Commands;
    using Model.Network.GameServer;

    using ViewModel.Common.Contextes;
    using ViewModel.Controls;
    using ViewModel.Forms.UnitShop;
    using ViewModel.Popups;
using Assets.ViewModel.Base;

    public class UnitInfoDefaultContext : UnitInfoBaseContext
    {
        /// <summary>
        /// Only Own troops outside the Robots group get a price, a training time text and a target
        /// building in Refresh.
        /// </summary>
        private TroopsOwnerType _troopsOwnerType;

        /// <summary>
        /// When set, CheckAvailableQuantity ignores resources and fixes the slider range to 0..1.
        /// </summary>
        private bool _byQuest;

        /// <summary>
        /// Set in Refresh for troops whose TroopsInfo has SupportParameters; for these the slider
        /// is left where it is.
        /// </summary>
        private bool _isStrategist;

        /// <summary>
        /// Seconds to train one unit, taken from level 1 of the saleable info, or 0 when there is
        /// none.
        /// </summary>
        private long _unitTrainingTime;

        /// <summary>
        /// Cap on the group's total queue time; zero when the user has no hour limit for the group.
        /// </summary>
        private TimeSpan _trainingTimeLimitation;

        /// <summary>
        /// Type of the first sector building whose TypeId matches the unit's group; its name fills
        /// the alert texts.
        /// </summary>
        private SceneObjectType _targetBuildingType;

        /// <summary>
        /// Resets both cost objects so values from an earlier unit are not reused; the input value
        /// starts at -1 until the slider changes.
        /// </summary>
        protected override void OnEnabled()
        {
            FullCost = new Resources();
            CurrentUnitCost = new Resources();
            InputSelectorValue.Set(-1);
        }

        /// <summary>
        /// Must be called before Refresh, which reads the type and owner given here.
        /// </summary>
        public void Set(SceneObjectType type, TroopsOwnerType troopsOwnerType, bool byQuest, bool nonBuyingSource)
        {
            CurrentUnitType = type;
            _troopsOwnerType = troopsOwnerType;
            _byQuest = byQuest;
        }

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentUnitType.IsTroop)
            {
                _isStrategist = CurrentUnitType.TroopsInfo.SupportParameters != null;
            }

            // The level-1 construction seconds are used as the time for every unit, whatever the
            // count.
            _unitTrainingTime = CurrentUnitType.SaleableInfo == null ? 0 : CurrentUnitType.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(1).ConstructionSeconds;

            double troopsQueueTrainingTimeLimitation = 0;
            if (user.ConstructionData.TroopsQueueHoursLimit != null)
            {
                // TryGetValue sets the out value to 0 when the group has no entry, so a missing
                // group gives a zero limit and a flag that can't be true for a non-negative time.
                user.ConstructionData.TroopsQueueHoursLimit.TryGetValue(CurrentUnitType.TroopsInfo.GroupId, out troopsQueueTrainingTimeLimitation);
            }

            _trainingTimeLimitation = TimeSpan.FromHours(troopsQueueTrainingTimeLimitation);

            // Robots and non-own troops keep the cost that OnEnabled last set.
            if (_troopsOwnerType == TroopsOwnerType.Own && CurrentUnitType.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                var buyingTroops = user.Buying.GetBuyingObject(CurrentUnitType);
                if (buyingTroops != null && buyingTroops.SaleableInfo != null)
                {
                    CurrentUnitCost = buyingTroops.SaleableInfo.Price;
                }

                // FullCost is a new object, so ChangeSelectedValue can scale it without changing
                // CurrentUnitCost.
                FullCost = new Resources(
                    CurrentUnitCost.GoldMoney,
                    CurrentUnitCost.Money,
                    CurrentUnitCost.Uranium,
                    CurrentUnitCost.Titanite,
                    CurrentUnitCost.Biochips,
                    CurrentUnitCost.BlackCrystals);

                FullTrainingTime.Set(DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(_unitTrainingTime), DateFormatModes.Full, false, false));
                SetTargetBuildingType(user);
            }

            // Runs after the cost is known, because the affordable quantity is computed from
            // CurrentUnitCost.
            CheckAvailableQuantity(user);

            if (!_isStrategist)
            {
                // A nonzero maximum means at least one unit is affordable, so the slider starts at
                // one unit.
                if (MaxUnitQuantity.Value != 0)
                {
                    SliderSelectorValue.Set(1);
                }
                else
                {
                    ResetUnitCostParameters(user);
                }
            }

            RequiredResources.Set(FullCost, string.Empty);
            // This is computed from the queue for the current slider value, and recomputed when it changes.
            TrainingTimeLimitExceeded.Set(TimeSpan.FromSeconds(_unitTrainingTime * (int)Math.Round(SliderSelectorValue.Value))
                + user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId) < _trainingTimeLimitation);
        }

        private void SetTargetBuildingType(UserReadContext user)
        {
            // The id comes from the unit's group, so a sector with several buildings of that id
            // uses the first one found.
            var buildingType = GetBuildingTypeId();

            var targetBuilding = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == buildingType);
            if (targetBuilding != null)
            {
                // If no matching building exists, _targetBuildingType is null and the alert texts
                // show no building name.
                _targetBuildingType = targetBuilding.Type;
            }
            else
            {
                _targetBuildingType = null;
            }
        }

        private int GetBuildingTypeId()
        {
            // Groups with no case here keep the Infantry value.
            var type = 112;
            switch (CurrentUnitType.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                    type = 112;
                    break;

                case TroopsGroupId.Armoured:
                    type = 114;
                    break;

                case TroopsGroupId.Artillery:
                    type = 116;
                    break;

                case TroopsGroupId.Aerospace:
                    type = 118;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Sets the slider range from the resources the user holds and refreshes the queue texts
        /// and flag.
        /// </summary>
        public override void CheckAvailableQuantity(UserReadContext user)
        {
            if (_byQuest)
            {
                MinUnitQuantity.Set(0);
                MinUnitQuantityLabel.Set(0);
                MaxUnitQuantity.Set(1);
                return;
            }

            var avalaibelQuantity = UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, CurrentUnitCost);

            // With 0 or 1 affordable units the minimum drops to 0; from 2 units up the minimum is
            // 1.
            if (avalaibelQuantity == 0 || avalaibelQuantity == 1)
            {
                MinUnitQuantity.Set(0);
                MinUnitQuantityLabel.Set(0);
            }
            else
            {
                MinUnitQuantity.Set(1);
                MinUnitQuantityLabel.Set(1);
            }

            MaxUnitQuantity.Set(avalaibelQuantity);

            var groupQueueTime = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);

            // Shows the free queue time left under the limit; it is negative once the queue is
            // already past the limit.
            QueueTrainingTime.Set(DateFormatHelper.GetDateTimeString(_trainingTimeLimitation - groupQueueTime, DateFormatModes.Full, false, true));

            var trainingCount = (int)Math.Round(SliderSelectorValue.Value);
            var excTime = TimeSpan.FromSeconds(_unitTrainingTime * trainingCount);
            // True only while the queue plus the selected units stays strictly below the limit:
            // limit 7200 s, queue 6000 s and three 300 s units give 6900 s, so true; four units
            // give 7200 s, so false.
            TrainingTimeLimitExceeded.Set(excTime + groupQueueTime < _trainingTimeLimitation);
        }

        /// <summary>
        /// Runs when the slider moves; the input value follows the rounded slider even at zero, but
        /// the cost and time texts keep their last values then.
        /// </summary>
        protected override void ChangeSelectedValue()
        {
            var trainingCount = (int)Math.Round(SliderSelectorValue.Value);
            var trainingTime = TimeSpan.FromSeconds(_unitTrainingTime * trainingCount);
            TrainingTimeLimitExceeded.Set(CanBuyTroops());
            InputSelectorValue.Set(trainingCount);

            if (trainingCount == 0)
            {
                return;
            }

            FullTrainingTime.Set(DateFormatHelper.GetDateTimeString(trainingTime, DateFormatModes.Full, false, false));
            // Only Money, Titanite and Uranium are scaled; the other FullCost fields keep the
            // values set in Refresh.
            FullCost.Money = CurrentUnitCost.Money * trainingCount;
            FullCost.Titanite = CurrentUnitCost.Titanite * trainingCount;
            FullCost.Uranium = CurrentUnitCost.Uranium * trainingCount;
            RequiredResources.Set(FullCost, string.Empty);
        }

        /// <summary>
        /// Reads the group queue time again, so the flag follows queue changes made since Refresh.
        /// </summary>
        private bool CanBuyTroops()
        {
            // With the app inactive no user data is read and the flag is false.
            if (!AppModel.IsActive)
            {
                return false;
            }

            var trainingCount = (int)Math.Round(SliderSelectorValue.Value);
            var trainingTime = TimeSpan.FromSeconds(_unitTrainingTime * trainingCount);
            TimeSpan groupQueueTime;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                 groupQueueTime = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);
            }

            return trainingTime + groupQueueTime < _trainingTimeLimitation;
        }

        protected override void IncreaseValue()
        {
            var value = Math.Round(SliderSelectorValue.Value);
            // Rounds first so a fractional slider value compares as a whole count against the
            // maximum.
            if (value >= MaxUnitQuantity.Value)
            {
                return;
            }

            SliderSelectorValue.Set(++value);
        }

        protected override void DecreaseValue()
        {
            var value = (int)Math.Round(SliderSelectorValue.Value);
            // A maximum of 0 or 1 blocks decreasing entirely, which keeps a single affordable unit
            // selected.
            if (value <= MinUnitQuantity.Value || MaxUnitQuantity.Value == 0 || MaxUnitQuantity.Value == 1)
            {
                return;
            }

            SliderSelectorValue.Set(--value);
        }

        /// <summary>
        /// Checks whether adding the chosen count keeps troop consumption safe; if not, the
        /// confirmation popup opens only after the user accepts the warning popup.
        /// </summary>
        protected override void OnBuy()
        {
            var count = InputSelectorValue.Value;

            bool safe;
            using (var user = AppModel.ReadUser())
            {
                safe = user.Troops.CheckOperationIsSafe(new Dictionary<int, long>
                {
                    { CurrentUnitType.Id, count }
                });
            }

            if (!safe)
            {
                AppViewModel.Popups.Open(
                    PopupType.ConsumptionPerHourExceedPopup,
                    new ConsumptionPerHourExceedPopupContext.State
                    {
                        SetChoice = value =>
                        {
                            if (value)
                            {
                                ShowBuyingConfirmationPopup();
                            }
                        }
                    });
            }
            else
            {
                ShowBuyingConfirmationPopup();
            }
        }

        /// <summary>
        /// Gives up when the bank check for the unit price fails, no buying object is made, or the
        /// count is zero.
        /// </summary>
        protected override void BuyUnits()
        {
            var price = CurrentUnitCost;
            var count = InputSelectorValue.Value;

            var buyingObject = SceneObjectFactory.MakeBuyingTroops(CurrentUnitType, count);

            if (!MiniBankHelper.CheckAndOpen(price) || buyingObject == null)
            {
                return;
            }

            if (count == 0)
            {
                return;
            }

            // A false flag means the chosen count would reach or pass the limit, so the user is
            // told how many units still fit.
            if (!(bool)TrainingTimeLimitExceeded)
            {
                TimeSpan groupQueueTime;

                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    groupQueueTime = user.Troops.Factory.GetGroupQueueTime(user, CurrentUnitType.TroopsInfo.GroupId);
                }

                var freeTime = _trainingTimeLimitation - groupQueueTime;
                // Subtracting one second keeps the count strictly under the limit: with 1200 s
                // free and 300 s per unit, (1200 - 1) / 300 gives 3.99, truncated to 3, since 4
                // units would fill the queue exactly.
                var alertTroopsCount = (int)((freeTime.TotalSeconds - 1) / _unitTrainingTime);
                object buildingName = _targetBuildingType != null ? (object)_targetBuildingType.Name : string.Empty;

                // Zero or fewer units fit, so only the full-queue message is shown and nothing is
                // bought.
                if (alertTroopsCount <= 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("forms-unitInfo-fullQueueAlert", new object[] { buildingName }));
                }
                else
                {
                    var fullQueueTimeString = DateFormatHelper.GetDateTimeString(_trainingTimeLimitation, DateFormatModes.Short, false, true);
                    var queueTimeString = DateFormatHelper.GetDateTimeString(
                        groupQueueTime, DateFormatModes.Short, false, true);

                    var text = Localizer.Instance.Localize(
                        "forms-unitInfo-trainingTimeLimitExceededAlert",
                        new object[] { count, buildingName, fullQueueTimeString, queueTimeString, alertTroopsCount });

                    // On Ok, a new buying object for the reduced count is built and bought instead
                    // of the chosen count.
                    AppViewModel.Dialogs.OpenMessageBox(text, DialogResult.Ok | DialogResult.Cancel, true, result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            var limitedBuyingObject = SceneObjectFactory.MakeBuyingTroops(
                                CurrentUnitType, alertTroopsCount);

                            // The unit shop opens on its Queue tab when the command starts.
                            new BuyTroopsCmd(limitedBuyingObject)
                                .IfStarting(cmd => AppViewModel.Forms.Open(
                                    FormType.UnitShopForm, new UnitShopContext.State
                                    {
                                        TabToOpen = UnitShopContext.Tab.Queue,
                                    }))
                                .Execute();
                        }
                    });
                }
            }
            else
            {
                // The whole chosen count fits under the limit, so it is bought directly, and the
                // unit shop opens on the Queue tab when the command starts.
                new BuyTroopsCmd(buyingObject)
                    .IfStarting(cmd => AppViewModel.Forms.Open(
                        FormType.UnitShopForm, new UnitShopContext.State
                        {
                            TabToOpen = UnitShopContext.Tab.Queue,
                        }))
                    .Execute();
            }
        }
    }
}
