/*
 * Bind subscribes to the property at Path. On each change ToText turns the raw value into text,
 * ApplyNewValue writes it to the UILabel, and then the base OnChange runs.
 */
using System;
using System.Globalization;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Common.Binding.UI.Text
{
    /// <summary>
    /// Shows the property at Path as text on this object's UILabel. A non-empty Format is applied
    /// with the value as {0}; an empty text is left unformatted unless ApplyFormatForEmptyStrings.
    /// </summary>
    public class NguiTextBinding : NguiBinding
    {
        public string Format;

        private Property _property;
        private UILabel _label;

        protected virtual bool ApplyFormatForEmptyStrings
        {
            get { return false; }
        }

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property != null)
                _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void OnChange()
        {
            if (_property != null)
                ApplyNewValue(ToText(_property.GetRawValue()));
            base.OnChange();
        }

        private string ToText(object value)
        {
            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            // With Format "{0} pts" and value 5, text is "5" and the result is "5 pts". A null
            // value gives empty text, which is returned as it is unless
            // ApplyFormatForEmptyStrings.
            if (string.IsNullOrEmpty(Format) || (text.Length == 0 && !ApplyFormatForEmptyStrings))
                return text;
            // The raw value is formatted, not the text, so a format such as {0:N2} still acts on
            // the number.
            return string.Format(Format, value);
        }

        protected virtual void ApplyNewValue(string newValue)
        {
            // The label is kept once it is found; while none is on the object, each call looks
            // again.
            if (_label == null)
                _label = GetComponent<UILabel>();
            if (_label != null)
                _label.text = newValue;
        }
    }
}
