/*
 * Implements the boost steps shared by buildings and technologies; subclasses supply the boost
 * type, the id mapping and the local notifications. FillInput pins the target's next level in the
 * input. Validate runs the base checks first and then requires the target to exist and be in
 * progress. PreEdit saves the old times in fields before moving them, and Undo writes them back,
 * so Undo needs PreEdit to have run on the same instance. The base PreEdit and Undo run last.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Shared part of the building and technology boosts. The level being bought is pinned in the
    /// input; the finish time is changed only while the target is still one level below it.
    /// </summary>
    public abstract class BuyConstructionBoostCmd : BuyBoostCmd
    {
        private readonly UserRef<SceneObject> _sceneObjectRef;
        /// <summary>
        /// Read in PreEdit before any change. Undo writes them back only when its level check
        /// passes again.
        /// </summary>
        private DateTime _prevFinishTime;
        private DateTime _prevStartTime;

        protected BuyConstructionBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId)
            : base(blackMarketItemId)
        {
            _sceneObjectRef = sceneObjectRef;
        }

        protected abstract BoostTypeId BoostType { get; }

        protected abstract long GetObjectId(SceneObject target);

        protected abstract SceneObject GetTarget(UserReadContext user, long objectId);

        protected abstract void ScheduleLocalNotification(SceneObject sceneObject);

        protected abstract void CancelLocalNotification(SceneObject sceneObject);

        protected override void FillInput(UserReadContext user, Input input)
        {
            var target = _sceneObjectRef.Get(user);
            input.TypeId = BoostType;
            // A missing target leaves ObjectId and the level unset, and Validate then throws
            // object-not-found.
            if (target == null)
                return;
            input.ObjectId = GetObjectId(target);
            // Example: a level 3 building under upgrade gives RequestedObjectLevel 4.
            input.RequestedObjectLevel = target.Level + 1;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            // The target is read again through the reference, not looked up by ObjectId.
            var target = input.ObjectId == null ? null : _sceneObjectRef.Get(user);
            if (target == null || !target.InProgress)
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
            if (target.BuildingInfo != null && target.BuildingInfo.Broken)
                throw new ClientLogicException(ErrorCode.Boost_CannotBoostBrokenBuilding, "Can not boost broken building");
            if (target.Type.BuildingInfo != null && target.Type.BuildingInfo.BoostIsNotAllowed)
                throw new ClientLogicException(ErrorCode.Boost_CannotBoostBuilding, "Can not boost broken building");
            // A market-item boost skips the resource check, and so does a null Price.
            if (input.BlackMarketItemId == null && input.Price != null && !user.Resources.IsEnough(input.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var target = GetTarget(user, input.ObjectId.Value);

            // If the target's level has changed since FillInput, the times stay as they are, but
            // InstantFinish is still set below.
            if (input.RequestedObjectLevel != null && input.RequestedObjectLevel.Value == target.Level + 1)
            {
                // These Value reads assume that both times are set whenever the level matches.
                _prevFinishTime = target.ConstructionInfo.ConstructionFinishTime.Value;
                _prevStartTime = target.ConstructionInfo.ConstructionStartTime.Value;
                if (input.BlackMarketItemId == null)
                {
                    target.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(target);
                }
                else
                {
                    // A market item moves start and finish earlier by the same amount; landing at
                    // or before now finishes the work now.
                    var correctedFinishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                    // Example: with finish at 12:00, now at 11:00 and an item of 1800 seconds, the
                    // new finish is 11:30, which is after now, so both times shift back 30
                    // minutes. An item of 3600 seconds or more lands at or before now and takes
                    // the else branch.
                    if (correctedFinishTime > user.Normalization.Time)
                    {
                        target.ConstructionInfo.ConstructionFinishTime = correctedFinishTime;
                        target.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                        CancelLocalNotification(target);
                        // Cancel first, then schedule, so only the notification for the new finish
                        // time remains.
                        ScheduleLocalNotification(target);
                    }
                    else
                    {
                        target.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                        CancelLocalNotification(target);
                    }
                }
            }

            // Set on every path, including when the level check failed and no time was moved.
            target.ConstructionInfo.InstantFinish = true;

            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var target = GetTarget(user, input.ObjectId.Value);

            // Uses the same level check as PreEdit, so a target whose level moved on keeps its
            // current times.
            if (input.RequestedObjectLevel != null && input.RequestedObjectLevel.Value == target.Level + 1)
            {
                target.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
                target.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            }

            target.ConstructionInfo.InstantFinish = false;
            // The reschedule uses the restored finish time; ScheduleLocalNotification does nothing
            // for a target without a finish time.
            CancelLocalNotification(target);
            ScheduleLocalNotification(target);

            base.Undo(user, input);
        }
    }
}
