/*
 * Base for an action panel that tracks one item in progress and exposes its progress, remaining
 * time and boost options as bindable properties. Subclasses supply the item, its construction
 * info, the boost price and the boost actions. Refresh finds the current item and, when one
 * exists, fills subclass properties and calls RefreshOnNormalized to recompute the time-dependent
 * values. The boost type chosen there is held in _currentBoostType and decides what
 * OnBoostButtonClick does.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using System.Linq;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public abstract class ActionPanelBaseHeroContext<T> : RefreshableContext
        where T : class, IUpdatable<T>
    {
        public UserRef<T> CurrentItem;
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly FloatProperty ResearchProgress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly IntProperty BoostType = new IntProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();
        public readonly StringProperty Level = new StringProperty();
        private BoostTypes _currentBoostType;
        public ConstructionObjInfo ObjInfo;

        /// <summary>
        /// Values are pushed to BoostType as ints, so this order is what bound views receive.
        /// </summary>
        private enum BoostTypes { BoostWithItems, FreeBoost, BoostWithCrystals }

        protected abstract UserRef<T> GetCurrentItem(UserReadContext user);
        protected abstract ConstructionObjInfo GetItem(UserReadContext user);
        protected abstract Resources GetBoostCost(UserReadContext user);
        public abstract void OpenForm();
        protected abstract void ExecuteBoostCmd();
        protected abstract BoostContext.State GetBoostContex();
        protected abstract void SetProperty(UserReadContext user);


        protected ActionPanelBaseHeroContext(){}

        /// <summary>
        /// Progress arrives as a percentage and is scaled to 0..1, so 45 becomes 0.45, and a
        /// missing value gives 0. An item that is still starting shows no time and zero progress.
        /// Otherwise the time is shown only above one second. A null or zero-gold price marks the
        /// boost free at cost 0. Any other price is cast to int, and the type becomes items when
        /// time-boost items are owned and crystals otherwise. With no info, BoostCost and BoostType
        /// keep their earlier values.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ObjInfo = GetItem(user);
            if (ObjInfo != null)
            {
                ResearchProgress.Set(ObjInfo.Progress.HasValue ? ObjInfo.Progress.Value/100f: 0);
                if (ObjInfo.IsStartingProgress)
                {
                    TimeLeft.Set(string.Empty);
                    ResearchProgress.Set(0);
                }
                else
                {
                    var leftTime = ObjInfo.LeftTime;
                    TimeLeft.Set((leftTime != null && leftTime.Value.TotalSeconds > 1) ?
                                 FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues) :
                                 string.Empty);

                    var boostCost = GetBoostCost(user);
                    HasFreeBoost.Set(boostCost == null || boostCost.GoldMoney == 0);
                    BoostCost.Set(HasFreeBoost ? 0 : (int)boostCost.GoldMoney);
                    _currentBoostType = HasFreeBoost ? BoostTypes.FreeBoost :
                                        (BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) ?
                                         BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals);
                    BoostType.Set((int)_currentBoostType);
                }
            }
            else
            {
                TimeLeft.Set(string.Empty);
                ResearchProgress.Set(0);
                HasFreeBoost.Set(false);
            }
        }

        /// <summary>
        /// A null item sets InProgress false and returns before SetProperty or RefreshOnNormalized
        /// run. Otherwise a first boost type is picked by whether any black-market boost item has a
        /// positive count. RefreshOnNormalized may then replace that choice with its own.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            CurrentItem = GetCurrentItem(user);
            InProgress.Set(!CurrentItem.IsNull);
            if (CurrentItem.IsNull)
            {
                return;
            }

            SetProperty(user);
            var boostItems = BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.BoostItems);
            _currentBoostType = boostItems.Any(item => user.BlackMarket.GetItemsCount(item.Id) > 0)
                                    ? BoostTypes.BoostWithItems
                                    : BoostTypes.BoostWithCrystals;
            BoostType.Set((int)_currentBoostType);
            RefreshOnNormalized(user);
        }

        /// <summary>
        /// Does nothing without a current item. Items open the boost form, and a free boost runs
        /// the command directly. For crystals, the price is read again from a user context and the
        /// purchase check calls ExecuteBoostCmd on confirmation.
        /// </summary>
        public void OnBoostButtonClick()
        {
            if (CurrentItem.IsNull)
            {
                return;
            }

            switch (_currentBoostType)
            {
                case BoostTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, GetBoostContex());
                    break;
                case BoostTypes.FreeBoost:
                    ExecuteBoostCmd();
                    break;
                case BoostTypes.BoostWithCrystals:
                    Resources cost;

                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        cost = GetBoostCost(user);
                    }
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params { Price = cost, OnOkCallback = ExecuteBoostCmd});
                    break;
            }
        }
    }
}
