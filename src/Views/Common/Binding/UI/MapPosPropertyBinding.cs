/*
 * Places this object on a grid by setting its local position from a bound MapPosStruct, scaling X
 * and Y by CellSize each time the property changes.
 */
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Binding/MapPosProperty Binding")]
    public class MapPosPropertyBinding : NguiBinding
    {
        protected Property<MapPosStruct> Position;
        public int CellSize;
        
        protected override void Bind()
        {
            Position = FindProperty<MapPosStruct>(Path);

            if (Position == null) return;

            Position.OnChange += OnChange;
        }
        
        protected override void Unbind()
        {
            Unsubscribe<MapPosStruct>(ref Position);
        }

        protected override void OnChange()
        {
            // For example, X = 3, Y = -2 and CellSize = 64 give (192, -128, 0). Z is always 0, and
            // a CellSize of 0 puts every position at the origin.
            gameObject.transform.localPosition = new Vector3(Position.Value.X * CellSize, Position.Value.Y * CellSize);
            base.OnChange();
        }
    }
}
