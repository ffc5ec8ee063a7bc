/*
 * Adapts a bound property of any of several built-in numeric types to one double-valued getter and
 * setter. UpdateGetter and UpdateSetter choose a wrapper per property by trying exact type matches
 * in a fixed order; GetValue and SetValue then call the stored delegate, returning 0 or doing
 * nothing when no match was found. Reading covers ten numeric types, writing only double, int and
 * float.
 */
using System;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Common.Binding.Core.Helpers
{
    public class NumericPropertiesHelper : PropertiesHelper<double>
    {
        private Func<double> _getter;
        private Action<double> _setter;

        public override double GetValue()
        {
            // The wrapper reads the property on every call, so the value is current.
            return _getter == null ? 0 : _getter();
        }

        public override void SetValue(double val)
        {
            if(_setter != null)
                _setter(val);
        }

        public override bool UpdateGetter(Property p)
        {
            // Cleared first so a failed match leaves no getter from a previous property. Each
            // wrapper widens to double implicitly, so Int64 and UInt64 values above 2^53 can lose
            // precision.
            _getter = null;
            Func<double> res;
            if (TryCreateGetter(p, out res))
            {
                _getter = res;
                return true;
            }

            Func<Single> fl;
            if (TryCreateGetter(p, out fl))
            {
                _getter = () => fl();
                return true;
            }

            Func<Int32> si;
            if (TryCreateGetter(p, out si))
            {
                _getter = () => si();
                return true;
            }

            Func<Int64> lo;
            if (TryCreateGetter(p, out lo))
            {
                _getter = () => lo();
                return true;
            }

            Func<UInt64> ul;
            if (TryCreateGetter(p, out ul))
            {
                _getter = () => ul();
                return true;
            }

            Func<UInt32> ui;
            if (TryCreateGetter(p, out ui))
            {
                _getter = () => ui();
                return true;
            }

            Func<Int16> ss;
            if (TryCreateGetter(p, out ss))
            {
                _getter = () => ss();
                return true;
            }

            Func<UInt16> us;
            if (TryCreateGetter(p, out us))
            {
                _getter = () => us();
                return true;
            }

            Func<SByte> bs;
            if (TryCreateGetter(p, out bs))
            {
                _getter = () => bs();
                return true;
            }

            Func<Byte> bu;
            if (TryCreateGetter(p, out bu))
            {
                _getter = () => bu();
                return true;
            }

            return false;
        }

        public override bool UpdateSetter(Property p)
        {
            // Unlike the getter side, a NotFoundProperty is never writable.
            if (p == null || p is NotFoundProperty)
            {
                _setter = null;
                return false;
            }

            Action<double> res;
            if (TryCreateSetter(p, out res))
            {
                _setter = res;
                return true;
            }

            Action<int> si;
            if (TryCreateSetter(p, out si))
            {
                // The cast truncates toward zero, e.g. 2.7 becomes 2 and -2.7 becomes -2.
                _setter = (d) => si((int)d);
                return true;
            }

            Action<float> lo;
            if (TryCreateSetter(p, out lo))
            {
                _setter = (d) => lo((float)d);
                return true;
            }

            // With no setter, SetValue ignores writes without error.
            _setter = null;
            return false;
        }
    }
}
