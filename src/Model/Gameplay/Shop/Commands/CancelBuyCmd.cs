/*
 * Cancels a building or research that began less than a minute ago. Validate resolves the object
 * and requires a building or technology type that allows cancelling, a construction in progress,
 * and a start time under one minute old. PreEdit saves and clears the construction times, takes an
 * unbuilt level-0 building off the sector or gives a level-0 technology its drawing parts back,
 * and refunds the price and construction blocks. Edit settles both refunds against the server's
 * figures and cancels the pending notification, and Undo restores everything PreEdit changed from
 * the saved fields.
 */
using System;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class CancelBuyCmd :
        UserEditCmd<CancelBuyCmd.Input, CancelBuyCmd.Output>
    {
        /// <summary>
        /// Resolved again in each step instead of keeping the object read in the constructor.
        /// </summary>
        private readonly UserRef<SceneObject> _sceneObjectRef;

        private Resources _compensation;
        private int _constructionBlockCompensation;
        private DateTime? _startTime;
        private DateTime? _finishTime;

        public CancelBuyCmd(UserRef<SceneObject> sceneObjectRef)
        {
            EventCategory = EventCategory.Shop;

            _sceneObjectRef = sceneObjectRef;

            // The request carries only the type id and object id read here.
            using(var reader = AppModel.ReadUser())
            {
                var so = _sceneObjectRef.Get(reader);
                Init("CancelBuy", new Input { TypeId = so.TypeId, ObjectId = so.Id });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var newObject = _sceneObjectRef.Get(user);

            if (newObject == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object not found");

            var so = newObject.Type;
            if (so == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeNotFound, "Object type not found");

            // Only objects whose type is a building or a technology can be cancelled.
            if ((so.BuildingInfo == null) && (so.TechnologyInfo == null))
                throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Invalid object type");

            if(so.BuildingInfo != null && so.BuildingInfo.CancelIsNotAllowed)
                throw new ClientLogicException(ErrorCode.Cancel_CancelIsNotAllowed, "Cancel is not allowed");

            // In-progress status is checked first, since the next line reads
            // ConstructionStartTime.Value.
            if (!newObject.InProgress)
                throw new ClientLogicException(ErrorCode.Cancel_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
            // For example, a construction started 59 seconds ago gives about 0.98 minutes and
            // passes, while one started 60 seconds ago gives 1 and is rejected.
            var totalMinutes = (AppModel.ServerTime.UtcNow - newObject.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;
            if (totalMinutes >= 1)
                throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancellation period is over");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var newObject = _sceneObjectRef.Get(user);
            // The times are saved so Undo can put them back.
            _startTime = newObject.ConstructionInfo.ConstructionStartTime;
            _finishTime = newObject.ConstructionInfo.ConstructionFinishTime;
            newObject.ConstructionInfo.ConstructionStartTime = null;
            newObject.ConstructionInfo.ConstructionFinishTime = null;
            newObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            // A level-0 object has never been completed: a building is removed from the sector,
            // and a technology gets back every part of its drawing.
            if (newObject.Level == 0)
            {
                if (newObject.Type.BuildingInfo != null)
                {
                    user.Sector.RemoveSceneObject(newObject);
                }
                else
                {
                    // The drawing type id is the technology type id plus 100, so technology type 5
                    // maps to drawing type 105; parts 0 through PartsCount minus 1 are added back.
                    var drawingType = StaticData.GetObjectType(newObject.TypeId + 100);
                    if (drawingType != null)
                    {
                        for (var i = 0; i < drawingType.DrawingInfo.PartsCount; ++i)
                            user.Drawings.AddDrawingPart(new DrawingPart() { Part = i, TypeId = drawingType.Id });
                    }
                }
            }

            // The refund is the price of the level under construction, which is Level plus 1.
            _compensation = user.Shop.GetPrice(newObject.Type, newObject.Level + 1);
            user.Resources.Add(_compensation);

            _constructionBlockCompensation = user.Shop.GetConstructionBlockPrice(newObject.Type, newObject.Level + 1);
            user.Invitation.ConstructionBlocks += _constructionBlockCompensation;
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Adds the server's compensation minus the local one; a local 100 against a server 120
            // adds 20 more.
            if (_compensation.NotEquals(output.Compensation))
                user.Resources.Add(output.Compensation.Substract(_compensation));

            // Moves the block count by the server's figure minus the local one.
            if (_constructionBlockCompensation != output.ConstructionBlocks)
                user.Invitation.ConstructionBlocks += output.ConstructionBlocks - _constructionBlockCompensation;

            var newObject = _sceneObjectRef.Get(user);
            
            // The notification cancelled depends on whether the object is a building or a
            // technology.
            if(newObject.IsBuilding)
                AppModel.LocalNotifications.CancelBuilding((int)newObject.Id);
            if (newObject.IsTechnology)
                AppModel.LocalNotifications.CancelResearch((int)newObject.Id);
        }

        /// <summary>
        /// Mirrors PreEdit: restores the saved times, puts a level-0 building back or removes the
        /// returned drawing parts, and takes back the local refund and block count.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            var newObject = _sceneObjectRef.Get(user);
            newObject.ConstructionInfo.ConstructionStartTime = _startTime;
            newObject.ConstructionInfo.ConstructionFinishTime = _finishTime;
            newObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

            if (newObject.Level == 0)
            {
                if (newObject.Type.BuildingInfo != null)
                {
                    user.Sector.PlaceObject(newObject);
                }
                else
                {
                    var drawingType = StaticData.GetObjectType(newObject.TypeId + 100);
                    if (drawingType != null)
                    {
                        for (var i = 0; i < drawingType.DrawingInfo.PartsCount; ++i)
                            user.Drawings.RemoveDrawingPart(new DrawingPart { Part = i, TypeId = drawingType.Id });
                    }
                }
            }
            user.Resources.Substract(_compensation);
            user.Invitation.ConstructionBlocks -= _constructionBlockCompensation;
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        public class Input
        {
            [Json("t")] public int TypeId;

            [Json("i")] public long ObjectId;
        }

        /// <summary>
        /// The server's refund in resources and construction blocks, which Edit compares with the
        /// local figures.
        /// </summary>
        public class Output
        {
            [Json("c")] public Resources Compensation;
            [Json("b")] public int ConstructionBlocks;
        }
    }

}
