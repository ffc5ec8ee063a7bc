/*
 * Supplies the shared matching rules used to wrap a bound Property in typed delegates.
 * TryCreateGetter and TryCreateSetter require the property's nested type to equal the requested
 * type exactly, and TryGetProperty returns the typed property itself. A NotFoundProperty is turned
 * into a typed property through its Convert method for reading, but is never used for writing.
 */
using System;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Common.Binding.Core.Helpers
{
    /// <summary>
    /// Not all classes supports auto update for all types of properties, so this helper presents one.
    /// </summary>
    public abstract class PropertiesHelper<T> : PropertiesHelper
    {
        public abstract T GetValue();
        public abstract void SetValue(T val);

        protected static bool TryCreateGetter<TParam>(Property p, out Func<TParam> getter)
        {
            if (p.GetNestedType() == typeof (TParam))
            {
                var nf = p as NotFoundProperty;
                var cast = nf != null ? nf.Convert<TParam>() : p as Property<TParam>;
                if (cast != null)
                {
                    // The getter closes over the property rather than its value, so each call
                    // reads Value afresh.
                    getter = () => (cast.Value);
                    return true;
                }
            }
            getter = null;
            return false;
        }

        protected static bool TryCreateSetter<TParam>(Property p, out Action<TParam> setter)
        {
            if (p != null && !(p is NotFoundProperty) && p.GetNestedType() == typeof(TParam))
            {
                var cast = p as Property<TParam>;
                if (cast != null)
                {
                    setter = (val) => cast.Set(val);
                    return true;
                }
            }
            setter = null;
            return false;
        }
    }
    
    public abstract class PropertiesHelper
    {
        public abstract bool UpdateGetter(Property p);
        public abstract bool UpdateSetter(Property p);

        public static bool TryGetProperty<T>(Property p, out Property<T> result)
        {
            var nf = p as NotFoundProperty;
            // Unlike TryCreateGetter, a NotFoundProperty is converted here without first checking
            // its nested type.
            if (nf != null)
            {
                result = nf.Convert<T>();
                return result != null;
            }

            if (p.GetNestedType() == typeof (T))
            {
                result = p as Property<T>;
                return result != null;
            }
            result = null;
            return false;
        }
    }
}
