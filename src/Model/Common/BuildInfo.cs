/*
 * Assembly-level attribute carrying a texture compression name and a build tag. Static state is
 * filled by Initialize, which scans the loaded assemblies for the attribute.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Model.Common
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class BuildInfo : Attribute
    {
        public string TextureCompression;
        public string Tag;

        public BuildInfo() {}

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static string TextureCompressionType { get; private set; }

        public static string BuildTag { get; private set; }

        public static BuildInfo Current { get; private set; }

        /// <summary>
        /// Takes the first assembly that has the attribute, in the order GetAssemblies returns
        /// them. If none has it, Current and the two properties keep their previous values (null on
        /// the first call) and a warning is logged.
        /// </summary>
        public static void Initialize()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var attributes = assembly.GetCustomAttributes(typeof(BuildInfo), false);
                if (attributes.Length > 0)
                {
                    Current = (BuildInfo)attributes[0];
                    break;
                }
            }

            if (Current != null)
            {
                TextureCompressionType = Current.TextureCompression;
                BuildTag = Current.Tag;
                Log.InfoFormat(
                    "BuildInfo initialized. Compression type: '{0}', BuildTag: '{1}'",
                    TextureCompressionType ?? "null",
                    BuildTag ?? "null");
            }
            else
            {
                Log.Warn("BuildInfo initialized. No data found");
            }
        }
    }
}
