using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    /// <summary>
    /// A cell of the global map, by value.
    /// </summary>
    public struct MapPosStruct
    {
        public int X;
        public int Y;

        public MapPosStruct(int x, int y)
        {
            X = x;
            Y = y;
        }

        public MapPosStruct(MapPos pos)
        {
            X = pos.X;
            Y = pos.Y;
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static MapPosStruct operator +(MapPosStruct a, MapPosStruct b)
        {
            return new MapPosStruct(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Scales both coordinates and drops the fraction, staying on whole cells.
        /// </summary>
        public static MapPosStruct operator /(MapPosStruct a, float divisor)
        {
            return new MapPosStruct((int)(a.X / divisor), (int)(a.Y / divisor));
        }
    }

    /// <summary>
    /// A point of the global map between cells, such as a unit on its way.
    /// </summary>
    public struct MapPosStructFloat
    {
        public float X;
        public float Y;

        public MapPosStructFloat(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A block of map cells from (X1, Y1) up to, not including, (X2, Y2).
    /// </summary>
    public struct MapRectStruct
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;

        public int Width
        {
            get { return X2 - X1; }
        }

        public int Height
        {
            get { return Y2 - Y1; }
        }

        public int Square()
        {
            return Width * Height;
        }

        public bool Contains(MapPosStruct pos)
        {
            return pos.X >= X1 && pos.X < X2 && pos.Y >= Y1 && pos.Y < Y2;
        }

        public bool Contains(MapRectStruct other)
        {
            return other.X1 >= X1 && other.X2 <= X2 && other.Y1 >= Y1 && other.Y2 <= Y2;
        }

        public bool Intersects(MapRectStruct other)
        {
            return other.X1 < X2 && other.X2 > X1 && other.Y1 < Y2 && other.Y2 > Y1;
        }

        /// <summary>
        /// The rect grown by count cells on every side.
        /// </summary>
        public static MapRectStruct AddArea(MapRectStruct rect, int count)
        {
            return new MapRectStruct { X1 = rect.X1 - count, Y1 = rect.Y1 - count, X2 = rect.X2 + count, Y2 = rect.Y2 + count };
        }
    }
}
