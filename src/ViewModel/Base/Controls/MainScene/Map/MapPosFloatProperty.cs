using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    /// <summary>
    /// A bindable float map position that is set from an integer MapPos and read back as integer
    /// positions.
    /// </summary>
    public class MapPosFloatProperty : Property<MapPosStructFloat>
    {
        public bool Set(MapPos value)
        {
            // A null position is stored as a parameterless MapPosStructFloat.
            return value == null 
                ? Set(new MapPosStructFloat())
                : Set(new MapPosStructFloat(value.X, value.Y));
        }

        public override bool IsValueDifferent(MapPosStructFloat value)
        {
            // Exact float comparison of both coordinates.
            return Value.X != value.X || Value.Y != value.Y;
        }

        public MapPos GetPos()
        {
            // The int cast truncates toward zero: 3.7 gives 3 and -1.5 gives -1.
            return new MapPos { X = (int)Value.X, Y = (int)Value.Y };
        }

        public MapPosStruct GetPosStruct()
        {
            return new MapPosStruct { X = (int)Value.X, Y = (int)Value.Y };
        }
    }
}
