/*
 * Starts research of the next level of a technology object. The constructor rejects non-technology
 * objects and builds the Input, and the inherited Validate checks it. PreEdit checks funds,
 * consumes a required drawing for a first-level purchase, starts the construction period and
 * charges the price. Edit applies the server's id, times and price and schedules a research
 * notification, and Undo reverses PreEdit. _price and _drawing carry PreEdit's choices on to Edit
 * and Undo.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class BuyTechnologyCmd :
        BuyCmd
    {
        private Resources _price;
        private SceneObject _drawing;

        public BuyTechnologyCmd(UserRef<SceneObject> sceneObjectRef, bool instantBuy = false)
        {
            // The object is resolved inside a read context, which is disposed once Init has
            // captured the object in the Input.
            using (var reader = AppModel.ReadUser())
            {
                var sceneObject = sceneObjectRef.Get(reader);
                if (!sceneObject.IsTechnology)
                    throw new ArgumentException("!IsTechnology");

                Init("Buy", new Input { SceneObject = sceneObject, BuyInstantly = instantBuy });
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var newObject = input.SceneObject;
            // Level is the current level, so a technology at level 0 is being bought for the first
            // time: it is added to the technology list and may need a drawing.
            var nextLevel = newObject.Level + 1;

            _price = user.Shop.GetPrice(newObject.Type, nextLevel);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought money");

            // GetDrawing throws when a required drawing is missing or not collected; this check
            // and the funds check both run before any state is changed.
            _drawing = GetDrawing(user, newObject);
            if (_drawing != null)
                _drawing.DrawingInfo.Utilize();

            if (nextLevel == 1)
                user.Technologies.Add(newObject);

            // Created when absent, because the lines below write through ConstructionInfo.
            if (newObject.ConstructionInfo == null)
                newObject.ConstructionInfo = new ConstructionObjInfo();

            user.ConstructionData.SetConstructionPeriod(newObject, user.Normalization.Time, 0);
            newObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
            user.Resources.Substract(_price);
            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(newObject);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            var newObject = input.SceneObject;
            newObject.Id = output.Id;
            newObject.ConstructionInfo.ConstructionStartTime = output.Time;
            newObject.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
            // Refunds the difference between the local price and the server's price when they
            // disagree.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
            
            // A notification is scheduled only when the server sent a finish time.
            if (output.FinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleResearch(input.SceneObject.TypeId, input.SceneObject.NextLevel, 
                    (DateTime)output.FinishTime);
            }
        }

        /// <summary>
        /// Gives back the price and reverses the list, timing and drawing changes.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            var newObject = input.SceneObject;
            user.Resources.Add(_price);
            // Recomputed the same way as in PreEdit, so only a first-level purchase is removed
            // from the list.
            var nextLevel = newObject.Level + 1;
            if (nextLevel == 1)
                user.Technologies.Remove(newObject);

            newObject.ConstructionInfo.ConstructionStartTime = null;
            newObject.ConstructionInfo.ConstructionFinishTime = null;
            newObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            if (_drawing != null)
                _drawing.DrawingInfo.UndoUtilize();

            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(newObject);
        }

        /// <summary>
        /// Returns the drawing to consume, or null when the technology is past level 0 or its type
        /// needs no drawing; throws when a needed drawing is not found or not collected.
        /// </summary>
        private static SceneObject GetDrawing(UserReadContext user, SceneObject technology)
        {
            if (technology.Level != 0)
                return null;

            var drawingType = user.Shop.GetRequiredDrawingType(technology.Type);
            if (drawingType == null)
                return null;

            var drawing = user.Drawings.GetDrawing(drawingType.Id);
            if (drawing == null)
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Could not find required drawing");

            if (!drawing.DrawingInfo.IsCollected)
                throw new ClientLogicException(ErrorCode.Drawing_NotCollected, "Drawing is not collected");

            return drawing;
        }
    }

}
