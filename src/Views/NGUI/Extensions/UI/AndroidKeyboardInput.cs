/*
 * Connects a UI text field to a native Android keyboard. Open copies the label text, hands it and
 * this listener to AndroidInputManager, and marks the keyboard as shown with the size the manager
 * reports. The manager then calls OnRecieve with the pressed button and text, and
 * OnKeyboardSizeChange when the keyboard height changes. Other components receive size updates,
 * text changes and button presses through the three events.
 */
using System;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;
using Assets.Views.Common;

namespace Assets.Views.NGUI.Extensions.UI
{
    public class AndroidKeyboardInput : MonoBehaviour, IAndroidInputListener
    {
        public event Action<int> OnKeyboardSizeChanged;
        public event Action OnChange;
        public event Action<AndroidInputButton> OnButtonClick;

        private string _text;
        public UIText Label;

        public StyleType Style;

        public bool IsShown { get; set; }
        public int OffsetY { get; private set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Label)
                {   
                    // The label is optional; without one the text is kept only in _text.
                    Label.text = value;
                }
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so a UIText on the
        /// same object becomes the default label.
        /// </summary>
        protected void Reset()
        {
            if (!Label)
            {
                Label = GetComponent<UIText>();
            }
        }


        public void OnClick()
        {
            Open();
        }

        public void Open()
        {
            if (Label)
            {
                _text = Label.text;
            }

            AndroidInputManager.Open(this, _text, AndroidInputButton.Ok, AndroidInputType.MultiLine, Style);
            OnOpen(AndroidInputManager.KeyboardSize);
        }

        public void OnRecieve(AndroidInputButton button, string str)
        {
            // Compared before Text is updated, so a Change button can raise OnChange while Text
            // stays the same.
            var textChanged = Text != str;

            switch (button)
            {
                case AndroidInputButton.Ok:
                    Text = str;
                    IsShown = false;
                    // IsShown is already false here, so OffsetY keeps its last value and listeners
                    // receive that last keyboard height.
                    OnKeyboardSizeChange(OffsetY);
                    break;
                case AndroidInputButton.Cancel:
                    Text = str;
                    IsShown = false;
                    OnKeyboardSizeChange(OffsetY);
                    break;
                case AndroidInputButton.Change:
                    break;
                default:
                    // An unknown button throws before either event is raised.
                    throw new ArgumentOutOfRangeException("button");
            }

            if ((OnChange != null) && textChanged)
            {
                OnChange();
            }

            if (OnButtonClick != null)
            {
                OnButtonClick(button);
            }
        }

        private void OnOpen(int size)
        {
            IsShown = true;
            OnKeyboardSizeChange(size);
        }

        public void OnKeyboardSizeChange(int size)
        {
            // While the keyboard is hidden, sizes are only passed on; OffsetY keeps the last
            // height seen while it was shown.
            if (IsShown)
            {
                OffsetY = size;
            }

            if (OnKeyboardSizeChanged != null)
            {
                OnKeyboardSizeChanged(size);
            }
        }
    }
}
