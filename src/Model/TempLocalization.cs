/*
 * Exposes a string dictionary that is created empty on every read, so entries added to it are not
 * kept.
 */
namespace Assets.Model
{
    using System.Collections.Generic;

    public static class TempLocalization
    {
        public static Dictionary<string, string> Strings
        {
            get
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                return d;
            }
        }
    }
}
