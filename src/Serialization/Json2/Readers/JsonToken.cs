/*
 * Token kinds a JSON reader can meet, valued 0 to 10. None is -1, outside that range, so
 * default(JsonToken) is CurlyOpen.
 */
namespace Assets.Serialization.Json2.Readers
{
    public enum JsonToken
    {
        None = -1,
        CurlyOpen = 0,
        CurlyClose = 1,
        SquaredOpen = 2,
        SquaredClose = 3,
        Colon = 4,
        Comma = 5,
        String = 6,
        Number = 7,
        True = 8,
        False = 9,
        Null = 10
    }
}
