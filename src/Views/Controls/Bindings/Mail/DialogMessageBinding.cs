/*
 * Lays out one dialog bubble, with Path bound to a boolean author flag and Text to the message
 * string. Each change of the text aligns the layout widget right for the author and left
 * otherwise. It then sets the bubble width to 45% or 75% of the layout width, depending on whether
 * the text is shorter than 50 characters. Finally it writes the text to the label and sizes every
 * anchor target to the bubble plus a fixed margin. A change of the author flag alone does not
 * trigger this.
 */
using System;
using System.Collections.Generic;

using Assets.Views.Common.Binding.Core;

using UnityEngine;

namespace Assets.Views.Controls.Bindings.Mail
{
    [Serializable]
    [AddComponentMenu("Braredex/Mail/Dialog Message Binding")]
    public class DialogMessageBinding : Views.Common.Binding.Core.NguiBinding
    {
        private const int MinTextLenght = 50;

        private const int WidthOffset = 24;
        private const int HeightOffset = 24;
        private const double MinWidthMultiplier = 0.45;
        private const double MaxWidthMultiplier = 0.75;

        public BindingPath Text;
        
        public UILabel Label;

        public UIWidget LayoutWidget;
        public UIWidget TargetWidget;

        public List<UIWidget> UpdateAnchorTargets;

        private ViewModel.Common.Contextes.Core.Property<bool> _isAuthor;
        private ViewModel.Common.Contextes.Core.Property<string> _text;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            
            RegisterPath(ref Text);
        }

        protected override void Bind()
        {
            // Without these three widgets nothing is subscribed, so the bubble never resizes.
            if (LayoutWidget == null || TargetWidget == null || Label == null)
            {
                Debug.LogWarning("Missing some property for DialogMessageBinding!");

                return;
            }

            _isAuthor = FindProperty<bool>(Path);
            _text = FindProperty<string>(Text);

            if (_text != null)
            {
                _text.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            if (_text != null)
            {
                _text.OnChange -= OnChange;
            }
        }

        protected override void OnChange()
        {
            ResetSize();

            base.OnChange();
        }

        void ResetSize()
        {
            if (_isAuthor == null || _text == null || string.IsNullOrEmpty(_text.Value) || Label == null)
            {
                return;
            }

            var baseWidth = LayoutWidget.width;
            LayoutWidget.pivot = _isAuthor.Value ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

            // Example: with a layout width of 400, a 30-character text gives a width of 180 and a
            // 60-character text gives 300; the height is left unchanged.
            if (_text.Value.Length < MinTextLenght)
            {
                TargetWidget.SetDimensions((int)Math.Round(baseWidth * MinWidthMultiplier), TargetWidget.height);
            }
            else
            {
               TargetWidget.SetDimensions((int)Math.Round(baseWidth * MaxWidthMultiplier), TargetWidget.height); 
            }

            if (Label != null)
            {
                Label.text = _text.Value;
            }

            UpdateSprites();
        }

        private void UpdateSprites()
        {
            foreach (var updateAnchorTarget in UpdateAnchorTargets)
            {
                // Each target gets the bubble size plus 24 on both axes, e.g. a 180 by 40 bubble
                // gives 204 by 64.
                var newW = TargetWidget.width + WidthOffset;
                var newH = TargetWidget.height + HeightOffset;

                updateAnchorTarget.SetDimensions(newW, newH);
            }
        }
    }
}
