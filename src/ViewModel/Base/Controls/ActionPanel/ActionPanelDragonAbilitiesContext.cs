/*
 * Drives the action-panel entry for a dragon ability under construction, reusing the research
 * panel's timer, progress and boost logic from its base class. Refresh picks the ability whose
 * construction is in progress, keeps it as a UserRef and fills id, name and level. The base
 * RefreshOnNormalized then reads progress and price through the overridden GetConstructionInfo and
 * GetBoostCost. The boost button chooses the boost form, a free boost command or a crystal
 * purchase check, according to the CurrentBoostType the base computed.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.Model.Common.Misc;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelDragonAbilitiesContext : ActionPanelResearchContext
    {
        /// <summary>
        /// Rebuilt on every Refresh. It wraps null, with IsNull true, when no ability is in
        /// progress.
        /// </summary>
        private UserRef<Ability> _currentAbility;
        /// <summary>
        /// Kept from the last Refresh that found an ability, so OpenAbilityInfo still uses it after
        /// that ability is gone.
        /// </summary>
        private AbilityType _abilityType;

        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        
        public ActionPanelDragonAbilitiesContext(int maxProcessCount) : base(maxProcessCount)
        {
        }

        public ActionPanelDragonAbilitiesContext(TechProcessType type) : base(type)
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Only dragon changes trigger Refresh here. The normalized tick is enabled later in
            // Refresh, and only while an ability is in progress.
            Subscriber.Enable(user.Dragon.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // If several abilities are in progress, the first in Abilities order wins. If none is,
            // FirstOrDefault yields null.
            _currentAbility = new UserRef<Ability>(user, user.Dragon.Abilities.FirstOrDefault(ab => ab.ConstructionInfo != null && ab.ConstructionInfo.IsInProgress));
            InProgress.Set(!_currentAbility.IsNull);
            if (!InProgress.Value) return;

            // Starts the periodic timer updates. RefreshOnNormalized turns them off again once the
            // ability no longer resolves.
            Subscriber.EnableOnNormalized(user);
            var ability = _currentAbility.Get(user);
            // If the reference does not resolve for this read, the id, name and level properties
            // keep their previous values.
            if (ability == null) return;
            _abilityType = ability.AbilityType;
            IsDeveloped.Set(true);
            AbilityId.Set(_abilityType.Id);
            Name.Set(_abilityType.Name);
            // Shows the construction level against the number of level infos, for example level 2
            // of 5.
            LevelName.SetLocalizedValue("forms-techInfo-level", ability.ConstructionInfo.Level, _abilityType.LevelInfos.Count);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var ability = _currentAbility.Get(user);
            // Stops normalized ticks so the timer stops updating until a dragon change runs
            // Refresh again.
            if (ability == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            base.RefreshOnNormalized(user);
        }

        protected override Resources GetBoostCost(UserReadContext user)
        {
            var ability = _currentAbility.Get(user);
            // Looks up the instant price by ability type id. A null result is treated as a free
            // boost by the base.
            return ability == null ? null : user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.AbilityType.Id);
        }

        public override ConstructionObjInfo GetConstructionInfo(UserReadContext user)
        {
            var ability = _currentAbility.Get(user);
            // The base uses this for progress and time left. Null makes it clear both.
            return ability == null ? null : ability.ConstructionInfo;
        }

        protected void OpenDragonAbilities()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree));
        }

        public void OpenAbilityInfo()
        {
            // Reads _abilityType as of the last Refresh that found an ability.
            AppViewModel.Forms.Open(FormType.DragonAbilityInfo, new DragonAbilityInfoContext.State
            {
                TypeId = _abilityType.Id,
                OpenPreviousAfterResearch = true
            });
        }

        protected override void OnBoostButtonClick()
        {
            // Returns early when no ability was found in the last Refresh.
            if (_currentAbility.IsNull) return;
            switch (CurrentBoostType)
            {
                case BoostTypes.BoostWithItems:
                     AppViewModel.Forms.Open(FormType.BoostForm,
                                                    new BoostContext.State(_currentAbility));
                    break;
                case BoostTypes.FreeBoost:
                    new BuyAbilityBoostCmd(_currentAbility).Execute();
                    break;
                case BoostTypes.BoostWithCrystals:
                    // The price is read inside the using block so the user read context is
                    // disposed before the purchase check. The boost command is handed over as the
                    // OnOkCallback.
                    Resources instantPrice;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        var ability = _currentAbility.Get(user);
                        instantPrice = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.AbilityType.Id);
                    }
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = instantPrice,
                        OnOkCallback = new BuyAbilityBoostCmd(_currentAbility).Execute
                    });
                    break;
            }
        }
    }
}
