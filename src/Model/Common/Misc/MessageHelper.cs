/*
 * Strips every square-bracket character from text but keeps what lies between them, so "[b]hi[/b]"
 * becomes "bhi/b".
 */
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel;

namespace Assets.Model.Common.Misc
{
    public class MessageHelper
    {
        public static string FilterBb(string value)
        {
            int index;
            while ((index = value.IndexOf('[')) >= 0)
            {
                value = value.Remove(index, 1);
            }

            while ((index = value.IndexOf(']')) >= 0)
            {
                value = value.Remove(index, 1);
            }
            return value;
        }
    }
}
