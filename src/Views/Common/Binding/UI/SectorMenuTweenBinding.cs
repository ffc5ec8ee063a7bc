/*
 * Slides this object left, right or back to its start with a TweenPosition, driven by a bound int.
 * Bind records Tween's current value as the start position, and each change picks a target from
 * the value. When the object is re-enabled after binding, OnEnabled snaps it back to the start
 * with a zero-length tween.
 */
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    public class SectorMenuTweenBinding : NguiBinding
    {
        /// <summary>
        /// This is the absolute x of the side positions, not an offset from the start. With a start
        /// of (35, 10, 0), the targets are (220, 10, 0) and (-220, 10, 0).
        /// </summary>
        private const int HorizontalShift = 220; 
        private const float Duration = 0.4f;
        
        public TweenPosition Tween;
        
        protected Property<int> TweenDirectionIndex;
        
        private Vector3 _initPosition, _leftPosition, _rightPosition;
        private bool _initPosSet;

        protected override void OnEnabled()
        {
            if (_initPosSet)
            {
                TweenPosition.Begin(gameObject, 0f, _initPosition);    
            }
        }

        protected override void Bind()
        {
            // _initPosSet tells OnEnabled that the start position is valid; Unbind clears it
            // again, so OnEnabled never snaps to a position from an earlier binding.
            _initPosition = Tween.value;
            _leftPosition = _initPosition;
            _rightPosition = _initPosition;

            _initPosSet = true;

            TweenDirectionIndex = FindProperty<int>(Path);
            if (TweenDirectionIndex != null)
            {
                TweenDirectionIndex.OnChange += OnChange;
            }
        }
        
        protected override void Unbind()
        {
            _initPosSet = false;

            Unsubscribe(ref TweenDirectionIndex);
        }
        
        protected override void OnChange()
        {
            // A value of 0 is ignored, and so is any change while the object is inactive. Values
            // other than 1 to 3 reach the switch and start no tween, but still call base.OnChange.
            if (!gameObject.activeSelf || (int)TweenDirectionIndex == 0) return;
            
            if (TweenDirectionIndex == null) return;

            _leftPosition.x = -HorizontalShift;
            _rightPosition.x = HorizontalShift;
            // 1 moves right, 2 returns to the start and 3 moves left, each over Duration (0.4).
            switch (TweenDirectionIndex.Value)
            {
                case 1:
                    TweenPosition.Begin(gameObject, Duration, _rightPosition);
                    break;
                case 2:
                    TweenPosition.Begin(gameObject, Duration, _initPosition);
                    break;
                case 3:
                    TweenPosition.Begin(gameObject, Duration, _leftPosition);
                    break;
            }

            base.OnChange();
        }
    }
}
