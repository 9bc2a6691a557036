/*
 * Stores file and image property values GZip-compressed and restores them on read. On write,
 * CompressIfDbFileExist checks the property's KeyAttribute; for File or Image keys it turns a
 * Base64 or data-URI string, under 10 MiB decoded, or a byte array into compressed bytes. On read,
 * DecompressIfDbFileExist reverses this: string properties get Base64 text back, with a PNG
 * data-URI prefix for images, and byte-array properties get raw bytes. The public helpers convert
 * between bytes, Base64 and compressed Base64 with the same Compress and Decompress pair. Null or
 * empty input gives null or an empty string.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Helpers;

namespace PelvoNia.EntityFramework
{
    public static class DbFileCompressor
    {
        /// <summary>
        /// Removes a data URI prefix (data:...;base64,) of any media type.
        /// </summary>
        private static string GetBase64String(string base64String)
        {
            // Text starting with data: and containing ;base64, keeps only what follows the marker,
            // e.g. data:image/png;base64,AAAA gives AAAA. Any other non-empty text is returned
            // untouched.
            if (!string.IsNullOrEmpty(base64String))
            {
                if (base64String.Trim().StartsWith("data:") && base64String.Contains(";base64,"))
                {
                    base64String = base64String.Substring(base64String.IndexOf(";base64,") + ";base64,".Length).Trim();
                }

                return base64String;
            }
            return string.Empty;
        }

        public static byte[] Compress(byte[] bytes)
        {
            if (bytes != null)
            {
                using var msi = new MemoryStream();
                // The GZip stream is closed before ToArray so its final block and footer reach the
                // memory stream.
                using (var gs = new GZipStream(msi, CompressionMode.Compress))
                {

                    gs.Write(bytes, 0, bytes.Length);
                }
                return msi.ToArray();
            }
            return null;
        }

        public static byte[] Decompress(byte[] bytes)
        {
            if (bytes != null)
            {
                using (var msi = new MemoryStream(bytes))
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                using (var memory = new MemoryStream())
                {
                    // Input that is not GZip data throws InvalidDataException here.
                    gs.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            return null;
        }

        public static string CompressBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
                return string.Empty;

            var compressed = CompressFromBase64String(base64String);

            if (compressed == null)
                return string.Empty;

            // The result is Base64 of the compressed bytes, not of the original data.
            return Convert.ToBase64String(compressed);
        }

        public static byte[] CompressFromBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
                return null;

            var base64 = GetBase64String(base64String);
            var compressed = Compress(Convert.FromBase64String(base64));

            return compressed;
        }

        /// <summary>
        /// The compressed bytes as Base64, which DecompressFromBase64String reads back.
        /// </summary>
        public static string CompressToString(byte[]? bytes)
        {
            // Null input gives an empty string rather than null.
            var compressed = Compress(bytes);

            return compressed != null ? Convert.ToBase64String(compressed) : string.Empty;
        }

        public static string DecompressBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
                return string.Empty;

            var decompressed = DecompressFromBase64String(base64String);

            if (decompressed == null)
                return string.Empty;

            // Gives Base64 of the decompressed bytes, not their text; DecompressToString returns
            // text.
            return Convert.ToBase64String(decompressed);
        }

        public static byte[] DecompressFromBase64String(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
                return null;

            var base64 = GetBase64String(base64String);
            var decompressed = Decompress(Convert.FromBase64String(base64));

            return decompressed;
        }

        public static string? DecompressToString(byte[]? bytes)
        {
            var decompressed = Decompress(bytes);

            // Decompressed bytes are read as UTF-8, and null input gives an empty string.
            return decompressed != null ? Encoding.UTF8.GetString(decompressed) : string.Empty;
        }

        private static byte[] validateSize(string? base64String)
        {
            if (string.IsNullOrEmpty(base64String)) return null;
            var base64 = GetBase64String(base64String);
            var compressed = Convert.FromBase64String(base64);
            using var msi = new MemoryStream(compressed);
            // 10 << 20 is 10,485,760 decoded bytes (10 MiB). A 12 MiB file fails, and the message
            // reports 12 because >> 20 divides by 1,048,576 and drops the remainder.
            if (msi.Length >= (10 << 20))
                throw new DatabaseException($"the current size is {Math.Abs(msi.Length >> 20)}mb.  the file must not greater than 10mb");
            return msi.ToArray();
        }
        internal static byte[]? compressValue(PropertyInfo propertyInfo, object? value)
        {

            if (value != null)
            {
                // A string is read as Base64 or a data URI, size-checked, then compressed. A byte
                // array is compressed with no size check, and any other type or null gives null.
                if (propertyInfo.PropertyType == typeof(string))
                {
                    var validBytes = validateSize(value?.ToString());
                    return Compress(validBytes);
                }
                else if (propertyInfo.PropertyType == typeof(byte[]))
                {
                    return Compress((byte[])value);
                }
            }
            return null;


        }

        internal static object? decompressValue(PropertyInfo propertyInfo, object? value, bool isImage)
        {
            if (value != null)
            {
                var bytes = (byte[])value;
                // Empty stored bytes give an empty string without decompressing.
                if (propertyInfo.PropertyType == typeof(string))
                {
                    if (bytes.Length == 0)
                        return string.Empty;

                    var decompressed = Decompress(bytes);
                    // Images always get an image/png data-URI prefix, because the original prefix
                    // was dropped before compression.
                    return isImage == true ? "data:image/png;base64," + Convert.ToBase64String(decompressed ?? new byte[] { }) : Convert.ToBase64String(decompressed ?? new byte[] { });
                }

                // Non-string properties receive the decompressed byte array.
                return Decompress(bytes);
            }
            return value;
        }

        internal static object CompressIfDbFileExist(PropertyInfo propertyInfo, object instance)
        {
            var key = propertyInfo.GetCustomAttribute<KeyAttribute>();
            var value = propertyInfo.GetValue(instance);
            try
            {
                // Only File and Image keys are compressed; every other property returns its
                // current value unchanged.
                if (key != null)
                {
                    if (key.Type == KeyType.File || key.Type == KeyType.Image)
                    {
                        value = compressValue(propertyInfo, value); 
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the size-limit error goes on, as a new DatabaseException. Any other
                // failure, such as invalid Base64, is dropped and the uncompressed value is
                // returned.
                if (ex.Message.Contains("the current size is"))
                {
                    throw new DatabaseException(ex.Message);
                }
            }
            return value;
        }

        internal static object DecompressIfDbFileExist(PropertyInfo propertyInfo, object instance, object value)
        {
            var key = propertyInfo.GetCustomAttribute<KeyAttribute>();
            try
            {
                // Image keys get the data-URI prefix and File keys do not; a property without a
                // KeyAttribute keeps the stored value.
                if (key != null)
                {
                    if (key.Type == KeyType.Image)
                    {
                        value = decompressValue(propertyInfo, value, true);
                    }
                    else if (key.Type == KeyType.File)
                    {
                        value = decompressValue(propertyInfo, value, false);
                    }
                }
            }
            catch
            {
                // Any failure, such as corrupt GZip data or a value that is not a byte array, sets
                // the property value to null instead of stopping the read.
                value = null;
            }
            return value;
        }
    }
}
