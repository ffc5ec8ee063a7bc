// Stands in for the engine's Android JNI bridge (AndroidJavaObject, AndroidJavaClass): there is no device, so calls do nothing.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { }

        public T GetStatic<T>(string fieldName) { return Nothing<T>(); }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Nothing<T>(); }
        public void CallStatic(string methodName, params object[] args) { }
        public void Dispose() { }

        // A Java object asked for is another that does nothing; other values are their defaults.
        private static T Nothing<T>()
        {
            return typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject() : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
