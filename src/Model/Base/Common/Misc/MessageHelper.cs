/*
 * Removes every '[' and every ']' from a string while keeping the text between them, so
 * "[b]hi[/b]" becomes "bhi/b". Input without brackets comes back unchanged.
 */
namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// helper class
    /// </summary>
    public class MessageHelper
    {
        public static string FilterBb(string value)
        {
            while (true)
            {
                var pos = value.IndexOf('[');
                if (pos < 0)
                    break;

                value = value.Remove(pos, 1);
            }

            while (true)
            {
                var pos = value.IndexOf(']');
                if (pos < 0)
                    break;

                value = value.Remove(pos, 1);
            }

            return value;
        }
    }
}
