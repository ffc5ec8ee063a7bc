/*
 * Turns an integer view-model value into a progress-bar position, using a table of control points
 * set in the inspector. OnAwake builds the table, Bind finds the IProgressBar on Slider and
 * subscribes to the int property at Path, and Unbind removes that subscription. On each change, a
 * value that is a control point is shown as is, and a value between 5 and 50 is interpolated
 * linearly between its two neighbouring points.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.General.ViralityMilestone.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Gameplay.GeneralUi;
using Assets.ViewModel.Base.Gameplay.GeneralUi.ContextData;
using UnityEngine;
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Base.Common.Bindings {
    public class ViralityProgressBinding : Binding {
        public GameObject Slider;
        public List<ViralityProgressItem> Values;
        private Property<int> _targetProperty;
        private IProgressBar _slider;
        /// <summary>
        /// Maps each quantity to its bar position. The lookups in OnChange expect entries for 0 to
        /// 5, 10, 15, 25 and 50.
        /// </summary>
        private readonly Dictionary<int, float> _controlPoints = new Dictionary<int, float>();
        protected override void OnAwake() {
            base.OnAwake();
            if (Values == null || Values.Count == 0)
                return;
            // A quantity that appears twice keeps the later item's progress value.
            foreach (var item in Values) {
                if (_controlPoints.ContainsKey(item.Quantity))
                    _controlPoints[item.Quantity] = item.ProgressValue;
                else
                    _controlPoints.Add(item.Quantity, item.ProgressValue);
            }
        }
        protected override void Bind() {
            if (Slider == null)
                return;
            _slider = Slider.GetComponent<IProgressBar>();
            _targetProperty = FindProperty<int>(Path);
            // With no property found, nothing is subscribed and the bar keeps its value.
            if (_targetProperty == null)
                return;            
            _targetProperty.OnChange += OnChange;
        }
        protected override void Unbind() {
            if (_targetProperty != null)
                _targetProperty.OnChange -= OnChange;
        }
        protected override void OnChange() {
            base.OnChange();
            if (_targetProperty == null || _slider == null)
                return;
            // The cases listed are the control quantities, which are looked up directly. Every
            // other value falls to the default branch.
            switch (_targetProperty.Value) {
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
                    _slider.Value = _controlPoints[_targetProperty.Value];
                    break;
                default:
                    // Each branch scales the offset from the lower point by the gap between
                    // points. For example, 7 with points 5→0.2 and 10→0.4 gives (2 × 0.2) / 5 +
                    // 0.2 = 0.28. The sum is computed in float, so no integer truncation happens.
                    if (_targetProperty.Value > 5 && _targetProperty.Value < 10)
                        _slider.Value = ((_targetProperty.Value - 5) * (_controlPoints[10] - _controlPoints[5])) / 5 + _controlPoints[5];
                    else if (_targetProperty.Value > 10 && _targetProperty.Value < 15)
                        _slider.Value = ((_targetProperty.Value - 10) * (_controlPoints[15] - _controlPoints[10])) / 5 + _controlPoints[10];
                    else if (_targetProperty.Value > 15 && _targetProperty.Value < 25)
                        _slider.Value = ((_targetProperty.Value - 15) * (_controlPoints[25] - _controlPoints[15])) / 10 + _controlPoints[15];
                    else if (_targetProperty.Value > 25 && _targetProperty.Value < 50)
                        _slider.Value = ((_targetProperty.Value - 25) * (_controlPoints[50] - _controlPoints[25])) / 25 + _controlPoints[25];
                    // A value below 0 or above 50 matches no range, so the bar stays where it was.
                    break;
            }
        }
    }
}
