/*
 * Byte and stream helpers for the HTTP layer. They map Content-Encoding to a decompression mode,
 * wrap a response stream in a gzip decompressor, read streams and files fully into arrays, write
 * files, encode request text and decode HTML bodies to strings.
 */
namespace Assets.Model.Network.HttpServer.Utils
{
    using External.Decompression.Zlib;
    using System;
    using System.IO;
    using System.Text;

    public static class StreamUtils
    {
        /// <summary>
        /// Standart and supported by most servers and clients
        /// </summary>
        public const string GZipEncodingType = "gzip";

        /// <summary>
        /// Accepts only an empty value or exactly "gzip", compared case-sensitively; any other
        /// value, such as "deflate" or "GZIP", throws.
        /// </summary>
        public static StreamEncodingType GetEncodingType(string contentEncoding)
        {
            if (string.IsNullOrEmpty(contentEncoding))
            {
                return StreamEncodingType.NoEncoding;
            }

            if (contentEncoding == GZipEncodingType)
            {
                return StreamEncodingType.GZip;
            }

            throw new InvalidOperationException(@"Unknown encoding type");
        }

        /// <summary>
        /// Reads in 4096-byte chunks until Read returns 0. For example, a 10000-byte stream takes
        /// reads of 4096, 4096 and 1808 bytes, then a 0 that ends the loop; the stream is not
        /// disposed here.
        /// </summary>
        public static byte[] ReadFromStream(Stream stream)
        {
            const int BufferSize = 4096;
            var buffer = new byte[BufferSize];
            var memStream = new MemoryStream();

            while (stream.CanRead)
            {
                var inputDataSize = stream.Read(buffer, 0, BufferSize);

                if (inputDataSize == 0)
                {
                    break;
                }

                memStream.Write(buffer, 0, inputDataSize);
            }

            return memStream.ToArray();
        }

        /// <summary>
        /// Wraps the stream for gzip decompression; for NoEncoding the same stream object is
        /// returned.
        /// </summary>
        public static Stream GetStream(Stream originalStream, StreamEncodingType encoding)
        {
            return encoding == StreamEncodingType.GZip
                ? new GZipStream(originalStream, CompressionMode.Decompress)
                : originalStream;
        }

        public static byte[] ReadFromFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var len = (int)stream.Length;
                var buffer = new byte[len];
                stream.Read(buffer, 0, len);
                return buffer;
            }
        }

        /// <summary>
        /// Throws ArgumentException for null data, an empty path or a path with no existing file.
        /// Empty data returns without touching the file; otherwise the file is overwritten.
        /// </summary>
        public static void SaveToFile(byte[] data, string path)
        {
            if (data == null || string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new ArgumentException();
            }

            if (data.Length == 0)
            {
                return;
            }

            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Returns null unless the content type is exactly "text/html", a charset is given and data
        /// is present; an unknown charset name makes Encoding.GetEncoding throw. A leading preamble
        /// is skipped: for UTF-8, a 100-byte body starting with its 3-byte preamble decodes bytes 3
        /// to 99.
        /// </summary>
        public static string TryDecodeBytesToString(byte[] dataBytes, string contentType, string charset)
        {
            if (string.IsNullOrEmpty(contentType) ||
                    string.IsNullOrEmpty(charset))
            {
                return null;
            }

            if (contentType != @"text/html" || dataBytes == null)
            {
                return null;
            }

            var encoding = Encoding.GetEncoding(charset);
            byte[] p = encoding.GetPreamble();
            int offset = 0;
            int count = dataBytes.Length;

            // Remove preamble
            if (BytesStartsWith(dataBytes, p))
            {
                offset = p.Length;
                count = count - p.Length;
            }

            return encoding.GetString(dataBytes, offset, count);
        }

        public static bool BytesStartsWith(byte[] target, byte[] preamble)
        {
            if (target == null || preamble == null || target.Length < preamble.Length)
            {
                return false;
            }

            for (int i = 0; i < preamble.Length; i++)
            {
                if (target[i] != preamble[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only GZip compresses; NoEncoding and any other value give plain UTF-8 bytes.
        /// </summary>
        public static byte[] EncodeToBytes(string data, StreamEncodingType encoding)
        {
            switch (encoding)
            {
                case StreamEncodingType.GZip:
                    return GZipStream.CompressString(data);
            }

            return Encoding.UTF8.GetBytes(data);
        }
    }
}
