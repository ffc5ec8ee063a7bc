using System;
using System.Reflection;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Common
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class BuildInfo : Attribute
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string TextureCompression;
        public string Tag;

        public static string TextureCompressionType { get; private set; }
        public static string BuildTag { get; private set; }

        public static BuildInfo Current { get; private set; }

        public static void Initialize()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var attrs = assembly.GetCustomAttributes(typeof (BuildInfo), false);
                if (attrs.Length <= 0) continue;

                Current = (BuildInfo)attrs[0];
                break;
            }

            if (Current != null)
            {
                TextureCompressionType = Current.TextureCompression;
                BuildTag = Current.Tag;
                Log.InfoFormat("BuildInfo initialized. Compression type: '{0}', BuildTag: '{1}'",
                    TextureCompressionType ?? "null", BuildTag ?? "null");
            }
            else
            {
                Log.Warn("BuildInfo initialized. No data found");
            }
        }
    }
}
