/*
 * Supplies the base quest boost context with what it needs to speed up one troops order. It
 * provides the order's construction info, the shop's instant troops-order price, a fixed
 * troops-queue boost type and a troops-order purchase command. When the order reference is null,
 * the info, price, command and state lookups return null.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public class TroopsOrderQuestBoostContext : QuestBoostBaseContext
    {
        private UserRef<TroopsOrder> _troopsOrderRef;

        public TroopsOrderQuestBoostContext(UserRef<TroopsOrder> troopsOrderRef, UserRef<QuestState> questStateRef, int requiredObjectsAmount)
            : base(questStateRef, requiredObjectsAmount)
        {
            _troopsOrderRef = troopsOrderRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadContext user)
        {
            return _troopsOrderRef.IsNull ? null : _troopsOrderRef.Get(user).ConstructionInfo;
        }

        protected override Resources GetBoostPrice(UserReadContext user)
        {
            return _troopsOrderRef.IsNull ? null : user.Shop.GetInstantTroopsOrderPrice(_troopsOrderRef.Get(user));
        }

        /// <summary>
        /// Always the troops-queue type, whatever the order is, so a type is returned even when the
        /// reference is null.
        /// </summary>
        protected override BoostTypeId? GetBoostTypeId()
        {
            return BoostTypeId.InstantTroopsQueue;
        }

        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            BuyTroopsOrderBoostCmd cmd = new BuyTroopsOrderBoostCmd(_troopsOrderRef);
            // After a successful purchase the previous form is reopened, leaving this boost
            // screen.
            cmd.IfOk(delegate(IGameCmd buyCommand)
            {
                AppViewModel.Forms.OpenPrevious();
            }).Execute();
        }

        /// <summary>
        /// Gives the same result as GetBoostPrice, with the null check written out.
        /// </summary>
        protected override Resources GeBoostPrice(UserReadContext user)
        {
            if (_troopsOrderRef.IsNull) 
                return null;
            var troopsOrder = _troopsOrderRef.Get(user);
            return user.Shop.GetInstantTroopsOrderPrice(troopsOrder);
        }

        /// <summary>
        /// Both arguments are ignored; every boost here uses the troops-order purchase command.
        /// </summary>
        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            return _troopsOrderRef.IsNull ? null : new BuyTroopsOrderBoostCmd(_troopsOrderRef);
        }

        protected override BoostContext.State GetBoostContextState()
        {
            if (_troopsOrderRef.IsNull)
                return null;

            TroopsOrder troopsOrder;
            // This override gets no user context, so the order is read under a separate user read.
            using (var user = AppModel.ReadUser())
                troopsOrder = _troopsOrderRef.Get(user);
            // The order's type id is widened to long and stored in the boost state along with the
            // reference.
            return new BoostContext.State(_troopsOrderRef, (long) troopsOrder.TypeId);
        }
    }
}
