/*
 * Content-type strings that request parsing matches with Contains and that responses use for JSON.
 */
namespace PelvoNia.Web.TELLETIX
{
    public class HttpContentType
    {
        public const string Json = "application/json";
        public const string Form = "application/x-www-form-urlencoded";
        public const string FileUpload = "multipart/form-data";
    }
}
