/*
 * Holds a user's drawings and the click bookkeeping around them as JSON-serialized data with
 * one-letter keys. Update merges a newer DrawingArchive into this one, and CalcHash folds every
 * field into one value.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Technologies
{
    public class DrawingArchive : IUpdatable<DrawingArchive>
    {

        [Json("c")] public List<long> ClicksForUserIds;
        [Json("o")] public List<long> ClicksFromUserIds;
        [Json("y")] public DateTime? LastClickDateByOtherUser;
        [Json("x")] public int CurrentClicksCount;
        [Json("a")] public List<DrawingPart> AddedDrawingPartsForClicks;
        [Json("d")] public List<SceneObject> Drawings = new List<SceneObject>();

        /// <summary>
        /// Drawings are merged item by item, matched by TypeId, and each added or removed drawing
        /// is queued on the user's Drawings.OnAdded or OnRemoved event. The other fields are plain
        /// assignments, so the lists become the same instances as in other.
        /// </summary>
        public void Update(UserEditContext user, DrawingArchive other)
        {
            UpdatableUtils.Update(user, ref Drawings, other.Drawings, (t, o) => t.TypeId == o.TypeId,
                (u, o) => u.Drawings.OnAdded.Enqueue(o),
                (u, o) => u.Drawings.OnRemoved.Enqueue(o));
            ClicksForUserIds = other.ClicksForUserIds;
            ClicksFromUserIds = other.ClicksFromUserIds;
            LastClickDateByOtherUser = other.LastClickDateByOtherUser;
            CurrentClicksCount = other.CurrentClicksCount;
            AddedDrawingPartsForClicks = other.AddedDrawingPartsForClicks;
        }

        public int CalcHash()
        {
            // Combines the fields by multiplying by 397 and xoring. A null list adds 0, and a null
            // LastClickDateByOtherUser also hashes to 0.
            int result = CurrentClicksCount;
            result = (result * 397) ^ LastClickDateByOtherUser.GetHashCode();
            result = (result * 397) ^ (Drawings != null ? Drawings.CalcHash(o => o.CalcHash()) : 0);
            result = (result * 397) ^ (ClicksForUserIds != null ? ClicksForUserIds.CalcHash() : 0);
            result = (result * 397) ^ (ClicksFromUserIds != null ? ClicksFromUserIds.CalcHash() : 0);
            result = (result * 397) ^ (AddedDrawingPartsForClicks != null ? AddedDrawingPartsForClicks.CalcHash() : 0);    
            return result;
        }
    }

    public class DrawingPart
    {
        [Json("t")] public int TypeId;
        [Json("p")] public int Part;
    }
}
