/*
 * Extends ScaleModifier so that size changes of extra widgets also trigger a refresh, and applies
 * the computed scale to each of those widgets as well as to the target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Модификатор для зависимого от состояний виджетов.
    /// </summary>
    public class MultiScaleModifier : ScaleModifier
    {
        /// <summary>
        /// Зависимые виджеты.
        /// </summary>
        public List<UIRect> DependentWidgets;

        protected override void Subscribe()
        {
            base.Subscribe();
            foreach (var widget in DependentWidgets.Where(widget=> widget != null))
            {
                widget.OnSizeChanged += Refresh;
            }
        }

        protected override void Refresh()
        {
            base.Refresh();
            foreach (var widget in DependentWidgets.Where(widget => widget != null))
            {
                // Null entries are skipped, and z scale is set to 0, as the base class does for
                // the target.
                widget.transform.localScale = new Vector3(ScaleValue, ScaleValue, 0);
            }
        }
    }
}
