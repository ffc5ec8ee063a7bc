namespace Assets.ViewModel.Common.Contextes.Core
{
    using System;
    using System.Collections.Generic;
    using Model.Common.Localization;
    using System.Globalization;

    /// <summary>
    /// Observable value base. A registered binding is told about the next change only and is then
    /// dropped, so it must be added again to hear later changes.
    /// </summary>
    public abstract class Property : IDynamicContext
    {
        private readonly List<IBinding> _dependencies = new List<IBinding>();

        protected Property()
        {
        }

        public event NotifyPropertyChanged OnChange;

        protected void OnValueChanged()
        {
            if (OnChange != null)
                OnChange();

            // The list is copied and cleared before any binding runs, so a binding that re-adds
            // itself during UpdateContext lands in the fresh list and is kept.
            var toUpdate = _dependencies.ToArray();
            _dependencies.Clear();

            foreach (var binding in toUpdate)
            {
                // A binding whose Unity object was destroyed throws MissingReferenceException. It
                // is skipped, and the remaining bindings still update.
                try
                {
                    if (binding != null)
                        binding.UpdateContext();
                }
                catch (UnityEngine.MissingReferenceException)
                {
                }
            }
        }

        public void AddBindingDependency(IBinding binding)
        {
            if (binding == null)
                return;

            // Duplicates are ignored, so a binding updates at most once per change. Contains is a
            // linear search.
            if (_dependencies.Contains(binding))
                return;

            _dependencies.Add(binding);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", GetNestedType(), GetRawValue());
        }

        public abstract object GetRawValue();

        public abstract Type GetNestedType();
    }

    public abstract class ReadProperty<T> : Property
    {
        protected ReadProperty()
        {
        }

        public abstract T Value { get; }

        public static implicit operator T(ReadProperty<T> property) { return property.Value; }
    }

    public class FloatProperty : Property<float>
    {
        public FloatProperty()
        {
        }

        /// <summary>
        /// Differences up to 0.0001 count as no change. Example: going from 1.0 to 1.00005 is not
        /// different.
        /// </summary>
        public override bool IsValueDifferent(float value)
        {
            return Math.Abs(Value - value) > 0.0001f;
        }
    }

    public class IntProperty : Property<int>
    {
        public IntProperty()
        {
        }

        public IntProperty(int value) : base(value)
        {
        }

        public override bool IsValueDifferent(int value)
        {
            return Value != value;
        }
    }

    public class LongProperty : Property<long>
    {
        public LongProperty()
        {
        }

        public LongProperty(long value) : base(value)
        {
        }

        public override bool IsValueDifferent(long value)
        {
            return Value != value;
        }
    }

    public class DoubleProperty : Property<double>
    {
        public DoubleProperty()
        {
        }

        public override bool IsValueDifferent(double value)
        {
            // Differences up to 0.000001 count as no change.
            return Math.Abs(Value - value) > 0.000001;
        }
    }

    public class StringProperty : Property<string>
    {
        private string _localizationKey;

        public StringProperty() : base()
        {
        }

        public StringProperty(string value) : base(value)
        {
        }

        public override bool IsValueDifferent(string value)
        {
            return Value != value;
        }

        /// <summary>
        /// Any plain Set forgets the localization key. A later SetLocalizedValue with the same key
        /// then localizes again instead of being skipped.
        /// </summary>
        public override bool Set(string value)
        {
            _localizationKey = null;
            return base.Set(value);
        }

        /// <summary>
        /// Returns false without localizing when the key equals the last one used, even if Localize
        /// would now return different text.
        /// </summary>
        public bool SetLocalizedValue(string key)
        {
            if (key == _localizationKey)
                return false;

            var changed = Set(Localizer.Instance.Localize(key));
            // The key is stored after Set, because Set clears it.
            _localizationKey = key;

            return changed;
        }

        /// <summary>
        /// The text is localized again on every call, as the arguments may change.
        /// </summary>
        public bool SetLocalizedValue(string key, params object[] args)
        {
            return Set(Localizer.Instance.Localize(key, args));
        }

        public bool SetWithFormat(string format, params object[] args)
        {
            return Set(string.Format(format, args));
        }

        /// <summary>
        /// Invariant culture keeps the text the same on every locale. For example, 1.5 always
        /// becomes "1.5", never "1,5".
        /// </summary>
        public bool Set(int value)
        {
            return Set(value.ToString(CultureInfo.InvariantCulture));
        }

        public bool Set(long value)
        {
            return Set(value.ToString(CultureInfo.InvariantCulture));
        }

        public bool Set(double value)
        {
            return Set(value.ToString(CultureInfo.InvariantCulture));
        }
    }

    public class BoolProperty : Property<bool>
    {
        public BoolProperty()
        {
        }

        public BoolProperty(bool value) : base(value)
        {
        }

        public override bool IsValueDifferent(bool value)
        {
            return Value != value;
        }
    }

    public class ReadonlyProperty<T> : Property<T>
    {
        public ReadonlyProperty() : base()
        {
        }

        /// <summary>
        /// Public writes are always ignored and return false. Only InternalSetValue, within this
        /// assembly, changes the value.
        /// </summary>
        public override bool Set(T value)
        {
            return false;
        }

        internal void InternalSetValue(T value)
        {
            base.Set(value);
        }
    }
}
