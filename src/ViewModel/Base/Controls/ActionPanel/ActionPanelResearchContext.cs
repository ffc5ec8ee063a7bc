/*
 * Action-panel context for a technology process (research, discovering or upgrade), and the base
 * for other panels that reuse its timer and boost handling. Refresh resolves the technology for
 * the configured TechProcessType, sets InProgress, id, name and level, and makes an initial boost
 * choice from black-market items. RefreshOnNormalized runs on each normalized tick and updates
 * time left, progress, boost price and the final boost type. Subclasses override
 * GetConstructionInfo and GetBoostCost to point this logic at other objects. OnBoostButtonClick
 * acts on the CurrentBoostType left by the latest refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelResearchContext : RefreshableContext
    {
        /// <summary>
        /// Values are cast to int for the BoostType property, so the view sees 0 for items, 1 for
        /// free and 2 for crystals.
        /// </summary>
        protected enum BoostTypes
        {
            BoostWithItems,
            FreeBoost,
            BoostWithCrystals
        }

        /// <summary>
        /// Set in Refresh and recomputed in RefreshOnNormalized. OnBoostButtonClick reads it.
        /// </summary>
        protected BoostTypes CurrentBoostType;

        private UserRef<SceneObject> _currentTech;
        private readonly TechProcessType _techProcessType;
        /// <summary>
        /// Only the int constructor sets this. With the TechProcessType constructor it stays 0, so
        /// the badge reads "1/0" or "0/0".
        /// </summary>
        protected readonly int MaxProcessCount;

        public readonly StringProperty ResearchBadge = new StringProperty();
        public readonly FloatProperty ResearchProgress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly BoolProperty InProgress = new BoolProperty();

        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty LevelName = new StringProperty();
        public readonly BoolProperty TimeLeftVisibility = new BoolProperty();
        public readonly IntProperty BoostType = new IntProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();

        /// <summary>
        /// This constructor always tracks the Research process.
        /// </summary>
        public ActionPanelResearchContext(int maxProcessCount)
        {
            MaxProcessCount = maxProcessCount;
            _techProcessType = TechProcessType.Research;
        }

        public ActionPanelResearchContext(TechProcessType type)
        {
            _techProcessType = type;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged);
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var constructionInfo = GetConstructionInfo(user);
            if (constructionInfo != null)
            {
                // While progress is starting, the timer and bar are cleared but the boost fields
                // keep their previous values.
                if (constructionInfo.IsStartingProgress)
                {
                    TimeLeft.Set(string.Empty);
                    ResearchProgress.Set(0);
                }
                else
                {
                    var techTimeLeft = constructionInfo.LeftTime;
                    // One second or less counts as no time left, so the countdown vanishes rather
                    // than showing zero.
                    var timeLeft = techTimeLeft.HasValue && techTimeLeft.Value.TotalSeconds > 1;
                    TimeLeft.Set(timeLeft
                        ? FormatHelper.GetDateTimeString(techTimeLeft.Value, DateFormatModes.ThreeValues)
                        : string.Empty);

                    int? progress = constructionInfo.Progress;
                    // Progress is a percentage: 45 becomes 0.45, and null becomes 0.
                    ResearchProgress.Set(progress.HasValue ? progress.Value / 100f : 0);
                    var instantPrice = GetBoostCost(user);
                    // The boost is free when there is no price or when the gold amount is 0 after
                    // the int cast.
                    bool isFreeBoost = instantPrice == null || (int)instantPrice.GoldMoney == 0;
                    // Free takes priority. Items are chosen only if BoostsHelper finds time-boost
                    // items among bought items, and crystals otherwise.
                    CurrentBoostType = isFreeBoost ? BoostTypes.FreeBoost :
                                       BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) ? BoostTypes.BoostWithItems :
                                       BoostTypes.BoostWithCrystals;
                    HasFreeBoost.Set(isFreeBoost);
                    BoostCost.Set(!isFreeBoost ? (int)instantPrice.GoldMoney : 0);
                    BoostType.Set((int)CurrentBoostType);
                }
            }
            else
            {
                TimeLeft.Set(string.Empty);
                ResearchProgress.Set(0);
                HasFreeBoost.Set(false);
            }

            // The active count comes first: with MaxProcessCount 2 this shows "1/2" while
            // something runs and "0/2" otherwise.
            ResearchBadge.SetWithFormat("{1}/{0}", MaxProcessCount, constructionInfo == null ? 0 : 1);
        }

        protected virtual Resources GetBoostCost(UserReadContext user)
        {
            var so = _currentTech.Get(user);
            // Returns null when no technology is tracked, which RefreshOnNormalized treats as a
            // free boost.
            return so == null ? null : user.Shop.GetInstantObjectBoostPrice(so);
        }

        public virtual ConstructionObjInfo GetConstructionInfo(UserReadContext user)
        {
            SceneObject so = _currentTech.Get(user);
            return so == null ? null : so.ConstructionInfo;
        }

        protected override void Refresh(UserReadContext user)
        {
            // Any other process type leaves _currentTech as it was.
            switch (_techProcessType)
            {
                case TechProcessType.Research:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.ResearchingTechnology);
                    break;
                case TechProcessType.Discovering:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.DiscoveringTechnology);
                    break;
                case TechProcessType.Update:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.UpgradingTechnology);
                    break;
            }

            // The first call updates timer and progress for the newly resolved technology, even
            // when nothing is in progress and the method returns below.
            RefreshOnNormalized(user);

            InProgress.Set(!_currentTech.IsNull);
            if (!InProgress.Value) return;

            var tech = _currentTech.Get(user);
            TechId.Set(tech.TypeId);
            Name.Set(tech.Type.Name);
            LevelName.SetLocalizedValue("forms-techInfo-level", tech.Level, tech.MaxLevel);

            // If any boost item has a positive count for this user, items are chosen. This choice
            // is then replaced by the price-based choice at the second RefreshOnNormalized, unless
            // construction info is missing or still starting.
            var bmItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.BoostItems];
            var timeBoostItem = bmItems.Any(item => user.BlackMarket.GetItemsCount(item.Id) > 0);
            CurrentBoostType = timeBoostItem ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;

            BoostType.Set((int)CurrentBoostType);
            RefreshOnNormalized(user);
        }

        /// <summary>
        /// Lazily yields at most count entries: a count of 2 with 5 objects yields the first 2, and
        /// a count of 0 or less yields none.
        /// </summary>
        protected IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, int count)
        {
            foreach (var requiredObject in requiredObjects)
            {
                // The post-decrement compares the old value, so exactly count items pass.
                if (count-- <= 0)
                    yield break;

                yield return new RelatedObjItemContext.State() { RequiredObject = requiredObject, ShowSeparator = false };
            }
        }

        public void ToResearchCenter()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenter,
                new ScientificCenterContext.State{TabToOpen = ScientificCenterContext.Tab.TechTree});
        }

        public void OnTechClick()
        {
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_currentTech));
        }

        protected virtual void OnBoostButtonClick()
        {
            // Nothing happens without a tracked technology.
            if (_currentTech.IsNull) return;
            switch (CurrentBoostType)
            {
                case BoostTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm,
                                                    new BoostContext.State(_currentTech));
                    break;
                case BoostTypes.FreeBoost:
                    new BuyTechnologyBoostCmd(_currentTech).Execute();
                    break;
                case BoostTypes.BoostWithCrystals:
                    // The price is read in a short read scope, then the purchase check is given
                    // the price and the boost command as its OnOkCallback.
                    Resources instantPrice;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        instantPrice = user.Shop.GetInstantObjectBoostPrice(_currentTech.Get(user));
                    }
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = instantPrice,
                        OnOkCallback = new BuyTechnologyBoostCmd(_currentTech).Execute
                    });
                    break;
            }
        }
    }
}
