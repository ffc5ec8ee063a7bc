using System.IO;
using System.Text;

namespace External.Decompression.Zlib
{
    /// <summary>
    /// Reads or writes the gzip format over another stream. Disposing it also closes that stream.
    /// </summary>
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, mode == CompressionMode.Compress
                ? System.IO.Compression.CompressionMode.Compress
                : System.IO.Compression.CompressionMode.Decompress)
        {
        }

        /// <summary>
        /// Gzips the UTF-8 bytes of the string.
        /// </summary>
        public static byte[] CompressString(string s)
        {
            using (var output = new MemoryStream())
            {
                using (var compressor = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(s);
                    compressor.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }
    }
}
