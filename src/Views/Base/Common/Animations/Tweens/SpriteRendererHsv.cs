using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.Tweens
{
	/// <summary>
	/// Tween the renderer color.
	/// </summary>

    public class SpriteRendererHsv : UITweener
    {
        private RendererHsvControl _control;
        private bool _checked;

        /// <summary>
        /// Components are hue, saturation and value; the default keeps the hue and leaves
        /// saturation and value at 1.
        /// </summary>
        public Vector3 from = new Vector3(0f, 1f, 1f);
        public Vector3 to = new Vector3(0f, 1f, 1f);

        /// <summary>
        /// The control component is fetched or added on first access, so these accessors work even
        /// before Start.
        /// </summary>
        public Vector3 Value
        {
            get
            {
                CheckParameters();
                return _control.CurrentHsv;
            }
            set
            {
                CheckParameters();
                _control.SetHsv(value);
            }
        }

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // Interpolates each component linearly, so the hue does not wrap around the shortest
            // way.
            Value = Vector3.Lerp(from, to, factor);
        }

        private void CheckParameters()
        {
            if (_checked)
                return;

            _control = gameObject.GetOrAddComponent<RendererHsvControl>();
            _checked = true;
        }
        /// <summary>
        /// Set the 'from' value.
        /// </summary>

        public override void SetStartToCurrentValue() { from = Value; }

        /// <summary>
        /// Set the 'to' value.
        /// </summary>

        public override void SetEndToCurrentValue() { to = Value; }

        /// <summary>
        /// Assume the value of 'from' value on the tweened object.
        /// </summary>

        [ContextMenu("Assume value of 'From'")]
        protected void SetCurrentValueToStart() { Value = from; }

        /// <summary>
        /// Assume the value of 'to' value on the tweened object.
        /// </summary>

        [ContextMenu("Assume value of 'To'")]
        protected void SetCurrentValueToEnd() { Value = to; }
    }
}
