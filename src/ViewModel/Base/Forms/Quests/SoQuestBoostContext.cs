/*
 * Adapts a quest boost to one scene object held by a user reference. The base quest boost context
 * asks it for the object's construction info, the instant boost price, the boost type and the
 * purchase command. The boost type follows the object's kind, checked in the order building,
 * technology, troops, but purchase commands are built only for building and technology boosts.
 * Every method checks the reference first, so a context built without an object yields null or
 * does nothing.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;

namespace Assets.ViewModel.Base.Forms.Quests
{
    public class SoQuestBoostContext : QuestBoostBaseContext
    {
        /// <summary>
        /// Resolved with Get against a user read context on each call, so every lookup sees the
        /// object as that read shows it.
        /// </summary>
        private UserRef<SceneObject> _soUserRef;

        public SoQuestBoostContext(UserRef<SceneObject> requiredUserRef, UserRef<QuestState> questStateRef, int requiredObjectsAmount)
            : base(questStateRef, requiredObjectsAmount)
        {
            _soUserRef = requiredUserRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadContext user)
        {
            return _soUserRef.IsNull ? null : _soUserRef.Get(user).ConstructionInfo;
        }

        protected override Resources GetBoostPrice(UserReadContext user)
        {
            if (_soUserRef.IsNull)
                return null;

            var so = _soUserRef.Get(user);
            return user.Shop.GetInstantObjectBoostPrice(so);
        }

        /// <summary>
        /// This override gets no user context, so it opens its own user read just for the lookup
        /// and releases it before the kind checks.
        /// </summary>
        protected override BoostTypeId? GetBoostTypeId()
        {
            if (_soUserRef.IsNull)
                return null;

            SceneObject so;
            using (var user = AppModel.ReadUser())
                so = _soUserRef.Get(user);
            // Kinds are checked in this order, so an object flagged as more than one kind takes
            // the first match; an object matching none gets null.
            if (so.IsBuilding)
                return BoostTypeId.InstantBuilding;
            if (so.IsTechnology)
                return BoostTypeId.InstantTechnology;
            if (so.IsTroops)
                return BoostTypeId.InstantTroopsQueue;
            return null;
        }

        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            // Stays null for any type id other than building or technology, including the troops
            // queue type, and then the method returns without running anything.
            BuyBoostCmd cmd = null;
            if (!_soUserRef.IsNull)
            {
                switch (boostTypeId)
                {
                    case BoostTypeId.InstantBuilding:
                        cmd = new BuyBuildingBoostCmd(_soUserRef);
                        break;
                    case BoostTypeId.InstantTechnology:
                        cmd = new BuyTechnologyBoostCmd(_soUserRef);
                        break;
                }
            }
            if (cmd == null)
                return;

            // The context is marked dirty only when the purchase succeeds; a failed command leaves
            // it as it was.
            cmd.IfOk(delegate (IGameCmd buyCommand)
                {
                    MarkAsDirty();
                }).Execute();
        }

        /// <summary>
        /// Gives the same result as GetBoostPrice: the shop's instant price for the referenced
        /// object, or null when there is none.
        /// </summary>
        protected override Resources GeBoostPrice(UserReadContext user)
        {
            if (_soUserRef.IsNull)
                return null;

            return user.Shop.GetInstantObjectBoostPrice(_soUserRef.Get(user));
        }

        /// <summary>
        /// The price argument is not used; the command depends only on the boost type, with the
        /// same cases as CallFreeBoostCmd.
        /// </summary>
        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            if (_soUserRef.IsNull)
                return null;
            switch (boostTypeId)
            {
                case BoostTypeId.InstantBuilding:
                    return new BuyBuildingBoostCmd(_soUserRef);
                case BoostTypeId.InstantTechnology:
                    return new BuyTechnologyBoostCmd(_soUserRef);
                default:
                    return null;
            }

        }

        protected override BoostContext.State GetBoostContextState()
        {
            // The boost form's state is built from the object reference, or is null when there is
            // none.
            return _soUserRef.IsNull ? null : new BoostContext.State(_soUserRef);
        }

    }
}
