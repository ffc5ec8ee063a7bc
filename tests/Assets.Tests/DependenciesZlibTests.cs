/*
 * Round-trips JSON holding non-ASCII text through the client's gzip encoder and the response-side
 * decoding path, and expects the original string back.
 */
using System.IO;
using System.Text;
using Assets.Model.Network.HttpServer.Utils;
using Xunit;

namespace Assets.Tests
{
    public class DependenciesZlibTests
    {
        [Fact]
        public void GzipBodyWrittenByTheClientReadsBackThroughTheResponsePath()
        {
            const string json = "{\"m\":\"SignIn2\",\"d\":\"\u0436\u0443\u0440\u043d\u0430\u043b\"}";
            var body = StreamUtils.EncodeToBytes(json, StreamEncodingType.GZip);

            // 0x1f 0x8b is the gzip magic number, so the body is a gzip stream and not raw
            // deflate.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { body[0], body[1] });
            // The encoding is resolved from the header name, as it is for a response.
            var encoding = StreamUtils.GetEncodingType(StreamUtils.GZipEncodingType);
            using (var stream = StreamUtils.GetStream(new MemoryStream(body), encoding))
            {
                Assert.Equal(json, Encoding.UTF8.GetString(StreamUtils.ReadFromStream(stream)));
            }
        }
    }
}
