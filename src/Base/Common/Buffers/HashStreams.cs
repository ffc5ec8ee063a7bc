/*
 * Wraps a stream so that every byte read from it or written through it is also fed into a hash
 * algorithm, which yields a digest of the traffic without a second pass. HashReadStream hashes
 * what the inner Read returns. HashWriteStream hashes what its caller writes, and it also works
 * with no inner stream as a hash-only sink. The shared base hashes an optional pre-seed at
 * construction and an optional post-seed as the final block, so the digest covers pre-seed, then
 * data, then post-seed. The digest is fixed the first time GetHash, GetHashHex or Dispose
 * finalizes it; data that passes through after that is not hashed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Base.Common.Buffers
{
    /// <summary>
    /// MD5 form of HashReadStream; the base disposes the provider it creates when the hash is
    /// finalized.
    /// </summary>
    public class Md5ReadStream : HashReadStream
    {
        public Md5ReadStream(Stream wrappedStream, byte[] preSeed = null, byte[] postSeed = null)
            : base(wrappedStream, new MD5CryptoServiceProvider(), preSeed, postSeed)
        {
        }
    }

    /// <summary>
    /// MD5 form of HashWriteStream, with the same ownership of the provider.
    /// </summary>
    public class Md5WriteStream : HashWriteStream
    {
        public Md5WriteStream(Stream wrappedStream, byte[] preSeed = null, byte[] postSeed = null)
            : base(wrappedStream, new MD5CryptoServiceProvider(), preSeed, postSeed)
        {
        }
    }

    public class HashReadStream : HashStream
    {
        public HashReadStream(Stream wrappedStream, HashAlgorithm hash, byte[] preSeed = null,
            byte[] postSeed = null)
            : base(wrappedStream, hash, preSeed, postSeed)
        {
            // Reading needs an inner stream, unlike HashWriteStream, which accepts null.
            if (wrappedStream == null) throw new ArgumentNullException("wrappedStream");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Only the bytes actually returned are hashed, because count is replaced by the inner
            // result: a short read of 10 out of 4096 requested bytes hashes exactly those 10, and
            // end of stream (0) hashes nothing.
            count = Stream.Read(buffer, offset, count);

            if (Hash != null && count > 0)
                Hash.TransformBlock(buffer, offset, count, null, 0);

            return count;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes pass straight through and are not hashed on the read side.
            Stream.Write(buffer, offset, count);
        }
    }

    public class HashWriteStream : HashStream
    {
        public HashWriteStream(Stream wrappedStream, HashAlgorithm hash, byte[] preSeed = null,
            byte[] postSeed = null)
            : base(wrappedStream, hash, preSeed, postSeed)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // With no inner stream this object is only a hash sink, so reading is unsupported.
            if (Stream == null)
                throw new NotSupportedException();

            return Stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A null inner stream is allowed here, and the data then only updates the hash.
            if (Stream != null)
                Stream.Write(buffer, offset, count);

            // Hashing comes after the inner write, so bytes that the inner stream rejects with an
            // exception are not hashed.
            if (Hash != null && count > 0)
                Hash.TransformBlock(buffer, offset, count, null, 0);
        }
    }

    public abstract class HashStream : Stream
    {
        private const string HexChars = "0123456789abcdef";
        /// <summary>
        /// Null when a write stream is built without an inner stream, and after Dispose; the
        /// members below test it before use.
        /// </summary>
        protected Stream Stream;
        /// <summary>
        /// Set to null once the digest is finalized, which is how Read, Write and Dispose later
        /// know to stop hashing.
        /// </summary>
        protected HashAlgorithm Hash;
        private readonly byte[] _postSeed;
        /// <summary>
        /// Cached digest, kept after the algorithm is disposed so GetHash still works later.
        /// </summary>
        private byte[] _hashBytes;
        private string _hashHex;

        protected HashStream(Stream wrappedStream, HashAlgorithm hash, byte[] preSeed, byte[] postSeed)
        {
            Stream = wrappedStream;

            Hash = hash;
            // An empty pre-seed is skipped; a non-empty one is hashed before any stream data.
            if (preSeed != null && preSeed.Length > 0)
            {
                Hash.TransformBlock(preSeed, 0, preSeed.Length, null, 0);
            }

            // Kept until finalization, when it becomes the last block hashed.
            _postSeed = postSeed;
        }

        private static readonly byte[] EmptyArray = new byte[0];
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The digest is completed before the inner stream is disposed. If GetHash already
                // ran, Hash is null and this step is skipped. The finally block clears both fields
                // even if either step throws.
                if (disposing)
                {
                    if (Hash != null)
                        FinalizeHash();

                    if (Stream != null)
                        Stream.Dispose();
                }
            }
            finally
            {
                Stream = null;
                Hash = null;
                base.Dispose(disposing);
            }
        }

        private void FinalizeHash()
        {
            // The using block disposes the algorithm, so its Hash result is copied out while it is
            // still alive.
            using (Hash)
            {
                if (_postSeed != null)
                {
                    Hash.TransformFinalBlock(_postSeed, 0, _postSeed.Length);
                }
                else
                {
                    // TransformFinalBlock must run even without a post-seed to close the
                    // computation, so an empty array is passed.
                    Hash.TransformFinalBlock(EmptyArray, 0, 0);
                }
                _hashBytes = Hash.Hash;
            }
            Hash = null;
        }

        public byte[] GetHash()
        {
            // The first call finalizes, and later calls return the cached bytes, including after
            // Dispose.
            if (_hashBytes == null)
                FinalizeHash();

            return _hashBytes;
        }

        public string GetHashHex()
        {
            // Built once from the digest and cached.
            return _hashHex ?? (_hashHex = GetHexString(GetHash()));
        }

        public static byte[] MakeSeed(Encoding encoding, string seed)
        {
            // Encodes the text through a StreamWriter, so any preamble the writer emits for this
            // encoding becomes part of the seed, and a null string adds nothing. ToArray is called
            // after the writer has closed the MemoryStream, which ToArray still allows.
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, encoding))
                {
                    sw.Write(seed);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same as the one-string form, with both strings encoded back to back in argument order.
        /// </summary>
        public static byte[] MakeSeed(Encoding encoding, string seed0, string seed1)
        {
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, encoding))
                {
                    sw.Write(seed0);
                    sw.Write(seed1);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same again, with three strings concatenated in argument order.
        /// </summary>
        public static byte[] MakeSeed(Encoding encoding, string seed0, string seed1, string seed2)
        {
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, encoding))
                {
                    sw.Write(seed0);
                    sw.Write(seed1);
                    sw.Write(seed2);
                }

                return ms.ToArray();
            }
        }

        public override bool CanRead
        {
            // With no inner stream, or after Dispose, the stream reports that it cannot read, seek
            // or time out.
            get { return Stream != null && Stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return Stream != null && Stream.CanSeek; }
        }

        public override bool CanTimeout
        {
            get { return Stream != null && Stream.CanTimeout; }
        }

        public override bool CanWrite
        {
            // True whenever there is no inner stream, because HashWriteStream then still accepts
            // writes into the hash.
            get { return Stream == null || Stream.CanWrite; }
        }

        public override long Length
        {
            // Reports 0 when there is no inner stream.
            get { return Stream == null ? 0 : Stream.Length; }
        }

        public override long Position
        {
            get { return Stream == null ? 0 : Stream.Position; }
            set
            {
                // Moving the position does not rewind the hash, so bytes that are read or written
                // again are hashed again; without an inner stream the setter does nothing.
                if (Stream != null)
                    Stream.Position = value;
            }
        }

        public override void Flush()
        {
            if (Stream != null)
                Stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (Stream == null)
                throw new NotSupportedException();

            return Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            if (Stream == null)
                throw new NotSupportedException();

            Stream.SetLength(value);
        }

        private static string GetHexString(byte[] bytes)
        {
            // Gives two lowercase hex digits per byte, high nibble first. For example, 167 gives
            // 167/16 = 10 -> 'a' and 167%16 = 7 -> '7', so "a7".
            var chars = new char[bytes.Length * 2];
            var k = 0;
            for (var i = 0; i < bytes.Length; ++i)
            {
                var b = bytes[i];
                chars[k++] = HexChars[b / 16];
                chars[k++] = HexChars[b % 16];
            }

            return new string(chars);
        }
    }
}
