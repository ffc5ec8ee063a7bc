/*
 * Resolves dotted binding paths against view-model objects by reflection. Find walks the path one
 * segment per recursive call, stepping through public fields, collection indexes, VariableContext
 * values and Property values. On each VariableContext, Property or collection placeholder it
 * passes, it registers the binding as a dependency. The last segment goes to a converter, which
 * turns the final node and leaf name into a command delegate, a Property or a Collection.
 * FindInnerContext walks a whole path the same way to reach a nested IContext.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Assets.ViewModel.Common.Contextes.Core
{
    internal static class ContextHelper
    {
        internal delegate T Converter<out T>(object node, string leafPropertyName);

        /// <summary>
        /// Each call consumes one segment. For "Items.2.Name" on a root with a Collection field
        /// Items, the calls step into Items, then into placeholder 2, then convert Name on that
        /// item. The method returns default when node is null or the path is exhausted.
        /// </summary>
        internal static T Find<T>(object node, IPathEnumerator path, IBinding binding, Converter<T> converter)
        {
            if (node == null || !path.MoveNext())
            {
                return default(T);
            }

            bool dependencyAdded = false;
            int index;
            object nextNode;
            // A numeric segment on a Collection is consumed even when it is the last one, so the
            // next call finds the path exhausted and returns default.
            if (node is Collection && int.TryParse(path.Current, out index))
            {
                var collection = (Collection)node;
                VariableContext variable = collection.GetItemPlaceholder(index);
                variable.AddBindingDependency(binding);
                dependencyAdded = true;
                nextNode = variable.BaseValue;
            }
            else
            {
                var name = path.Current;
                // Only the last segment reaches the converter, and every earlier segment must name
                // a public field.
                if (!path.CanMoveNext())
                {
                    return converter(node, path.Current);
                }
                var field = node.GetType().GetField(name);
                if (field == null)
                {
                    return default(T);
                }
                var value = field.GetValue(node);
                if (value is VariableContext)
                {
                    var variable = (VariableContext)value;
                    variable.AddBindingDependency(binding);
                    dependencyAdded = true;
                    nextNode = variable.BaseValue;
                }
                else if (value is Property)
                {
                    var property = (Property)value;
                    property.AddBindingDependency(binding);
                    dependencyAdded = true;
                    nextNode = property.GetRawValue();
                }
                else
                {
                    nextNode = value;
                }
            }

            // Throwing here instead of returning default lets callers know whether a dependency
            // was registered before the path broke off.
            if (nextNode == null)
            {
                throw new NotFoundException(dependencyAdded);
            }

            return Find(nextNode, path, binding, converter);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(bool dependencyAdded)
            {
                DependencyAdded = dependencyAdded;
            }

            public bool DependencyAdded { get; private set; }
        }

        internal static Delegate NodeToDelegate(object node, string path)
        {
            if (node == null)
            {
                return null;
            }
            // Non-public methods are found as well, and a name with several overloads makes
            // GetMethod throw.
            var method = node.GetType().GetMethod(path, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                return null;
            }
            var parameterCount = method.GetParameters().Length;
            Type delegateType;
            // The delegate type follows the parameter count only: one gives CommandArg, two give
            // CommandArgs, and zero or three or more give Command. CreateDelegate throws if the
            // method's signature does not match that type.
            switch (parameterCount)
            {
                case 1:
                    delegateType = typeof(CommandArg);
                    break;
                case 2:
                    delegateType = typeof(CommandArgs);
                    break;
                default:
                    delegateType = typeof(Command);
                    break;
            }
            return Delegate.CreateDelegate(delegateType, node, method);
        }

        internal static Property NodeToProperty(object node, string path)
        {
            if (node == null)
            {
                return null;
            }
            var field = node.GetType().GetField(path, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                return null;
            }
            // A field that exists but is not a Property is wrapped in NotFoundProperty, while a
            // Property-typed field holding null returns null.
            return typeof(Property).IsAssignableFrom(field.FieldType)
                       ? field.GetValue(node) as Property
                       : new NotFoundProperty(field, node);
        }

        internal static Collection NodeToCollection(object node, string path)
        {
            if (node == null)
            {
                return null;
            }
            var type = typeof(Collection);
            // Unlike NodeToProperty, only public fields are found here, and any miss is logged as
            // a warning before returning null.
            var field = node.GetType().GetField(path);
            if (field != null && type.IsAssignableFrom(field.FieldType))
            {
                return field.GetValue(node) as Collection;
            }
            Debug.LogWarning(string.Format("Cannot bind Collection '{0}' in node '{1}'", string.IsNullOrEmpty(path) ? "<EMPTY>" : path, node));
            return null;
        }

        private static object GetNestedFieldValue(object node, string name)
        {
            if (node == null)
            {
                return null;
            }
            var field = node.GetType().GetField(name);
            if (field == null)
            {
                return null;
            }
            return field.GetValue(node);
        }

        public static IContext FindInnerContext(this IContext node, IBindingPath path, IBinding binding)
        {
            return FindInnerContext(node, path.GetEnumerator(), binding);
        }

        private static IContext FindInnerContext(object node, IPathEnumerator path, IBinding binding)
        {
            // The walk stops at the end of the path or at the first empty segment. A missing field
            // makes node null, and every later step keeps it null.
            while (path.MoveNext())
            {
                var name = path.Current;
                if (string.IsNullOrEmpty(name))
                {
                    break;
                }
                node = GetNestedFieldValue(node, name);

                // Only VariableContext is unwrapped here; unlike in Find, Property values are
                // passed on as they are.
                if (node is VariableContext)
                {
                    var variable = (VariableContext)node;
                    variable.AddBindingDependency(binding);
                    node = variable.BaseValue;
                }
            }
            return node as IContext;
        }

        public delegate void NotFoundDelegate();
    }
}
