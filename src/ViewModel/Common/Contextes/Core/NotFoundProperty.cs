namespace Assets.ViewModel.Common.Contextes.Core
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Wraps a field read by reflection on a node. GetRawValue reads the field anew on each call,
    /// and GetNestedType reports the field's declared type.
    /// </summary>
    internal class NotFoundProperty : Property
    {
        private readonly FieldInfo _field;
        private readonly object _node;

        public NotFoundProperty(FieldInfo field, object node)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            if (node == null)
                throw new ArgumentNullException("node");

            _field = field;
            _node = node;
        }

        public Property<T> Convert<T>()
        {
            // Returns null when T cannot hold the field's type. Otherwise the new property holds
            // the value read now and does not track later writes to the field.
            if (_field == null || !typeof(T).IsAssignableFrom(GetNestedType()))
                return null;

            var value = (T)GetRawValue();
            return new Property<T>(value);
        }

        public override object GetRawValue()
        {
            return _field.GetValue(_node);
        }

        public override Type GetNestedType()
        {
            return _field.FieldType;
        }
    }
}
