/*
 * Stream encoding choices: NoEncoding is 0 and the default, GZip is 1.
 */
namespace Assets.Model.Network.HttpServer.Utils
{
    public enum StreamEncodingType
    {
        NoEncoding = 0,
        GZip = 1,
    }
}
