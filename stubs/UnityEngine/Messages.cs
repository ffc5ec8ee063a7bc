// Stands in for the engine's message sending: Awake, Start, Update... found by name on the script, private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // The most derived method of that name, one taking the value first when a value is sent.
        internal static MethodInfo Find(Type type, string name, bool withValue)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, withValue ? name + "(1)" : name);
            MethodInfo found;
            if (_cache.TryGetValue(key, out found)) return found;
            MethodInfo other = null;
            for (Type t = type; t != null && found == null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int count = m.GetParameters().Length;
                    if (count == (withValue ? 1 : 0)) { found = m; break; }
                    if (count <= 1 && other == null) other = m;
                }
            found = found ?? other;
            _cache[key] = found;
            return found;
        }

        // Calls the message on one receiver; one returning IEnumerator runs as a coroutine of that behaviour.
        internal static bool Send(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, value != null);
            if (m == null) return false;
            IEnumerator routine = Call(target, m, value) as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null) Coroutines.Start(mb, routine, null);
            return true;
        }

        internal static object Invoke(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, value != null);
            return m == null ? null : Call(target, m, value);
        }

        internal static bool SendToObject(GameObject go, string name, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && c) received |= Send(c, name, value);
            return received;
        }

        private static object Call(object target, MethodInfo m, object value)
        {
            ParameterInfo[] parameters = m.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                Type parameterType = parameters[0].ParameterType;
                args = new[] { value == null && parameterType.IsValueType ? Activator.CreateInstance(parameterType) : value };
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
