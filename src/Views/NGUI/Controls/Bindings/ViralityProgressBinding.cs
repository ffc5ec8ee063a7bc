/*
 * Drives an NGUI slider from an int property through a piecewise linear curve. The curve has fixed
 * control points from 0 to 50. A value on a control point reads its position straight from the
 * table, and a value between two points is interpolated between them. Bind and Unbind add and
 * remove the change handler on the property.
 */
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public class ViralityProgressBinding : NguiBinding
    {
        public UISlider Slider;

        /// <summary>
        /// Control points that map a property value to a slider position between 0 and 1.
        /// </summary>
        private readonly Dictionary<int, float> _controlPoints = new Dictionary<int, float>
            {
                {0, 0},
                {1, 0.04f},
                {2, 0.09f},
                {3, 0.14f},
                {4, 0.20f},
                {5, 0.25f},
                {10, 0.37f},
                {15, 0.50f},
                {25, 0.69f},
                {50, 1},
            };
        
        private Property<int> _targetProperty;
        

        /// <summary>
        /// When the slider or the property is missing, nothing is subscribed and OnChange returns
        /// early.
        /// </summary>
        protected override void Bind()
        {
            if (Slider == null)
            {
                return;
            }

            _targetProperty = FindProperty<int>(Path);
            if (_targetProperty == null)
            {
                return;
            }

            _targetProperty.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            if (_targetProperty != null)
            {
                _targetProperty.OnChange -= OnChange;
            }
        }

        protected override void OnChange()
        {
            base.OnChange();
            if (_targetProperty == null)
            {
                return;
            }

            // Values that are control points take their table value directly.
            switch (_targetProperty.Value)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 10:
                case 15:
                case 25:
                case 50:
                    Slider.value = _controlPoints[_targetProperty.Value];
                    break;
                default:
                    // Each band interpolates linearly. For 7: (7-5) * (0.37-0.25) / 5 + 0.25 =
                    // 0.298. For 20: 5 * (0.69-0.50) / 10 + 0.50 = 0.595. Values below 0 or above
                    // 50 leave the slider where it is.
                    if (_targetProperty.Value > 5 && _targetProperty.Value < 10)
                    {
                        Slider.value = (_targetProperty.Value - 5) * (_controlPoints[10] - _controlPoints[5]) / 5
                                       + _controlPoints[5];
                    }
                    else if (_targetProperty.Value > 10 && _targetProperty.Value < 15)
                    {
                        Slider.value = (_targetProperty.Value - 10) * (_controlPoints[15] - _controlPoints[10]) / 5
                                       + _controlPoints[10];
                    }
                    else if (_targetProperty.Value > 15 && _targetProperty.Value < 25)
                    {
                        Slider.value = (_targetProperty.Value - 15) * (_controlPoints[25] - _controlPoints[15]) / 10
                                       + _controlPoints[15];
                    }
                    else if (_targetProperty.Value > 25 && _targetProperty.Value < 50)
                    {
                        Slider.value = (_targetProperty.Value - 25) * (_controlPoints[50] - _controlPoints[25]) / 25
                                       + _controlPoints[25];
                    }
                    break;
            }
        }

    }
}
