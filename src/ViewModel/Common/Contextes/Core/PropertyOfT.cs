using System;
using System.Collections.Generic;

namespace Assets.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Observable value: Set stores the value and notifies the bindings only when
    /// IsValueDifferent says it changed.
    /// </summary>
    public class Property<T> : ReadProperty<T>
    {
        private T _value;

        public Property()
        {
        }

        public Property(T value)
        {
            _value = value;
        }

        public override T Value
        {
            get { return _value; }
        }

        /// <summary>
        /// The value, under the names the newer contexts and views read it by.
        /// </summary>
        public T Get()
        {
            return _value;
        }

        public T Read()
        {
            return _value;
        }

        public T ReadValue()
        {
            return _value;
        }

        public virtual bool IsValueDifferent(T value)
        {
            return !EqualityComparer<T>.Default.Equals(_value, value);
        }

        public virtual bool Set(T value)
        {
            if (!IsValueDifferent(value))
                return false;

            _value = value;
            OnValueChanged();
            return true;
        }

        public override object GetRawValue()
        {
            return _value;
        }

        public override Type GetNestedType()
        {
            return typeof(T);
        }

        public static implicit operator T(Property<T> property)
        {
            return property.Value;
        }
    }
}
