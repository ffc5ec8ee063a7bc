/*
 * Base for bindings that choose one entry from the serialized Values list by a view-model
 * property. Bind accepts the property at Path if it is an int or a bool, trying int first.
 * OnChange maps the value to an index, passes the chosen entry to SetNewValue and then runs the
 * base change handling.
 */
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public abstract class MultiValueBinding<TValue> : NguiBinding
    {
        public int OutOfRangeCaseIndex;
        public List<TValue> Values;

        protected ViewModel.Common.Contextes.Core.Property<int> IndexProperty;
        protected ViewModel.Common.Contextes.Core.Property<bool> ToggleProperty;

        protected override void Bind()
        {
            var property = FindProperty(Path);

            if (property == null)
            {
                return;
            }

            // When the property is neither type, no handler is attached and the binding does
            // nothing.
            if (!PropertiesHelper.TryGetProperty(property, out IndexProperty)
                && !PropertiesHelper.TryGetProperty(property, out ToggleProperty))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref IndexProperty);
            this.Unsubscribe(ref ToggleProperty);
        }

        protected override void OnChange()
        {
            if ((IndexProperty == null && ToggleProperty == null) || Values == null)
            {
                return;
            }

            int i;
            if (IndexProperty != null)
            {
                i = IndexProperty.Value;
                // Out-of-range values fall back to OutOfRangeCaseIndex, and an exception is thrown
                // if that is out of range too. With three Values, value 7 and OutOfRangeCaseIndex
                // 0, Values[0] is used.
                if (i < 0 || i >= Values.Count)
                    i = OutOfRangeCaseIndex;

                if (i < 0 || i >= Values.Count)
                    throw new IndexOutOfRangeException(String.Format("IndexProperty is out of range! [value={0}] [count={1}]", i, Values.Count));
            }
            else if (ToggleProperty != null)
            {
                // False selects Values[0] and true selects Values[1], so a bool property needs at
                // least two Values.
                i = ToggleProperty.Value ? 1 : 0;
                if (i < 0 || i > 1)
                    i = 1;

                if (i < 0 || i > 1)
                    throw new IndexOutOfRangeException(String.Format("ToggleProperty is out of range! [value={0}] [count={1}]", i, Values.Count));
            }
            else
                throw new NullReferenceException("IndexProperty and ToggleProperty are nulls");

            SetNewValue(Values[i]);
            BaseOnChange();
        }

        protected abstract void SetNewValue(TValue value);
    }
}
