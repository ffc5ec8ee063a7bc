/*
 * Shows how many alliance technology points are missing for the next step of one technology, what
 * they cost in crystals, and lets the player buy them. CurrentState.TechId picks the technology.
 * Subscribe makes Refresh run again whenever the alliance city changes, and each Refresh stores
 * the shortfall in _requiredPoints. OnPurchase prices that stored value, so it relies on a Refresh
 * having run first.
 */
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Popups
{
    public class PurchaseAllianceTechnologyPointsContext : PopupContextRefreshable<PurchaseAllianceTechnologyPointsContext.State>
    {
        /// <summary>
        /// Kept unrounded so OnPurchase charges the exact value while the displayed properties are
        /// truncated; e.g. price 100 and 40 owned points give 60, and a rate of 2.5 crystals gives
        /// Price 150.
        /// </summary>
        private double _requiredPoints;
        public readonly IntProperty RequiredTechnologyPoints = new IntProperty();
        public readonly IntProperty Price = new IntProperty();
        public readonly BoolProperty PurchaseOnly = new BoolProperty();
        public readonly BoolProperty HasRequirements = new BoolProperty();
        public readonly FloatProperty InfluenceBonus = new FloatProperty();
        public readonly StringProperty UpgradeTime = new StringProperty();
        public readonly IntProperty BonusValue = new IntProperty();
        public readonly IntProperty TechTypeId = new IntProperty();

        protected override void Subscribe(Model.Gameplay.UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            // Checked before any city data is read; without city data the popup closes instead of
            // showing values.
            if (user.Alliance.City == null)
            {
                Log.Error("City data is null");
                ClosePopup();
                return;
            }

            var cityWrapper = user.Alliance.City;
            var technology = cityWrapper.Technology.Technologies.FirstOrDefault(item => item.TypeId == CurrentState.TechId);
            AllianceCityTechnologyType technologyType = StaticData.Current.AllianceCityData.GetTechnologyType(CurrentState.TechId);
            // A technology missing from the city's list counts as level 0. LevelInfos is indexed
            // by that level for price and time, while the bonus is read for techLevel + 1.
            int techLevel = technology != null ? technology.Level : 0;
            var levelInfo = technologyType.LevelInfos[techLevel];
            // Research is possible only when nothing is being researched; the same flag drives
            // HasRequirements below.
            var canResearch = cityWrapper.Technology.ResearchingTechnologies.Count == 0;
            // Zero or negative when the city already holds at least the price.
            _requiredPoints = levelInfo.AllianceTechPointsPrice - cityWrapper.Resources.TechPoints;

            TechTypeId.Set(CurrentState.TechId);
            InfluenceBonus.Set((float)levelInfo.InfluenceBonus);
            // Also decides the flag passed to BuyTechPointsCmd in OnPurchase, as !PurchaseOnly.
            PurchaseOnly.Set(!AllianceCityHelper.GetIfCanUpgrade(user) || !canResearch);
            BonusValue.Set((int)AllianceCityHelper.GetBonusValue(technologyType, techLevel + 1));
            UpgradeTime.Set(FormatHelper.GetDateTimeString(System.TimeSpan.FromSeconds(levelInfo.ConstructionSeconds), DateFormatModes.ThreeValues));
            RequiredTechnologyPoints.Set((int)_requiredPoints);
            Price.Set((int)(_requiredPoints * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals));
            HasRequirements.Set(!canResearch);
        }

        public void OnPurchase()
        {
            // The command runs only through OnOkCallback, after MiniBankHelper validates the
            // crystal price, and it closes the popup once finished.
            var parameters = new MiniBankHelper.Params
            {
                Price = Model.Gameplay.Common.Resources.FromGoldMoney(_requiredPoints * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals),
                OnOkCallback = new BuyTechPointsCmd(CurrentState.TechId, !PurchaseOnly).IfFinished(ClosePopup).Execute
            };
            MiniBankHelper.ValidatePurchase(parameters);
        }

        public class State
        {
            public int TechId;
        }
    }
}
