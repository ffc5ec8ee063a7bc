using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls.Layouts.Virtual.LayoutEngines
{
    /// <summary>
    /// Keeps laid out only a window of a long list, the controls for indexes IndexStart..IndexEnd,
    /// enough to fill the view plus the provider's extra items, and moves that window as the
    /// content scrolls. Height is the height of the window's controls.
    /// </summary>
    public abstract class LayoutBase<T> where T : class
    {
        protected readonly List<T> Controls = new List<T>();

        public IControlProvider<T> Provider;
        public float DesiredWidth;
        public float DesiredHeight;
        public ControlsFillType FillType;

        public int IndexStart { get; private set; }

        public int IndexEnd
        {
            get { return IndexStart + Controls.Count - 1; }
        }

        public float Height { get; protected set; }

        /// <summary>
        /// Places the controls in their order; sets Height.
        /// </summary>
        protected abstract void Reposition();

        /// <summary>
        /// True when the content moved so that items of higher indexes come into view.
        /// </summary>
        public abstract bool IsOffsetFromStartToEnd(Vector3 offset);

        public void Clear()
        {
            foreach (var control in Controls)
                Provider.RemoveControl(control);
            Controls.Clear();
            IndexStart = 0;
            Height = 0;
        }

        /// <summary>
        /// Lays out from index first on, then adds earlier items while the view is not filled.
        /// </summary>
        public void StartLayout(int first)
        {
            Clear();
            IndexStart = Mathf.Max(0, first);
            while (Filled() < DesiredHeight + ExtraHeight() && Append())
            {
            }
            if (Controls.Count == 0)
            {
                IndexStart = 0;
                Append();
            }
            while (Filled() < DesiredHeight && Prepend())
            {
            }
            Reposition();
        }

        /// <summary>
        /// Moves the window after the content moved by offset and returns how far to shift the
        /// content so the controls that stay laid out keep their place on screen.
        /// </summary>
        public Vector2 OnContentMoved(Vector3 offset)
        {
            if (Controls.Count == 0)
                return Vector2.zero;
            var toEnd = IsOffsetFromStartToEnd(offset);
            var extra = Provider.GetAmountOfExtraItems();
            var anchor = toEnd ? Controls[Controls.Count - 1] : Controls[0];
            var before = Provider.GetControlPosition(anchor);

            if (toEnd)
            {
                while (Hidden(false) < extra && Append())
                    Reposition();
                while (Hidden(true) > extra)
                    RemoveFirst();
            }
            else
            {
                while (Hidden(true) < extra && Prepend())
                    Reposition();
                while (Hidden(false) > extra)
                    RemoveLast();
            }
            Reposition();
            if (!Controls.Contains(anchor))
                return Vector2.zero;
            var after = Provider.GetControlPosition(anchor);
            return new Vector2(before.x - after.x, before.y - after.y);
        }

        /// <summary>
        /// Re-places the controls after one changed size by delta; returns the shift of the
        /// content's top.
        /// </summary>
        public Vector2 OnItemSizeChanged(T item, Vector2 delta)
        {
            Reposition();
            return new Vector2(0, delta.y);
        }

        protected float Filled()
        {
            var sum = 0f;
            foreach (var control in Controls)
                sum += Provider.GetControlSize(control).y;
            return sum;
        }

        private float ExtraHeight()
        {
            if (Controls.Count == 0)
                return 0;
            return Provider.GetAmountOfExtraItems() * Filled() / Controls.Count;
        }

        /// <summary>
        /// The number of controls at the start (or the end) of the window that are out of view.
        /// </summary>
        private int Hidden(bool atStart)
        {
            var count = 0;
            for (var i = 0; i < Controls.Count; i++)
            {
                var control = Controls[atStart ? i : Controls.Count - 1 - i];
                if (Provider.IsControlVisible(control))
                    break;
                count++;
            }
            return count;
        }

        private bool Append()
        {
            var control = Provider.AddControl(IndexEnd + 1);
            if (control == null)
                return false;
            Controls.Add(control);
            return true;
        }

        private bool Prepend()
        {
            if (IndexStart == 0)
                return false;
            var control = Provider.AddControl(IndexStart - 1);
            if (control == null)
                return false;
            Controls.Insert(0, control);
            IndexStart--;
            return true;
        }

        private void RemoveFirst()
        {
            Provider.RemoveControl(Controls[0]);
            Controls.RemoveAt(0);
            IndexStart++;
        }

        private void RemoveLast()
        {
            Provider.RemoveControl(Controls[Controls.Count - 1]);
            Controls.RemoveAt(Controls.Count - 1);
        }
    }
}
