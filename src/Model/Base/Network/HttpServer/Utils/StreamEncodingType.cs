/*
 * Whether a stream is sent plain or GZip-compressed.
 */
namespace Assets.Model.Base.Network.HttpServer.Utils {
  public enum StreamEncodingType {
    NoEncoding,
    GZip
  }
}
