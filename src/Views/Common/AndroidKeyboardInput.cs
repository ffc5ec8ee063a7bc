/*
 * Tappable text field that edits its text through the native Android keyboard and copies the
 * result into an optional UILabel, telling subscribers when the text changes and which button
 * ended the edit.
 */
using System;
using UnityEngine;

namespace Assets.Views.Common
{
    public class AndroidKeyboardInput : MonoBehaviour, IAndroidInputListener
    {
        public UILabel Label;

        private string _text;

        public event Action OnChange;
        public event Action<AndroidInputButton> OnButtonClick;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Label)
                    Label.text = value;
            }
        }

        protected void Reset()
        {
            // Editor reset hook that picks up a UILabel on the same object when none is assigned.
            if(!Label)
                Label = GetComponent<UILabel>();
        }

        public void OnClick()
        {
            Open();
        }

        public void Open()
        {
            // The label's current text, when there is one, becomes the starting text.
            if (Label)
            {
                _text = Label.text;
            }
            AndroidInputManager.Open(this, _text, AndroidInputButton.Ok, AndroidInputType.MultiLine);
        }

        public void OnRecieve(AndroidInputButton button, string str)
        {
            // The new text is stored without the setter, so only the switch below updates the
            // label; OnChange fires only when the text differs, while OnButtonClick always fires.
            var wasChanged = Text != str;
            _text = str;
            if (OnChange != null && wasChanged)
                OnChange();
            if (OnButtonClick != null)
                OnButtonClick(button);
            if (!Label)
                return;
            switch (button)
            {
                case AndroidInputButton.Ok:
                    Label.text = str;
                    break;
                case AndroidInputButton.Cancel:
                    Label.text = str;
                    break;
                // Copy leaves the label unchanged even though the stored text has already been
                // replaced.
                case AndroidInputButton.Copy:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("button");
            }
        }
    }
}
