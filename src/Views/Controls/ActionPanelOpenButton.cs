using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// The button that opens and closes the action panel: a click is handed to OnButtonClick, and
    /// the arrow turns to show whether the panel is open (at once: nothing is animated here).
    /// </summary>
    [AddComponentMenu("Braredex/UI/Controls/Action Panel Open Button")]
    public class ActionPanelOpenButton : MonoBehaviour
    {
        public Transform Arrow;
        public float OpenedAngle = 180f;

        public event Action OnButtonClick;

        public bool IsOpened { get; private set; }

        protected void OnClick()
        {
            if (OnButtonClick != null)
                OnButtonClick();
        }

        public void SetIsOpened(bool opened, bool instantly)
        {
            IsOpened = opened;
            if (Arrow == null)
                return;
            Arrow.localRotation = Quaternion.Euler(0f, 0f, opened ? OpenedAngle : 0f);
        }
    }
}
