/*
 * Greys out a widget tree while a bound bool is true and restores it when the bool is false.
 * ApplyNewValue passes the value as isDisabled to SetChildrenHsv, which toggles this object's
 * BoxCollider and then calls SetHsv on Object and on each UIWidget found beneath it. SetHsv saves
 * a label's colour or a widget's Hsv in a dictionary before changing it, and reads that saved
 * value back when re-enabling. A disable must therefore come before an enable for anything to be
 * restored.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Disable Widget Recursively")]
    public class DisableWidgetRecursively : NguiBooleanBinding
    {
        public GameObject Object;
        public float Duration = 0.1f;
        public Vector3 DisabledHsv = new Vector3(0, 0, 1);
        public Vector3 EnabledHsv = new Vector3(0, 1, 1);
        public Color DisabledLableColor = new Color(0, 0, 0);

        /// <summary>
        /// Saved label colours; refilled on every disable and replaced with an empty dictionary
        /// after each enable.
        /// </summary>
        private Dictionary<UILabel, Color> _lableColors = new Dictionary<UILabel, Color>();
        /// <summary>
        /// Saved widget Hsv values; never cleared, so entries stay across cycles until a later
        /// disable overwrites them.
        /// </summary>
        private readonly Dictionary<UIWidget, Vector3> _widgetColors = new Dictionary<UIWidget, Vector3>();

        #region Overrides of NguiBooleanBinding

        protected override void OnAwake()
        {
            base.OnAwake();

            if (Object == null)
            {
                throw new InvalidOperationException("DisableWidgetRecursively: Widget should be set! (nothing to disable)");
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // True here means disabled.
            SetChildrenHsv(newValue);
        }
        #endregion

        private void SetChildrenHsv(bool isDisabled)
        {
            BoxCollider boxColider = gameObject.GetComponent<BoxCollider>();

            if (boxColider != null)
            {
                boxColider.enabled = !isDisabled;
            }

            SetHsv(Object, isDisabled);

            // GetComponentsInChildren also returns a UIWidget on Object itself and skips inactive
            // children.
            foreach (UIWidget uiWidget in Object.GetComponentsInChildren<UIWidget>())
            {
                SetHsv(uiWidget.gameObject, isDisabled);
            }
            
            if (!isDisabled)
            {
                _lableColors = new Dictionary<UILabel, Color>();
            }
        }

        private void SetHsv(GameObject obj, bool isDisabled)
        {
            BoxCollider collider = obj.GetComponent<BoxCollider>();
            if (collider != null)
            {
                collider.enabled = !isDisabled;
            }

            UILabel lable = obj.GetComponent<UILabel>();
            if (lable != null)
            {
                // Every disable saves the current label colour, replacing any earlier entry.
                if (isDisabled)
                {
                    if (_lableColors.ContainsKey(lable))
                    {
                        _lableColors[lable] = lable.color;
                    }
                    else
                    {
                        _lableColors.Add(lable, lable.color);
                    }
                }

                // Labels with no saved colour are left alone on enable. Labels that are currently
                // pure black are not recoloured when disabling.
                if (!isDisabled ? !_lableColors.ContainsKey(lable) : lable.color == Color.black)
                    return;

                Color color = !isDisabled ? _lableColors[lable] : DisabledLableColor;
                lable.color = color;
            }
            else
            {
                UIWidget widget = obj.GetComponent<UIWidget>();

                if (widget == null)
                {
                    return;
                }

                // The current Hsv is saved only when it differs from DisabledHsv, so disabling a
                // widget that is already grey keeps its earlier saved value instead of storing the
                // grey one.
                if (isDisabled && widget.Hsv != DisabledHsv)
                {
                    if (_widgetColors.ContainsKey(widget))
                    {
                        _widgetColors[widget] = widget.Hsv;
                    }
                    else
                    {
                        _widgetColors.Add(widget, widget.Hsv);
                    }
                }

                // Widgets never saved are left alone on enable. Otherwise the widget is tweened
                // over Duration (0.1 by default) to the saved Hsv or to DisabledHsv.
                if (!isDisabled && !_widgetColors.ContainsKey(widget))
                {
                    return;
                }
                var color = !isDisabled ? _widgetColors[widget] : DisabledHsv;
                TweenHsv.Begin(obj, Duration, color);
            }
        }
    }
}
