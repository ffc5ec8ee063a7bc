/*
 * Press handler that also raises Vector2 drag events and can turn dragging on or off.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    public interface IDragHandler:IPressHandler
    {
        event Action<Vector2> Draged;

        bool DragEnabled { get; set; }
    }
}
