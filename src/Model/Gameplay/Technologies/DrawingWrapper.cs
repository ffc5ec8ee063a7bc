/*
 * Reads and changes the drawings stored in a user's DrawingArchive. The read-only base looks
 * drawings up by type id and tells which parts are owned. The writable subclass adds drawings and
 * raises or lowers per-part counts, queuing the changed drawing on OnAdded or OnRemoved.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Users;
using QuestCompletion = Assets.Model.Base.Gameplay.Quests.Completions.QuestCompletion;

namespace Assets.Model.Gameplay.Technologies
{
    public abstract class DrawingWrapperReadOnly
    {
        protected readonly DrawingArchive Data;
        public readonly UserEvent<SceneObject> OnAdded = new UserEvent<SceneObject>("Drawings.OnAdded");
        public readonly UserEvent<SceneObject> OnRemoved = new UserEvent<SceneObject>("Drawings.OnRemoved");

        protected DrawingWrapperReadOnly(User user)
        {
            Data = user.GameData.DrawingArchive.MustBeUpdatable();
        }

        /// <summary>
        /// A part counts as owned when its slot in the drawing's DrawingParts is above zero; a
        /// missing drawing means the part is not owned.
        /// </summary>
        public bool HasDrawingPart(DrawingPart part)
        {
            var drawing = GetDrawing(part.TypeId);
            return drawing != null && drawing.DrawingInfo.DrawingParts[part.Part] > 0;
        }

        public SceneObject GetDrawing(int typeId)
        {
            return Data.Drawings.FirstOrDefault(so => so.TypeId == typeId);
        }

        public SceneObject Get(int typeId)
        {
            return GetDrawing(typeId);
        }

        /// <summary>
        /// Only a drawing at level 1 counts as complete.
        /// </summary>
        public bool HasCompleteDrawing(int typeId)
        {
            return Data.Drawings.Any(drawing => drawing.TypeId == typeId && drawing.Level == 1);
        }

        /// <summary>
        /// Looks up the drawing whose type id is the given id plus 100, so 7 maps to drawing 107.
        /// </summary>
        public SceneObject GetDrawingForTechnology(int typeId)
        {
            return Data.Drawings.FirstOrDefault(so => so.TypeId == typeId + 100);
        }

        public Dictionary<float, string> GetDrawingOrTechnologyQuestImplProgress(QuestCompletion completion)
        {
            var progress = new Dictionary<float, string>();

            if (completion.ByDrawingOrTechnology == null)
            {
                return progress;
            }

            return progress;
        }
    }

    public class DrawingWrapper : DrawingWrapperReadOnly
    {
        public DrawingWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// Rejects a second drawing of the same type with Drawing_AlreadyExists. Unlike the part
        /// methods, it queues no event.
        /// </summary>
        public void AddDrawing(SceneObject drawing)
        {
            if (GetDrawing(drawing.TypeId) != null)
                throw new ClientLogicException(ErrorCode.Drawing_AlreadyExists, "Drawing is already added");

            Data.Drawings.Add(drawing);
        }

        /// <summary>
        /// For a type with no drawing yet, first creates an empty drawing through
        /// SceneObjectFactory, then raises that part's count by one. OnAdded is queued on every
        /// call, including for a drawing that already existed.
        /// </summary>
        public void AddDrawingPart(DrawingPart part)
        {
            var drawing = GetDrawing(part.TypeId);
            if (drawing == null)
            {
                drawing = SceneObjectFactory.MakeDrawing(part.TypeId);
                AddDrawing(drawing);
            }

            drawing.DrawingInfo.DrawingParts[part.Part]++;
            OnAdded.Enqueue(drawing);
        }

        public void AddDrawingParts(List<DrawingPart> parts)
        {
            foreach (var part in parts)
            {
                AddDrawingPart(part);
            }
        }

        /// <summary>
        /// Fails with Drawing_NotFound or Drawing_PartNotFound rather than letting a count drop
        /// below zero. A drawing whose counts all reach zero stays in the archive.
        /// </summary>
        public void RemoveDrawingPart(DrawingPart part)
        {
            var drawing = GetDrawing(part.TypeId);
            if (drawing == null)
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Drawing was not found");
            
            if (drawing.DrawingInfo.DrawingParts[part.Part] <= 0)
                throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Drawing part was not found");

            drawing.DrawingInfo.DrawingParts[part.Part]--;
            OnRemoved.Enqueue(drawing);
        }
    }
}
