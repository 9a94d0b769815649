/*
 * Converts between strings, bytes, Base64 text and gzip data. The compress path pipes the caller's
 * writes through GZipStream into a Base64 transform and reads back the buffered ASCII text. The
 * decompress path puts a fixed 8-byte prefix in front of the raw bytes before GZipStream reads
 * them. Disposing the StreamReader or StreamWriter that the helpers create also closes the stream
 * they were given.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using DevDefined.OAuth.Utility;

namespace alroVel.IO
{
    public static class dravivioEncoder
    {
        public static string FromBase64CompressedString(string text)
        {
            if (text == null)
                return null;
            return UncompressToString(FromBase64String(text));
        }

        public static byte[] FromBase64String(string text)
        {
            if (text == null)
                return null;
            return Convert.FromBase64String(text); 
        }

        public static string ToBase64String(byte[] bytes)
        {
            if (bytes == null)
                return null;
            return Convert.ToBase64String(bytes);
        }

        public static string ToBase64GzipString(Action<GZipStream> writeAction)
        {
            using (var mem = new MemoryStream())
            {
                // Data flows from writeAction through GZipStream and the Base64 transform into
                // mem, so the result is Base64 text of the compressed bytes.
                using (var cryptoStream = new CryptoStream(mem, new ToBase64Transform(), CryptoStreamMode.Write))
                {
                    // leaveOpen is true, so disposing the GZipStream writes its last compressed
                    // bytes without closing cryptoStream, which still needs FlushFinalBlock.
                    using (var gzipstream = new GZipStream(cryptoStream, CompressionMode.Compress, true))
                    {
                        writeAction(gzipstream);
                    }
                    // This writes the last partial Base64 group with its padding. It must run
                    // after the GZipStream is disposed and before mem is read, or the text is cut
                    // short.
                    cryptoStream.FlushFinalBlock();
                    return MemoryStreamToString(mem, Encoding.ASCII);
                }
            }
        }

        public static string ToBase64GzipString(this string str, Encoding encoding = null)
        {
            if (str == null)
                return null;
            return ToBase64GzipString(s => { WriteStringToStream(str, s, encoding); });
        }

        public static void WriteStringToStream(string str, Stream stream, Encoding encoding = null)
        {
            // With no encoding, StreamWriter writes UTF-8 without a byte order mark. Disposing the
            // writer flushes it and closes stream.
            using (var writer = encoding == null ? new StreamWriter(stream) : new StreamWriter(stream, encoding))
            {
                writer.Write(str);
            }
        }

        public static void UncompressToStream(byte[] bytes, Stream stream)
        { 
            if (bytes == null)
                return;
            using (var mem = new MemoryStream(bytes.Length + 8))
            {
                // The capacity bytes.Length + 8 holds the fixed prefix plus the input exactly.
                // GZipStream then reads both as one stream from position 0.
                mem.Write(new byte[] { 31, 139, 8, 0, 0, 0, 0, 0 }, 0, 8);
                mem.Write(bytes, 0, bytes.Length);
                mem.Position = 0;
                using (var gunzip = new GZipStream(mem, CompressionMode.Decompress))
                {
                    gunzip.CopyTo(stream);
                }
            }
        }

        public static string UncompressToString(byte[] bytes)
        {
            if (bytes == null)
                return null;
            using (var mem = new MemoryStream())
            {
                UncompressToStream(bytes, mem);
                return MemoryStreamToString(mem, null);
            }
        }

        public static string StreamToString(Stream stream, Encoding encoding = null)
        {
            if (stream == null)
                return null;
            // Disposing the reader closes stream, so the caller cannot reuse it. With no encoding,
            // StreamReader reads UTF-8 and honours a byte order mark.
            using (var reader = encoding == null ? new StreamReader(stream) : new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public static string MemoryStreamToString(MemoryStream stream, Encoding encoding = null)
        {
            if (stream == null)
                return null;
            // This rewinds first because writing leaves the position at the end; without the
            // rewind, ReadToEnd would return an empty string.
            stream.Position = 0;
            return StreamToString(stream, encoding);
        }

        public static string WebResponseToString(WebResponse response)
        {
            if (response == null)
                return null;
            return StreamExtensions.ReadToEnd(response);
        }
    }
}
