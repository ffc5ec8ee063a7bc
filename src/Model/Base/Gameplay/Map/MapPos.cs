/*
 * Mutable integer map-cell coordinate, serialized under JSON keys x and y. It has value equality
 * by coordinates and can also be compared with MapPosStruct by the same coordinates.
 */
using System;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapPos
    {
        [JsonAttribute("x")]
        public int X;

        [JsonAttribute("y")]
        public int Y;

        public MapPos() { }

        public MapPos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so an instance of a subclass never equals a MapPos
            // here.
            if (obj.GetType() != typeof(MapPos))
            {
                return false;
            }
            return Equals((MapPos)obj);
        }

        public bool Equals(MapPos other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other.X == X && other.Y == Y;
        }

        public bool Equals(MapPosStruct other)
        {
            return other.X == X && other.Y == Y;
        }

        /// <summary>
        /// The hash is built from the mutable X and Y, so a position must not change while it is
        /// stored in a hash set or used as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return (X * 397) ^ Y;
        }

        /// <summary>Straight-line distance in map cells.</summary>
        public double GetDistance(MapPos other)
        {
            // Example: (0,0) to (3,4) gives sqrt(9 + 16) = 5.
            double a = other.X - X;
            double b = other.Y - Y;
            return Math.Sqrt(a * a + b * b);
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static bool operator ==(MapPos first, MapPosStruct second)
        {
            // A null MapPos never equals a struct, so != returns true for it.
            return (first != null) && first.Equals(second);
        }

        public static bool operator !=(MapPos first, MapPosStruct second)
        {
            return !(first == second);
        }
    }
}
