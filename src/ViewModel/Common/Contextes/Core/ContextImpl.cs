/*
 * Enables and disables a context's child contexts, found by reflection as the IContext-typed
 * instance fields declared by the context's own runtime type. The field list is cached per type in
 * a static dictionary shared by all instances. Each instance builds its child array once, on the
 * first call to EnableChildren or DisableChildren, and reuses it after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Assets.ViewModel.Common.Contextes.Core
{
    public class ContextImpl : ContextImpl<IContext>
    {
        public ContextImpl(IContext context)
            : base(context)
        {
        }
    }

    public class ContextImpl<T> where T : IContext
    {
        private static readonly Dependencies.Logging.ILog Log =
            Model.Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared across all instances and not locked; BuildChildren calls
        /// Model.AppModel.MainThread.CheckCurrent before reading or adding to it.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> TypeToFields = new Dictionary<Type, FieldInfo[]>();

        protected readonly T Context;
        private IContext[] _children;
        /// <summary>
        /// Field values are read only once, so a child field assigned after the first build is not
        /// picked up, and a field that was null at that point stays left out.
        /// </summary>
        private IContext[] Children { get { return _children ?? (_children = BuildChildren()); } }

        public ContextImpl(T context)
        {
            Context = context;
        }

        public void EnableChildren()
        {
            foreach (var child in Children)
            {
                child.Enable();
            }
        }

        public void DisableChildren()
        {
            foreach (var child in Children)
            {
                child.Disable();
            }
        }

        private IContext[] BuildChildren()
        {
            Model.AppModel.MainThread.CheckCurrent();
            var type = Context.GetType();
            FieldInfo[] fields;
            if (!TypeToFields.TryGetValue(type, out fields))
            {
                TypeToFields.Add(type, fields = EnumFields().ToArray());
            }
            var result = new IContext[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var value = (IContext)field.GetValue(Context);
                if (value != null)
                {
                    result[i] = value;
                }
                else
                {
                    // A null child is logged and dropped from the result instead of failing the
                    // whole build.
                    Log.ErrorFormat("{0}.{1}: child context is null", type.Name, field.Name);
                }
            }
            return result.Where(c => c != null).ToArray();
        }

        private IEnumerable<FieldInfo> EnumFields()
        {
            var type = Context.GetType();
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Fields inherited from base classes are skipped, so a subclass's children are
                // only the fields it declares itself.
                if (field.DeclaringType != type)
                {
                    continue;
                }
                if (!typeof(IContext).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                // A writable field only produces a warning and is still used as a child.
                if (!field.IsInitOnly)
                {
                    Log.WarnFormat("{0}.{1}: child context must be readonly field", type.Name, field.Name);
                }
                yield return field;
            }
        }
    }
}
