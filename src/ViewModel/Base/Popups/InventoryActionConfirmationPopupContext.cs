/*
 * Confirmation popup for one inventory item, either for powdering it into dust or for upgrading
 * it. `Set` stores the item id, and `Refresh` looks the item up and fills the bonuses, texts, dust
 * quantity and time for the chosen mode. `OnAction` sends the powder command, or checks the dust
 * balance and then sends the upgrade command. The popup closes when the command starts, and the
 * caller's `OnActionFinished` callback runs afterwards unless the upgrade is refused.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Inventory.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    internal class InventoryActionConfirmationPopupContext : PopupContextRefreshable<InventoryActionConfirmationPopupContext.State>
    {
        public class State
        {
            public long ItemId;
            public bool IsPowdering;
            /// <summary>
            /// Called by `OnAction` right after a command is executed; it is skipped when an
            /// upgrade is refused for lack of dust.
            /// </summary>
            public Action OnActionFinished;
        }

        public readonly ContextList<InventoryItemBonusListItem> Bonuses = new ContextList<InventoryItemBonusListItem>();
        public readonly BoolProperty EffectType = new BoolProperty();
        public readonly BoolProperty IsPowdering = new BoolProperty();
        public readonly IntProperty RarenessIndex = new IntProperty();
        public readonly StringProperty ActionButtonText = new StringProperty();
        public readonly StringProperty TimeInfoText = new StringProperty();
        public readonly StringProperty ResultInfoText = new StringProperty();
        public readonly StringProperty UpgradeLevel = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty InventoryItem = new StringProperty();
        public readonly StringProperty FragmentsQuantity = new StringProperty();
        public readonly StringProperty PowderingTime = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rareness = new StringProperty();
        public readonly StringProperty EffectTitle = new StringProperty();
        public readonly StringProperty TierText = new StringProperty();
        /// <summary>
        /// Item id copied from the state in `Set`; `Refresh`, `CheckIfDustEnough` and both commands
        /// all use this field.
        /// </summary>
        private long _artifactId;

        public InventoryActionConfirmationPopupContext()
        {
        }

        protected override void Set()
        {
            base.Set();
            _artifactId = CurrentState.ItemId;
        }

        protected override void Refresh(UserReadContext user)
        {
            var item = user.Inventory.GetInventoryItem(_artifactId);

            // If the item is not in the inventory, every property keeps its previous value.
            if(item == null)
            {
                return;
            }

            _artifactId = item.Id;

            Bonuses.Set(InventoryHelper.GetBonuses(item,
                    !CurrentState.IsPowdering));

            InventoryItem.Set(item.TypeId);

            Name.Set((string)item.Type.Name);


            ActionButtonText.Set(Localizer.Instance.Localize(CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustIt" : "forms-formHero_inventoryControlDescription_upgrade"));
            TimeInfoText.Set(Localizer.Instance.Localize(CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_timeToDust" : "forms-formHero_inventoryControlDescription_timeToUpgrade"));
            ResultInfoText.Set(Localizer.Instance.Localize(CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustAfterSpraying" : "forms-formHero_inventoryControlDescription-cost"));
            Title.Set(Localizer.Instance.Localize(CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustItTitle" : "forms-formHero_inventoryControlDescription_upgradeItTitle"));
            IsPowdering.Set(CurrentState.IsPowdering);
            // In upgrade mode this shows the next level, e.g. item level 3 shows "+4"; in powder
            // mode it is empty.
            UpgradeLevel.Set(CurrentState.IsPowdering ? string.Empty : string.Format("+{0}", item.Level + 1));

            if (CurrentState.IsPowdering)
            {
                // The dust gained is rounded down, e.g. 12.7 is shown as 12.
                FragmentsQuantity.Set(Math.Floor(user.Inventory.GetPowderDustAmount(item)));
                var questState = user.Quests.GetStateByPrototype(216002);

                // While the quest with prototype 216002 exists and is not Completed, the powdering
                // time shows a fixed 10 seconds instead of the destruction time.
                var isReducedConstructionTime = questState != null &&
                                                !(questState.StateId == QuestStateId.Completed);

                var seconds = user.ConstructionData.GetDestructionTicks(item);
                // The destruction value is converted with `TimeSpan.FromTicks`.
                PowderingTime.Set(isReducedConstructionTime ? FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(10),  DateFormatModes.Full, false, false, false, false) : FormatHelper.GetDateTimeString(TimeSpan.FromTicks(seconds), DateFormatModes.Full, false, false, false, false));
            }
            else
            {
                // The upgrade price comes from the level info at `item.Level + 2`, the same index
                // `CheckIfDustEnough` uses, so the displayed price matches the price checked. The
                // time comes from the item's own `ConstructionSeconds`.
                var saleableInfo = item.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(item.Level + 2);
                FragmentsQuantity.Set(saleableInfo.DustPrice);
                PowderingTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(item.SaleableInfo.ConstructionSeconds),  DateFormatModes.Full, false, false, false, false));
            }

            // `EffectType` is true when the item's base attack bonus is positive, and the effect
            // title is chosen from the same flag.
            var isPlain = item.InventoryItemInfo.BaseAttackBonus > 0;
            EffectType.Set(isPlain);
            EffectTitle.Set(InventoryHelper.GetEffectTitle(isPlain));

            RarenessIndex.Set((int)item.Type.InventoryItemInfo.Rareness);
            TierText.Set(InventoryHelper.GetTierTypeText(item.Type.InventoryItemInfo.RequiredTier));
            Rareness.Set(InventoryHelper.GetRarenessText(item.Type.InventoryItemInfo.Rareness));
        }

        /// <summary>
        /// Uses a fresh user snapshot and returns false if the item is gone. Otherwise it compares
        /// the current dust with the price at `Level + 2`, e.g. dust 500 against price 450 gives
        /// true.
        /// </summary>
        private bool CheckIfDustEnough()
        {
            Model.Gameplay.Common.SceneObjects.SceneObject item;
            double dustAmount;
            SaleableLevelInfo saleableInfo;

            using (var user = AppModel.ReadUser())
            {
                item = user.Inventory.GetInventoryItem(_artifactId);
                if(item == null)
                {
                    return false;
                }
                dustAmount = user.Inventory.DustAmount;
                saleableInfo = item.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(item.Level + 2);
            }

            return dustAmount >= saleableInfo.DustPrice;
        }



        public void OnClose()
        {
            Close(false);
        }

        public void OnAction()
        {
            if(CurrentState.IsPowdering)
            {
                var cmd = new PowderInventoryItemCmd(_artifactId);
                // The popup closes when the command starts rather than when it completes.
                cmd.IfStarting(_ => Close(false))
                    .Execute();
            }
            else
            {
                // Without enough dust, a message box explains this, the popup closes and the
                // method returns before `OnActionFinished`.
                if(!CheckIfDustEnough())
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_canNotUpgrade"), DialogResult.Ok, restorePrevious: true);
                    Close(false);
                    return;
                }

                var cmd = new UpgradeInventoryItemCmd(_artifactId);
                cmd.IfStarting(_ => Close(false))
                   .Execute();

            }

            // There is no result handler here, so the callback runs as soon as `Execute` returns,
            // independent of the command's outcome.
            if(CurrentState.OnActionFinished != null)
            {
                CurrentState.OnActionFinished();
            }
        }
    }
}
