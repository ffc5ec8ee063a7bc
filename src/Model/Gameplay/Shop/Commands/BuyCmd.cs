/*
 * Shared base for the shop's purchase commands: it checks that a scene object offered for purchase
 * agrees with its type and may be bought, and it defines the request sent to the game server and
 * the reply it sends back. Validate runs in a fixed order and throws ClientLogicException at the
 * first failure: structural checks first (type present, info blocks matching the type, positive
 * troop count), then instant-buy rules, then data consistency, and lastly the buyable status. The
 * derived commands shown here build an Input in their constructors and do the charging and state
 * changes in PreEdit, Edit and Undo.
 */
using System;
using Assets.Serialization;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;


using Assets.Model.Gameplay.Users;
namespace Assets.Model.Gameplay.Shop.Commands
{
    public abstract class BuyCmd :
        UserEditCmd<BuyCmd.Input, BuyCmd.Output>
    {
        protected BuyCmd()
        {
            EventCategory = EventCategory.Shop;
        }

        /// <summary>
        /// Each check throws at the first failure, so later checks can rely on earlier ones; for
        /// example, Type is known to be non-null once ValidateObject has passed.
        /// </summary>
        protected override void Validate(UserReadContext user, Input input)
        {
            var newObject = input.SceneObject;

            ValidateObject(newObject);

            if (input.BuyInstantly && !AppModel.Settings.Features.InstantBuyingEnabled)
            {
                throw new ClientLogicException("Instant buying is disabled for current application");
            }

            // Troops are refused for instant buying even when the feature flag allows it.
            if (input.BuyInstantly && newObject.IsTroops)
            {
                throw new ClientLogicException("Instant buying is disabled for troops.");
            }

            if (((newObject.GraphicsInfo != null) && newObject.GraphicsInfo.IsHidden))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            if (newObject.Type.SaleableInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");
            }
            // An object with a negative Id that already has a construction level above zero is
            // rejected, unless its type is a technology.
            if (newObject.Id < 0 && (newObject.ConstructionInfo != null
                                     && (newObject.ConstructionInfo.Level > 0) && newObject.Type.TechnologyInfo == null))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            // A building whose type can break and which is currently broken cannot be bought.
            if ((newObject.Type.IsBuilding) && (newObject.Type.BuildingInfo.CanBeBroken) && (newObject.BuildingInfo.Broken))
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
            }

            // Checked last, so data and type mismatches are reported ahead of a plain cannot-buy
            // status.
            // Instant buys use their own status, so an object can be buyable normally but not
            // instantly.
            var status = input.BuyInstantly ? newObject.Buyable.StatusForInstantBuying : newObject.Buyable.Status;
            if (status != BuyableStatus.CanBeBought)
            {
                throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Buy validation failed (error {0})", newObject.Buyable.Status);
            }
        }

        private static void ValidateObject(SceneObject so)
        {
            ValidateType(so);
            ValidateInfos(so);
        }

        /// <summary>
        /// Throws when the object has no type, then requires each of the four info kinds to be set
        /// on both the type and the object, or on neither.
        /// </summary>
        public static void ValidateType(SceneObject so)
        {
            var type = so.Type;
            if (type == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Type not founde");

            ValidateTypeInfo(type.BuildingInfo, so.BuildingInfo, "building");
            ValidateTypeInfo(type.TroopsInfo, so.TroopsInfo, "troops");
            ValidateTypeInfo(type.TechnologyInfo, so.TechnologyInfo, "technology");
            ValidateTypeInfo(type.DrawingInfo, so.DrawingInfo, "drawing");
        }

        /// <summary>
        /// For example, a type with TroopsInfo paired with an object whose TroopsInfo is null
        /// throws the "contains no object information" error, and the reverse pairing throws the
        /// "redundant" one; both null or both set passes.
        /// </summary>
        private static void ValidateTypeInfo(object typeInfo, object objInfo, string infoName)
        {
            if ((typeInfo != null) && (objInfo == null))
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "The object (" + infoName + ") contains no object information");
            if ((typeInfo == null) && (objInfo != null))
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "The object (not a " + infoName + ") contains redundant object information");
        }

        public static void ValidateInfos(SceneObject so)
        {
            ValidateInfo(so.TroopsInfo);
        }

        /// <summary>
        /// A null TroopsInfo means the object is not troops and is skipped; a count of zero or
        /// below throws.
        /// </summary>
        private static void ValidateInfo(TroopsObjInfo troopsInfo)
        {
            if (troopsInfo == null)
                return;
            if (troopsInfo.Count <= 0)
                throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Object troops information contains invalid count value");
        }

        /// <summary>
        /// Request body, sent under one-letter JSON keys; BuyInstantly chooses which buyable status
        /// Validate checks.
        /// </summary>
        public class Input
        {
            [Json("o")] public SceneObject SceneObject;
            [Json("n")] public bool BuyInstantly;
        }

        /// <summary>
        /// Server reply; the derived commands shown copy Id and the times onto local state and
        /// compare Price with what they charged locally.
        /// </summary>
        public class Output
        {
            [Json("i")] public long Id;
            [Json("p")] public Resources Price;
            [Json("c")] public int ConstructionBlockPrice;
            [Json("t")] public DateTime? Time;
            [Json("f")] public DateTime? FinishTime;
        }
    }
}
