/*
 * Static helpers that read files or streams into bytes and turn bytes into UTF-8 text or Base64,
 * optionally as a PNG data URI.
 */
namespace PelvoNia.Web.TELLETIX.Utilities;

using System.IO;
using System.Net;
using System.Text;

public class WebUtility
{
    public static byte[] GetContent(string filepath) => File.ReadAllBytes(filepath);

    /// <summary>
    /// The caller owns the returned FileStream and must dispose it.
    /// </summary>
    public static Stream GetContentStream(string filepath) => File.OpenRead(filepath);

    /// <summary>
    /// Copies from the source stream's current position to its end and leaves the result positioned
    /// at its end, so rewind before reading it; the source is not disposed.
    /// </summary>
    public static MemoryStream GetMemoryStream(Stream stream)
    {
        var result = new MemoryStream();

        result.Position = 0;

        stream.CopyTo(result);

        return result;
    }
    public static byte[] ReadFromStream(Stream stream)
    {
        using (var memoryStream = GetMemoryStream(stream))
        {
            return memoryStream.ToArray();
        }
    }

    public static string ReadContentFromStream(Stream stream)
    {
        var data = ReadFromStream(stream);

        return Encoding.UTF8.GetString(data);
    }

    public static string ReadContentFromByte(byte[] bytes)
    {
        return bytes is null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// The data URI prefix is always image/png, whatever the bytes hold.
    /// </summary>
    public static string GetImageBase64StringStream(Stream stream, bool isHtmlBase64String = false)
    {
        var data = ReadFromStream(stream);

        if (isHtmlBase64String == false)
        {
            return Convert.ToBase64String(data); 
        }
        else
        {
            return "data:image/png;base64," + Convert.ToBase64String(data);
        }
    }

    public static string GetImageBase64StringFromByte(byte[] bytes, bool isHtmlBase64String = false)
    {
        if (bytes is null)
        {
            return string.Empty;
        }

        if (isHtmlBase64String == false)
        {
            return Convert.ToBase64String(bytes);
        }
        else
        {
            return "data:image/png;base64," + Convert.ToBase64String(bytes);
        }
    }

    /// <summary>
    /// Unlike GetImageBase64StringFromByte, null content makes Convert.ToBase64String throw
    /// ArgumentNullException.
    /// </summary>
    public static string ConvertToHtmlImageBase64String(byte[] content)
    {
        return "data:image/png;base64," + Convert.ToBase64String(content);
    }
}
