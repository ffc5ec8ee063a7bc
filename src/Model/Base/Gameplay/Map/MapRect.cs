/*
 * Axis-aligned rectangle of map cells whose corners (X1,Y1) and (X2,Y2) are both inclusive,
 * serialized under the keys x, y, v and u. Equality compares all four corners and requires the
 * same runtime type.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapRect
    {
        [JsonAttribute("x")]
        public int X1;

        [JsonAttribute("y")]
        public int Y1;

        [JsonAttribute("v")]
        public int X2;

        [JsonAttribute("u")]
        public int Y2;

        public MapRect() : this(0, 0, 0, 0) { }

        public MapRect(int x1, int y1, int x2, int y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (MapRect)obj;

            return (other.X1 == X1) && (other.X2 == X2) && (other.Y1 == Y1) && (other.Y2 == Y2);
        }

        public override int GetHashCode()
        {
            // Every rectangle hashes to 0, which stays consistent with Equals even when the fields
            // change, but it puts all rectangles in one hash bucket.
            return 0;
        }

        public void CopyFrom(MapRect other)
        {
            X1 = other.X1;
            X2 = other.X2;
            Y1 = other.Y1;
            Y2 = other.Y2;
        }

        public bool IsInside(int x, int y)
        {
            // Example: (0,0)-(2,2) contains (2,2) but not (3,0).
            return (X1 <= x) && (Y1 <= y) && (x <= X2) && (y <= Y2);
        }

        public bool IsInside(MapPos pos)
        {
            // pos must not be null; unlike MapManager.IsInRect, there is no null check here.
            return IsInside(pos.X, pos.Y);
        }

        public override string ToString()
        {
            return string.Format("[{{X1: {0}, Y1: {1}}}, {{X2: {2}, Y2: {3}}}]", X1, Y1, X2, Y2);
        }
    }
}
