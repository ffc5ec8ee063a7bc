/*
 * Sizes a chat message's container to fit its text. Whenever the bound text is applied or the
 * binding is made, the container height becomes the taller of the message and name labels plus
 * YGap, and its width is kept. The labels are looked up once in OnAwake. If any of the four
 * objects is unassigned, they stay null and resizing is skipped.
 */
using System;

using Assets.Views.Common.Binding.UI.Text;
using Label = UILabel;

using UnityEngine;

namespace Assets.Views.Controls.Bindings.Mail
{
    [Serializable]
    [AddComponentMenu("Braredex/Mail/Chat Message Binding")]
    public class ChatMessageBinding : NguiTextBinding
    {
        public GameObject MessageContainer;
        public GameObject MessageLabel;
        public GameObject NameLabel;
        public GameObject TimeLabel;

        public int YGap = 10;

        public int LabelMinHorizontalSize = 100;
        public int LabelMaxHorizontalSize = 200;

        UILabel _uiMessageLabel;
        UIWidget _uiMessageContainer;
        Label _uiNameLabel;
        Label _uiTimeLabel;

        bool _updateAnchors;
        
        protected override void OnAwake()
        {
            base.OnAwake();
            
            if (MessageContainer == null
                || MessageLabel == null
                || NameLabel == null
                || TimeLabel == null)
            {
                return;
            }

            // The message label is the UILabel on this binding's own GameObject, not the one on
            // MessageLabel.
            _uiMessageLabel = GetComponent<UILabel>();
            _uiMessageContainer = MessageContainer.GetComponent<UIWidget>();
            _uiNameLabel = NameLabel.GetComponent<Label>();
            _uiTimeLabel = TimeLabel.GetComponent<Label>();
            
            // The message and name labels grow downward at a fixed width, so their heights follow
            // the text; the time label sizes freely.
            _uiMessageLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
            _uiNameLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
            _uiTimeLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
        }

        protected override void ApplyNewValue(string newValue)
        {
            base.ApplyNewValue(newValue);

            ResetSize();
        }

        protected override void Bind()
        {
            base.Bind();

            ResetSize();
        }

        void ResetSize()
        {
            if (_uiMessageLabel == null
                || _uiMessageContainer == null
                || _uiNameLabel == null)
            {
                return;
            }

            // update Anchors only ONCE when message Added to Widget
            if ( _updateAnchors == false )
            {
                _uiMessageLabel.UpdateAnchors();
                _updateAnchors = true;
            }

            // Example: a message label 40 high, a name label 20 high and a YGap of 10 give a
            // container height of 50.
            float maxHeight = _uiMessageLabel.localSize.y < _uiNameLabel.localSize.y
                                ? _uiNameLabel.localSize.y
                                : _uiMessageLabel.localSize.y;

            _uiMessageContainer.SetDimensions(
                Mathf.FloorToInt(_uiMessageContainer.localSize.x),
                Mathf.FloorToInt(maxHeight + YGap));
        }
    }
}
