/*
 * Supplies the ability-specific hooks for the quest boost button. Construction info and the
 * instant price come from the referenced Ability, and the boost type is always
 * InstantDragonAbility. Both the free and the paid purchase paths build a BuyAbilityBoostCmd on
 * the same ability reference. When the reference is null, the info and price hooks return null,
 * which makes UpdateBoostInfo stop early.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;

namespace Assets.ViewModel.Base.Forms.Quests {
    public class AbilityQuestBoostContext : QuestBoostBaseContext {
        private UserRef<Ability> _abilityUserRef;
        
        /// <summary>
        /// The quest reference and required amount go to the base class; only the ability reference
        /// is kept here.
        /// </summary>
        public AbilityQuestBoostContext(UserRef<Ability> abilityUserRef, UserRef<QuestState> questStateRef, int requiredObjectsAmount) : base(questStateRef, requiredObjectsAmount) {
            _abilityUserRef = abilityUserRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadContext user) {
            return !_abilityUserRef.IsNull ? _abilityUserRef.Get(user).ConstructionInfo : null;
        }

        protected override Resources GetBoostPrice(UserReadContext user) {
            return !_abilityUserRef.IsNull ? user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, _abilityUserRef.Get(user).TypeId) : null;
        }

        protected override BoostTypeId? GetBoostTypeId() {
            return BoostTypeId.InstantDragonAbility;
        }

        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId) {
            BuyAbilityBoostCmd cmd = new BuyAbilityBoostCmd(_abilityUserRef);
            // MarkAsDirty runs only when the command succeeds (IfOk), so a failed purchase leaves
            // the shown boost state as it was.
            cmd.IfOk(x => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// Same lookup as GetBoostPrice: this one feeds the click path in OnBoostClick, while
        /// GetBoostPrice feeds the display refresh.
        /// </summary>
        protected override Resources GeBoostPrice(UserReadContext user) {
            if (_abilityUserRef.IsNull) {
                return null;
            }
            return user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, _abilityUserRef.Get(user).TypeId);
        }

        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId) {
            // The price and boost type are ignored because the command needs only the ability
            // reference.
            return !_abilityUserRef.IsNull ? new BuyAbilityBoostCmd(_abilityUserRef) : null;
        }

        protected override BoostContext.State GetBoostContextState() {
            return !_abilityUserRef.IsNull ? new BoostContext.State(_abilityUserRef) : null;
        }
    }
}
