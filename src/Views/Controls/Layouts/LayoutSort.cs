using System;
using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
    /// <summary>
    /// Put beside a layout, gives the order in which the layout places its child widgets.
    /// </summary>
    public abstract class LayoutSort : MonoBehaviour
    {
        public abstract Comparison<UIWidget> SortFunction { get; }
    }
}
