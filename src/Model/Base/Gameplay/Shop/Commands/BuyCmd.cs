/*
 * Base for commands that buy a scene object. Validate checks that the object's info blocks match
 * its type and that instant buying is allowed. It also requires the type to be for sale and to
 * report an available status. Finally it requires the user to hold the black market pack items the
 * next level needs, and it keeps that pack map in a field. PreEdit spends those packs, Edit
 * applies tournament point changes from the output, and Undo returns the packs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public abstract class BuyCmd : UserEditCmd<BuyCmd.Input, BuyCmd.Output>
    {
        /// <summary>
        /// Pack item counts keyed by int. They are computed in Validate and reused by PreEdit and
        /// Undo, so both act on the same set.
        /// </summary>
        private Dictionary<int,int> _removedPackTypes;
        
        protected BuyCmd()
        {
            EventCategory = EventCategory.Shop;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var so = input.SceneObject;

            ValidateObject(so);

            // Instant buying needs the feature flag, and it is never allowed for troops.
            if (input.BuyInstantly && !AppModel.Settings.Features.InstantBuyingEnabled)
            {
                throw new ClientLogicException("Instant buying is disabled for current application");
            }

            if (input.BuyInstantly && so.IsTroops)
            {
                throw new ClientLogicException("Instant buying is disabled for troops.");
            }

            if (so.GraphicsInfo != null && so.GraphicsInfo.IsHidden)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            if (so.Type.SaleableInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");
            }

            // An object with a negative Id that already has a construction level above zero is
            // rejected unless its type is a technology.
            if (so.Id < 0 && so.ConstructionInfo != null &&
                so.ConstructionInfo.Level > 0 && so.Type.TechnologyInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            // The broken state is examined only for building types whose building info allows
            // breaking.
            if (so.Type.IsBuilding && so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            // Instant purchases use their own status. Any value other than Available rejects the
            // purchase.
            var validationResult = input.BuyInstantly ? so.Buyable.StatusForInstantBuying : so.Buyable.Status;
            if (validationResult != BuyableStatus.Available)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Buy validation failed (error {0})", so.Buyable.Status);
            }

            // Packs are priced for Level + 1, the level after the current one. Example: an object
            // at level 0 is checked against the level 1 packs.
            var requiredBlackMarketItems = _removedPackTypes = user.Shop.GetBlackMarketPacksPrice(input.SceneObject.Type, input.SceneObject.Level + 1);
            if (!user.BlackMarket.HasPackItems(requiredBlackMarketItems))
            {
                throw new ClientLogicException(ErrorCode.Shop_NotEnoughItems, "Not enough construction items");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Uses the map saved by Validate rather than recomputing it, so Undo can return
            // exactly what was taken.
            user.BlackMarket.TryRemovePackItems(_removedPackTypes);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            user.BlackMarket.AddPackItems(_removedPackTypes);
            return false;
        }

        #region Internals

        private static void ValidateObject(SceneObject so)
        {
            ValidateType(so);
            ValidateInfos(so);
        }

        /// <summary>
        /// A null type is rejected first. After that, each info block must be present on the object
        /// exactly when the type defines it. This is checked for building, troops, technology and
        /// drawing.
        /// </summary>
        public static void ValidateType(SceneObject so)
        {
            SceneObjectType type = so.Type;

            if (type == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Type not founde");

            // Validate object type and object info correspondence.

            ValidateTypeInfo(type.BuildingInfo, so.BuildingInfo, "building");
            ValidateTypeInfo(type.TroopsInfo, so.TroopsInfo, "troops");
            ValidateTypeInfo(type.TechnologyInfo, so.TechnologyInfo, "technology");
            ValidateTypeInfo(type.DrawingInfo, so.DrawingInfo, "drawing");
        }

        /// <summary>
        /// Example: a type with BuildingInfo and an object without it throws "contains no object
        /// information", and the reverse throws "redundant". Both null or both set passes.
        /// </summary>
        private static void ValidateTypeInfo(object typeInfo, object objInfo, string infoName)
        {
            if (typeInfo != null && objInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch,
                    "The object (" + infoName + ") contains no object information");
            }

            if (typeInfo == null && objInfo != null)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch,
                    "The object (not a " + infoName + ") contains redundant object information");
            }
        }

        public static void ValidateInfos(SceneObject so)
        {
            ValidateInfo(so.TroopsInfo);
        }

        /// <summary>
        /// Objects without troop info pass. Troop info needs a Count of at least one.
        /// </summary>
        private static void ValidateInfo(TroopsObjInfo troopsInfo)
        {
            if (troopsInfo == null)
                return;

            if (troopsInfo.Count <= 0)
                throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Object troops information contains invalid count value");
        }

        #endregion

        public class Input
        {
            [Json("o")]
            public SceneObject SceneObject;

            [Json("n")]
            public bool BuyInstantly;
        }

        public class Output
        {
            [Json("i")]
            public long Id;

            [Json("p")]
            public Resources Price;

            [Json("c")]
            public int ConstructionBlockPrice;


            [Json("t")]
            public DateTime? Time;

            [Json("f")]
            public DateTime? FinishTime;

            [Json("g")]
            public List<TournamentStatistics> TournamentUserPointsDiff;

        }
    }
}
