/*
 * Resizes the layout widget to the bounding box of its children plus Offsets, on the axes chosen
 * by ElasticWay, then raises the reposition event.
 */
using Assets.Views.Controls.Layouts;

using UnityEngine;

namespace Assets.Views.Controls
{
    public class ElasticParent : BaseLayout2
    {
        public enum Way
        {
            Vertical,
            Horizontal,
            Both
        }

        public Way ElasticWay = Way.Both;
        public Vector2 Offsets;

        private readonly Vector3[] _corners = new Vector3[2];

        /// <summary>
        /// Each child's bottom-left corner (index 0) and top-right corner (index 2) are shifted by
        /// its local position. The first child seeds the box and later children widen it. Example:
        /// one child spanning x -50..50 and another spanning 20..120 give a width of 170 plus
        /// Offsets.x, floored. With no children, the box left from the previous call is used, which
        /// is zeros the first time.
        /// </summary>
        protected override void RepositionChildren()
        {
            var isFirst = true;
            foreach (var widget in GetChildren())
            {
                var corners = widget.localCorners;
                var pos = widget.cachedTransform.localPosition;
                if (isFirst)
                {
                    _corners[0] = corners[0] + pos;
                    _corners[1] = corners[2] + pos;
                    isFirst = false;
                }
                else
                {
                    var lc = corners[0] + pos;
                    var rc = corners[2] + pos;
                    _corners[0].x = Mathf.Min(lc.x, _corners[0].x);
                    _corners[0].y = Mathf.Min(lc.y, _corners[0].y);
                    _corners[1].x = Mathf.Max(rc.x, _corners[1].x);
                    _corners[1].y = Mathf.Max(rc.y, _corners[1].y);
                }
            }

            var delta = _corners[1] - _corners[0];

            if (ElasticWay == Way.Horizontal || ElasticWay == Way.Both)
            {
                LayoutWidget.width = Mathf.FloorToInt(delta.x + Offsets.x);
            }

            if (ElasticWay == Way.Vertical || ElasticWay == Way.Both)
            {
                LayoutWidget.height = Mathf.FloorToInt(delta.y + Offsets.y);
            }

            CallOnRepostion();
        }
    }
}
