/*
 * Press input contract with click and long-press events, a sound clip for each, and a flag to
 * enable each.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    public interface IPressHandler
    {
        event Action Clicked;

        event Action LongPressed;

        AudioClip ClickSound { get; set; }

        AudioClip LongPressSound { get; set; }

        bool ClickEnabled { get; set; }

        bool LongPressEnabled { get; set; }
    }
}
