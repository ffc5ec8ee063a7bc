using UnityEngine;

namespace Assets.Dependencies.Utility
{
    /// <summary>
    /// Calls static methods of one Java class. This works only in an Android player.
    /// </summary>
    public class AndroidCallsHelper
    {
        private readonly string _className;

        public AndroidCallsHelper(string className)
        {
            _className = className;
        }

        public void CallStaticMethod(string methodName)
        {
            // The using block releases the JNI reference as soon as the call returns.
            using (var javaClass = new AndroidJavaClass(_className))
            {
                javaClass.CallStatic(methodName);
            }
        }
    }
}
