/*
 * One tick of a map ruler: a widget one map cell wide at the current zoom, with a label showing
 * its coordinate value. The ruler controller sets Value, LabelVisible and scale, and reads Width
 * to space ticks.
 */
using UnityEngine;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    public class GlobalMapRulerItem : MonoBehaviour
    {
        public UIWidget Self;
        public UILabel TargetLabel;

        private int _value;
        public int Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Label text is rewritten only when the value actually changes.
                if (this._value == value)
                {
                    return;
                }
                this._value = value;
                if (this.TargetLabel != null)
                {
                    this.TargetLabel.text = this._value.ToString();
                }
            }
        }
        public bool LabelVisible
        {
            get
            {
                return this.TargetLabel.gameObject.activeSelf;
            }
            set
            {
                this.TargetLabel.gameObject.SetActive(value);
            }
        }
        public int Width
        {
            get
            {
                return this.Self.width;
            }
        }
        protected void Awake()
        {
            // Shows the value held at wake-up, 0 unless it was set earlier.
            if (this.TargetLabel != null)
            {
                this.TargetLabel.text = this._value.ToString();
            }
        }

        public void UpdateScale(float scale)
        {
            // Truncated to whole pixels, e.g. a cell of 100 at scale 3 gives 33.
            Self.width = (int)(GlobalMapUtils.CellSize / scale);
        }
    }
}
