/*
 * Holds a string read from the JSON field "c". It converts implicitly to that string, and a null
 * instance converts to null.
 */
using Assets.Serialization;

namespace Assets.Model.Common.Localization
{
    public class LocalizedText
    {
        [Json("c")]
        public string Value;

        public override string ToString()
        {
            return Value;
        }

        public static implicit operator string(LocalizedText text)
        {
            return text == null ? null : text.Value;
        }
    }
}
